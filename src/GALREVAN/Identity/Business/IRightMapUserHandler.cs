using GALREVAN.Framework.Common.Responses;

namespace GALREVAN.Identity.Business;

/// <summary>
/// Sets the rights that a user holds in each application.
/// </summary>
public interface IRightMapUserHandler
{
    Task<Response> UpdateSystemRightMapAppsAsync(Guid userId, List<Guid> listApplicationId, List<Guid> listRightId);
}
