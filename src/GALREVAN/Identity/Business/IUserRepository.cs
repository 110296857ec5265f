/*
 * Declares the user list reads: one filtered, sorted page of entities, or one application's users
 * mapped for output.
 */
using GALREVAN.Framework.Models;
using GALREVAN.Identity.DB.Entities;

namespace GALREVAN.Identity.Business;

/// <summary>
/// Reads lists of users.
/// </summary>
public interface IUserRepository
{
    Task<Pagination<IdmUser>> GetPageAsync(Guid applicationId, UserQueryModel query);
    Task<List<UserResponseModel>> GetAllAsync(Guid applicationId);
}
