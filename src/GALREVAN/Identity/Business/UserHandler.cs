/*
 * Carries out each user job against IdmDbContext. Changes are tracked on the shared context and
 * committed through SaveAsync, which saves before handing back the answer it was given. Lookups
 * within one application go through GetAsync, which throws NullReferenceException when nothing
 * matches, so ApiControllerBase answers 404. The Find methods return a 404 Response themselves
 * instead. A taken user name throws ArgumentException, which becomes 400. Passwords are stored as
 * a base64 PBKDF2-SHA256 hash beside a fresh random 16-byte salt.
 */
using System.Security.Cryptography;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Enums;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Identity.DB.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Identity.Business;

/// <summary>
/// The user jobs over the identity database. A user is found by id within its application, except
/// by FindAsync; one that is not there answers 404.
/// </summary>
public class UserHandler : IUserHandler
{
    private readonly IdmDbContext _db;

    public UserHandler(IdmDbContext db)
    {
        _db = db;
    }

    /// <summary>Makes a user whose name is new in the application, its password salted and hashed.</summary>
    public async Task<Response> CreateAsync(UserCreateModel model, Guid applicationId)
    {
        // Uniqueness is per application, so the same user name may exist in another application.
        if (await _db.Users.AnyAsync(u => u.ApplicationId == applicationId && u.UserName == model.UserName))
        {
            throw new ArgumentException("UserNameExists");
        }

        // AutoMap copies the fields whose names match IdmUser, including Password, which
        // SetPassword overwrites below. Id, application and activity are set after it.
        var user = model.AutoMap<IdmUser>();
        user.Id = Guid.NewGuid();
        user.ApplicationId = applicationId;
        user.IsActive = true;
        // Without a given password, a random GUID string is hashed, so no password known to the
        // caller is stored.
        SetPassword(user, model.Password ?? Guid.NewGuid().ToString());
        _db.Users.Add(user);
        // Mapping happens after SetPassword, so the answer holds the hash and salt rather than the
        // plain text.
        return await SaveAsync(new ResponseObject<UserPasswordModel>(user.AutoMap<UserPasswordModel>()));
    }

    public async Task<Response> ChangePasswordAsync(Guid id, string newPassword, Guid applicationId)
    {
        // This overload does not check the old password. GetAsync throws when the user is not in
        // the application.
        SetPassword(await GetAsync(applicationId, id), newPassword);
        return await SaveAsync(new ResponseUpdate(id));
    }

    /// <summary>Sets the new password only when the old one is right.</summary>
    public async Task<Response> ChangePasswordAsync(Guid id, string oldPassword, string newPassword, Guid applicationId)
    {
        var user = await GetAsync(applicationId, id);
        // The old password is hashed with the stored salt and compared to the stored hash. A
        // mismatch answers 400 and saves nothing.
        if (Hash(oldPassword, user.PasswordSalt) != user.Password)
        {
            return new Response(Code.BadRequest, "OldPasswordIncorrect");
        }

        // A new salt is drawn on every change.
        SetPassword(user, newPassword);
        return await SaveAsync(new ResponseUpdate(id));
    }

    /// <summary>
    /// Returns null when no user matches.
    /// </summary>
    public Task<string> GetUserNameAsync(Guid applicationId, Guid id) =>
        _db.Users.Where(u => u.ApplicationId == applicationId && u.Id == id).Select(u => u.UserName).FirstOrDefaultAsync();

    /// <summary>
    /// Ids not in the application are skipped, so the list can be shorter than ids and is not in
    /// their order.
    /// </summary>
    public Task<List<string>> GetUserNameAsync(Guid applicationId, List<Guid> ids) =>
        _db.Users.Where(u => u.ApplicationId == applicationId && ids.Contains(u.Id)).Select(u => u.UserName).ToListAsync();

    /// <summary>
    /// Looks up by key alone, across all applications.
    /// </summary>
    public async Task<Response> FindAsync(Guid id) => Found(await _db.Users.FindAsync(id));

    public async Task<Response> FindByEmailAsync(Guid applicationId, string email) =>
        Found(await _db.Users.FirstOrDefaultAsync(u => u.ApplicationId == applicationId && u.Email == email));

    public async Task<Response> FindByUserNameAsync(Guid applicationId, string userName) =>
        Found(await _db.Users.FirstOrDefaultAsync(u => u.ApplicationId == applicationId && u.UserName == userName));

    /// <summary>Changes the fields that the model gives.</summary>
    public async Task<Response> UpdateAsync(Guid id, UserUpdateModel model, Guid applicationId)
    {
        var user = await GetAsync(applicationId, id);
        // Null fields keep the stored value. An empty string still overwrites.
        user.Email = model.Email ?? user.Email;
        user.Name = model.Name ?? user.Name;
        user.Type = model.Type ?? user.Type;
        return await SaveAsync(new ResponseUpdate(id));
    }

    public async Task<Response> DeleteAsync(Guid applicationId, Guid id)
    {
        _db.Users.Remove(await GetAsync(applicationId, id));
        return await SaveAsync(new ResponseDelete(id));
    }

    /// <summary>Deletes those of the users that are in the application, and names them.</summary>
    public async Task<Response> DeleteRangeAsync(Guid applicationId, List<Guid> ids)
    {
        // Ids not in the application are skipped. The answer lists only the users actually
        // removed.
        var users = await _db.Users.Where(u => u.ApplicationId == applicationId && ids.Contains(u.Id)).ToListAsync();
        _db.Users.RemoveRange(users);
        return await SaveAsync(new ResponseDeleteMulti(users.Select(u => u.Id).ToList()));
    }

    /// <summary>True when no user of the application (of any, without one) has the name.</summary>
    public async Task<bool> CheckUsernameAvailability(string userName, Guid? applicationId) =>
        !await _db.Users.AnyAsync(u => (applicationId == null || u.ApplicationId == applicationId) && u.UserName == userName);

    /// <summary>True when no user of the application (of any, without one) has the email.</summary>
    public async Task<bool> CheckEmailAvailability(string email, Guid? applicationId) =>
        !await _db.Users.AnyAsync(u => (applicationId == null || u.ApplicationId == applicationId) && u.Email == email);

    /// <summary>The user's roles and rights, grouped by application.</summary>
    public async Task<List<UserRoleDetailModel>> GetDetail(Guid id, Guid applicationId)
    {
        // Called only for its throw, to make sure the user is in the application before maps from
        // every application are read.
        await GetAsync(applicationId, id);
        var rights = await _db.RightMapUsers.Where(m => m.UserId == id).ToListAsync();
        var roles = await _db.UserMapRoles.Where(m => m.UserId == id).ToListAsync();
        // Union yields each application once. For example, a right in A and roles in A and B give
        // two entries, with B's right list empty.
        return rights.Select(m => m.ApplicationId).Union(roles.Select(m => m.ApplicationId))
                     .Select(appId => new UserRoleDetailModel
                     {
                         ApplicationId = appId,
                         ListRightId = rights.Where(m => m.ApplicationId == appId).Select(m => m.RightId).ToList(),
                         ListRoleId = roles.Where(m => m.ApplicationId == appId).Select(m => m.RoleId).ToList()
                     }).ToList();
    }

    /// <summary>
    /// Loads every user of every application, then maps each one to the output shape without the
    /// password fields.
    /// </summary>
    public async Task<List<UserResponseModel>> GetAllAsync() =>
        (await _db.Users.ToListAsync()).Select(u => u.AutoMap<UserResponseModel>()).ToList();

    public async Task<Response> UpdateActiveUser(Guid applicationId, Guid id, bool isActive)
    {
        (await GetAsync(applicationId, id)).IsActive = isActive;
        return await SaveAsync(new ResponseUpdate(id));
    }

    /// <summary>
    /// Commits all pending changes on the shared context, then returns the prepared answer. A
    /// failing save throws instead.
    /// </summary>
    private async Task<Response> SaveAsync(Response response)
    {
        await _db.SaveChangesAsync();
        return response;
    }

    /// <summary>
    /// ApiControllerBase turns this exception into 404.
    /// </summary>
    private async Task<IdmUser> GetAsync(Guid applicationId, Guid id) =>
        await _db.Users.FirstOrDefaultAsync(u => u.ApplicationId == applicationId && u.Id == id)
        ?? throw new NullReferenceException("UserNotFound");

    private static Response Found(IdmUser user) => user == null
        ? new Response(Code.NotFound, "UserNotFound")
        : new ResponseObject<UserPasswordModel>(user.AutoMap<UserPasswordModel>());

    private static void SetPassword(IdmUser user, string password)
    {
        user.PasswordSalt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
        user.Password = Hash(password, user.PasswordSalt);
    }

    /// <summary>
    /// Runs PBKDF2 with SHA-256, 10000 iterations and a 32-byte output, then base64-encodes the
    /// result. The salt is the base64 text that SetPassword stored.
    /// </summary>
    private static string Hash(string password, string salt) => Convert.ToBase64String(
        Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(salt), 10000, HashAlgorithmName.SHA256, 32));
}
