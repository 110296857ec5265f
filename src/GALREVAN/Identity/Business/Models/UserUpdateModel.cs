namespace GALREVAN.Identity.Business;

/// <summary>
/// The fields of a user to change; those left null stay.
/// </summary>
public class UserUpdateModel
{
    public string Email { get; set; }
    public string Name { get; set; }
    public int? Type { get; set; }
}
