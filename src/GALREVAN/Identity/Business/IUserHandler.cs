/*
 * Declares the user jobs that the handler carries out over the identity database. Most take an
 * application id, so a user is sought only within that application. Those that answer with a
 * Response carry their own code, which ApiControllerBase sends as the HTTP status.
 */
using GALREVAN.Framework.Common.Responses;

namespace GALREVAN.Identity.Business;

/// <summary>
/// The user jobs: create, find, update, delete, lock, passwords, availability and detail.
/// </summary>
public interface IUserHandler
{
    Task<Response> CreateAsync(UserCreateModel model, Guid applicationId);
    Task<Response> ChangePasswordAsync(Guid id, string newPassword, Guid applicationId);
    Task<Response> ChangePasswordAsync(Guid id, string oldPassword, string newPassword, Guid applicationId);
    Task<string> GetUserNameAsync(Guid applicationId, Guid id);
    Task<List<string>> GetUserNameAsync(Guid applicationId, List<Guid> ids);
    Task<Response> FindAsync(Guid id);
    Task<Response> FindByEmailAsync(Guid applicationId, string email);
    Task<Response> FindByUserNameAsync(Guid applicationId, string userName);
    Task<Response> UpdateAsync(Guid id, UserUpdateModel model, Guid applicationId);
    Task<Response> DeleteAsync(Guid applicationId, Guid id);
    Task<Response> DeleteRangeAsync(Guid applicationId, List<Guid> ids);
    /// <summary>
    /// A null application id checks the name across all applications.
    /// </summary>
    Task<bool> CheckUsernameAvailability(string userName, Guid? applicationId);
    /// <summary>
    /// A null application id checks the email across all applications.
    /// </summary>
    Task<bool> CheckEmailAvailability(string email, Guid? applicationId);
    Task<List<UserRoleDetailModel>> GetDetail(Guid id, Guid applicationId);
    Task<List<UserResponseModel>> GetAllAsync();
    Task<Response> UpdateActiveUser(Guid applicationId, Guid id, bool isActive);
}
