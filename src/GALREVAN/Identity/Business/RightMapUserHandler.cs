using GALREVAN.Framework.Common.Responses;
using GALREVAN.Identity.DB.Entities;

namespace GALREVAN.Identity.Business;

/// <summary>
/// Keeps the user's rights per application in the identity database.
/// </summary>
public class RightMapUserHandler : IRightMapUserHandler
{
    private readonly IdmDbContext _db;

    public RightMapUserHandler(IdmDbContext db)
    {
        _db = db;
    }

    /// <summary>Replaces the user's rights: right i of the list in application i.</summary>
    public async Task<Response> UpdateSystemRightMapAppsAsync(Guid userId, List<Guid> listApplicationId, List<Guid> listRightId)
    {
        _db.RightMapUsers.RemoveRange(_db.RightMapUsers.Where(m => m.UserId == userId));
        _db.RightMapUsers.AddRange(listApplicationId.Zip(listRightId,
            (appId, rightId) => new IdmRightMapUser { UserId = userId, ApplicationId = appId, RightId = rightId }));
        await _db.SaveChangesAsync();
        return new ResponseUpdate(userId);
    }
}
