namespace GALREVAN.Identity.Business;

/// <summary>
/// What a new user is made of; without a password one is drawn at random.
/// </summary>
public class UserCreateModel
{
    public int? Type { get; set; }
    public string UserName { get; set; }
    public string Email { get; set; }
    public string Name { get; set; }
    public string Password { get; set; }
}
