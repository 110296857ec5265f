namespace GALREVAN.Identity.Business;

/// <summary>
/// A user's roles and rights in one application.
/// </summary>
public class UserRoleDetailModel
{
    public Guid ApplicationId { get; set; }
    public List<Guid> ListRoleId { get; set; }
    public List<Guid> ListRightId { get; set; }
}
