namespace GALREVAN.Identity.DB.Entities;

/// <summary>
/// A role that a user holds in an application.
/// </summary>
public class IdmUserMapRole
{
    public int Id { get; set; }
    public Guid UserId { get; set; }
    public Guid RoleId { get; set; }
    public Guid ApplicationId { get; set; }
}
