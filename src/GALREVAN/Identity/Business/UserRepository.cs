using System.Reflection;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Models;
using GALREVAN.Identity.DB.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Identity.Business;

/// <summary>
/// Reads lists of users from the identity database.
/// </summary>
public class UserRepository : IUserRepository
{
    private readonly IdmDbContext _db;

    public UserRepository(IdmDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// The asked page of the users of the query's application (of all when it names none) and types,
    /// sorted by the property that Sort names, descending when it starts with '-'.
    /// </summary>
    public Task<Pagination<IdmUser>> GetPageAsync(Guid applicationId, UserQueryModel query)
    {
        var users = _db.Users.Where(u => (query.ApplicationId == null || u.ApplicationId == query.ApplicationId) &&
                                         query.ListType.Contains(u.Type));
        var name = string.IsNullOrEmpty(query.Sort) ? nameof(IdmUser.UserName) : query.Sort.TrimStart('+', '-');
        var sort = typeof(IdmUser).GetProperty(name, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance)?.Name
                   ?? throw new ArgumentException("SortInvalid");
        users = query.Sort?.StartsWith('-') == true
            ? users.OrderByDescending(u => EF.Property<object>(u, sort))
            : users.OrderBy(u => EF.Property<object>(u, sort));
        return users.ToPaginationAsync(query.CurrentPage, query.PageSize);
    }

    public async Task<List<UserResponseModel>> GetAllAsync(Guid applicationId) =>
        (await _db.Users.Where(u => u.ApplicationId == applicationId).ToListAsync())
        .Select(u => u.AutoMap<UserResponseModel>()).ToList();
}
