namespace GALREVAN.Identity.DB.Entities;

/// <summary>
/// A user of one application; the password is kept as a salted hash.
/// </summary>
public class IdmUser
{
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    public string UserName { get; set; }
    public string Email { get; set; }
    public string Name { get; set; }
    public int Type { get; set; }
    public bool IsActive { get; set; }
    public string Password { get; set; }
    public string PasswordSalt { get; set; }
}
