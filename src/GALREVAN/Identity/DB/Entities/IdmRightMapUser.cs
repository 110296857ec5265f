namespace GALREVAN.Identity.DB.Entities;

/// <summary>
/// A right that a user holds in an application.
/// </summary>
public class IdmRightMapUser
{
    public int Id { get; set; }
    public Guid UserId { get; set; }
    public Guid RightId { get; set; }
    public Guid ApplicationId { get; set; }
}
