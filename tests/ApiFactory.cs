using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace GALREVAN.Identity.Tests;

/// <summary>
/// The real Program on a temporary SQLite file and mail folder, with a signing key of its own.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    private const string Key = "tests-own-signing-key-0123456789abcdef";
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Identity", $"Data Source={Path.Combine(_dir, "identity.db")}");
        builder.UseSetting("Email:PickupDirectory", Path.Combine(_dir, "mail"));
        builder.UseSetting("Jwt:Key", Key);
    }

    /// <summary>A client whose token names the user, its application and permissions.</summary>
    public HttpClient Client(Guid userId, Guid appId, params string[] permissions)
    {
        var client = CreateClient();
        var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = "identity-local",
            Audience = "identity-local",
            Claims = new Dictionary<string, object> { ["sub"] = userId.ToString(), ["appId"] = appId.ToString(), ["permission"] = permissions },
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha256)
        });
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    /// <summary>The texts of the mails sent to the address.</summary>
    public string[] Mails(string address) =>
        Directory.GetFiles(Path.Combine(_dir, "mail")).Select(File.ReadAllText).Where(t => t.Contains("To: " + address + "\r\n")).ToArray();
}
