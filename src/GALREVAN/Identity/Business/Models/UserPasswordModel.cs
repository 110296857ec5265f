namespace GALREVAN.Identity.Business;

/// <summary>
/// A user with the password hash and salt.
/// </summary>
public class UserPasswordModel : UserResponseModel
{
    public string Password { get; set; }
    public string PasswordSalt { get; set; }
}
