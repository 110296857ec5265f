namespace GALREVAN.Identity.Business;

/// <summary>
/// Sends the identity service's mails.
/// </summary>
public interface IIdentityEmail
{
    Task<bool> SendRecoverPasswordEmail(string appId, UserPasswordModel user, string language);
}
