using GALREVAN.Framework.Common.Responses;

namespace GALREVAN.Identity.Business;

/// <summary>
/// Sets the roles that a user holds in each application.
/// </summary>
public interface IUserMapRoleHandler
{
    Task<Response> UpdateSystemRoleMapAppsAsync(Guid userId, List<Guid> listApplicationId, List<Guid> listRoleId);
}
