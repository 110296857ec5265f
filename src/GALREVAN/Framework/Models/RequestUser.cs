namespace GALREVAN.Framework.Models;

/// <summary>
/// The calling user, as the token names it.
/// </summary>
public class RequestUser
{
    public Guid UserId { get; set; }
    public Guid ApplicationId { get; set; }
}
