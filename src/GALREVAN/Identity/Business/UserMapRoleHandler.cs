using GALREVAN.Framework.Common.Responses;
using GALREVAN.Identity.DB.Entities;

namespace GALREVAN.Identity.Business;

/// <summary>
/// Keeps the user's roles per application in the identity database.
/// </summary>
public class UserMapRoleHandler : IUserMapRoleHandler
{
    private readonly IdmDbContext _db;

    public UserMapRoleHandler(IdmDbContext db)
    {
        _db = db;
    }

    /// <summary>Replaces the user's roles: role i of the list in application i.</summary>
    public async Task<Response> UpdateSystemRoleMapAppsAsync(Guid userId, List<Guid> listApplicationId, List<Guid> listRoleId)
    {
        _db.UserMapRoles.RemoveRange(_db.UserMapRoles.Where(m => m.UserId == userId));
        _db.UserMapRoles.AddRange(listApplicationId.Zip(listRoleId,
            (appId, roleId) => new IdmUserMapRole { UserId = userId, ApplicationId = appId, RoleId = roleId }));
        await _db.SaveChangesAsync();
        return new ResponseUpdate(userId);
    }
}
