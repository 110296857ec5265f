using GALREVAN.Framework.Logging.Models;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Identity.DB.Entities;

/// <summary>
/// The identity database: users, their rights and roles, and the log events.
/// </summary>
public class IdmDbContext : DbContext
{
    public IdmDbContext(DbContextOptions<IdmDbContext> options) : base(options) { }

    public DbSet<IdmUser> Users { get; set; }
    public DbSet<IdmRightMapUser> RightMapUsers { get; set; }
    public DbSet<IdmUserMapRole> UserMapRoles { get; set; }
    public DbSet<LogEventDocument> LogEvents { get; set; }
}
