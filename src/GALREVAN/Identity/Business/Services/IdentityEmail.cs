using System.Net.Mail;

namespace GALREVAN.Identity.Business.Services;

/// <summary>
/// Sends mail through the SMTP server named in the "Email" settings, or, when they name a
/// PickupDirectory, writes each mail there as an .eml file.
/// </summary>
public class IdentityEmail : IIdentityEmail
{
    private readonly IConfiguration _settings;

    public IdentityEmail(IConfiguration configuration)
    {
        _settings = configuration.GetSection("Email");
    }

    /// <summary>
    /// Mails the user a link to the application's recover page, in Vietnamese for "vn", else in English;
    /// false when the user has no address.
    /// </summary>
    public async Task<bool> SendRecoverPasswordEmail(string appId, UserPasswordModel user, string language)
    {
        if (string.IsNullOrEmpty(user.Email))
        {
            return false;
        }

        var link = string.Format(_settings["RecoverPasswordUrl"], appId, user.Id);
        using var mail = language == "vn"
            ? new MailMessage(_settings["From"], user.Email, "Khôi phục mật khẩu",
                $"Xin chào {user.Name}, hãy mở liên kết sau để đặt lại mật khẩu: {link}")
            : new MailMessage(_settings["From"], user.Email, "Recover your password",
                $"Hello {user.Name}, open this link to set a new password: {link}");
        using var client = new SmtpClient(_settings["Host"], int.Parse(_settings["Port"] ?? "25"));
        if (!string.IsNullOrEmpty(_settings["PickupDirectory"]))
        {
            client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
            client.PickupDirectoryLocation = Directory.CreateDirectory(_settings["PickupDirectory"]).FullName;
        }

        await client.SendMailAsync(mail);
        return true;
    }
}
