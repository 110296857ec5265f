namespace GALREVAN.Identity.Business;

/// <summary>
/// A user as the API shows it.
/// </summary>
public class UserResponseModel
{
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    public string UserName { get; set; }
    public string Email { get; set; }
    public string Name { get; set; }
    public int Type { get; set; }
    public bool IsActive { get; set; }
}
