/*
 * Drives the user endpoints over HTTP against the host from ApiFactory, which xUnit shares across
 * every test in the class, so they all use one database and one mail folder. xUnit builds a new
 * instance for each test, so each test gets fresh application and caller ids, and its default
 * client's token carries them. Send builds the request, asserts the status and returns the
 * response's "data" element. Read, Create and Join sit on top of Send.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using static System.Net.Http.HttpMethod;
using static System.Net.HttpStatusCode;

namespace GALREVAN.Identity.Tests;

/// <summary>
/// The user jobs through HTTP; each test works in an application of its own.
/// </summary>
public class UsersApiTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// All four user permissions go into the default token; the guard test swaps in a client
    /// holding only USER_VIEW to get Forbidden.
    /// </summary>
    private static readonly string[] All = { "USER_VIEW", "USER_CREATE", "USER_UPDATE", "USER_DELETE" };
    private readonly ApiFactory _api;
    private readonly Guid _app = Guid.NewGuid(), _me = Guid.NewGuid();
    private readonly HttpClient _client;

    /// <summary>
    /// The default client's token names _me in _app, so calls without an X-ApplicationId header act
    /// inside this test's application.
    /// </summary>
    public UsersApiTests(ApiFactory api)
    {
        _api = api;
        _client = api.Client(_me, _app, All);
    }

    /// <summary>
    /// A body that is already HttpContent, such as form content, is sent as it is; any other
    /// non-null body goes as JSON, and null sends none. The failure message carries the method,
    /// URL, numeric status and response text. An empty body, or JSON without a "data" property,
    /// returns default, whose ValueKind is Undefined.
    /// </summary>
    private async Task<JsonElement> Send(HttpMethod method, string url, object body = null, HttpStatusCode status = OK,
                                         Guid? appId = null, HttpClient client = null)
    {
        var request = new HttpRequestMessage(method, url) { Content = body as HttpContent ?? (body == null ? null : JsonContent.Create(body)) };
        if (appId != null) request.Headers.Add("X-ApplicationId", appId.ToString());
        var response = await (client ?? _client).SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(status == response.StatusCode, $"{method} {url}: {(int)response.StatusCode} {text}");
        return text != "" && JsonDocument.Parse(text).RootElement.TryGetProperty("data", out var data) ? data : default;
    }

    private Task<JsonElement> Read(string url, Guid? appId = null) => Send(Get, url, appId: appId);

    /// <summary>
    /// Every user starts with password "old"; the password test expects that to be the current
    /// password. A null type is sent as JSON null.
    /// </summary>
    private async Task<string> Create(string userName, int? type = null, Guid? appId = null) =>
        (await Send(Post, "v1/users", new { userName, email = userName + "@example.com", type, password = "old" }, appId: appId))
        .GetProperty("id").GetString();

    /// <summary>
    /// An empty array gives "", which the last check in UserLifecycle relies on.
    /// </summary>
    private static string Join(JsonElement list, string property) =>
        string.Join(",", list.EnumerateArray().Select(e => e.GetProperty(property).GetString()));

    [Fact]
    public async Task UserLifecycle()
    {
        // The first eight hex digits of the application id keep the name apart from other tests'
        // users in the shared database, e.g. an id starting 3f2a9c10 gives "u3f2a9c10".
        var name = "u" + _app.ToString("N")[..8];
        var created = await Send(Post, "v1/users", new { userName = name, email = name + "@example.com", name = "Ann" });
        // No password was posted, and none comes back.
        Assert.Equal(JsonValueKind.Null, created.GetProperty("password").ValueKind);
        // Assert.Single requires exactly one mail to the new address. The expected text is checked
        // in its UTF-8 Base64 form, which is how the body is matched.
        Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("Khôi phục mật khẩu")), Assert.Single(_api.Mails(name + "@example.com")));
        // Posting the same user name again must be rejected.
        await Send(Post, "v1/users", new { userName = name }, BadRequest);
        var id = created.GetProperty("id").GetString();

        // The same route must resolve the user by id, by user name and by email.
        foreach (var key in new[] { id, name, name + "@example.com" })
        {
            var found = await Read("v1/users/" + key);
            Assert.Equal((id, JsonValueKind.Null), (found.GetProperty("id").GetString(), found.GetProperty("password").ValueKind));
        }
        Assert.False((await Read($"v1/users/{name}/IsAvailable")).GetBoolean());
        Assert.True((await Read($"v1/users/{name}x/IsAvailable")).GetBoolean());
        Assert.False((await Read($"v1/users/{name}@example.com/EmailIsAvailable")).GetBoolean());

        await Send(Put, "v1/users/" + id, new { name = "Ann B" });
        await Send(Put, $"v1/users/{id}/lock", true);
        // CreateClient adds no Authorization header, so this reads the user anonymously. It must
        // show the new name, isActive false after the lock, and no salt.
        var anonymous = await Send(Get, "v1/users/byid/" + id, client: _api.CreateClient());
        Assert.Equal(("Ann B", false, JsonValueKind.Null), (anonymous.GetProperty("name").GetString(),
            anonymous.GetProperty("isActive").GetBoolean(), anonymous.GetProperty("passwordSalt").ValueKind));
        // alluser spans every application, so only containment can be checked; the list filtered
        // by _app must hold exactly this user.
        Assert.Contains(name, Join(await Read("v1/users/alluser"), "userName"));
        Assert.Equal(name, Join(await Read("v1/users/all?applicationId=" + _app), "userName"));

        await Send(Delete, "v1/users/" + id);
        await Send(Get, "v1/users/" + id, status: NotFound);
        // The two ids go as repeated listIds query keys. After the bulk delete the application's
        // list is empty.
        var ids = new[] { await Create(name + "a"), await Create(name + "b") };
        await Send(Delete, $"v1/users?listIds={ids[0]}&listIds={ids[1]}");
        Assert.Equal("", Join(await Read("v1/users/all?applicationId=" + _app), "userName"));
    }

    [Fact]
    public async Task PasswordsAreSetCheckedAndRecovered()
    {
        var name = "p" + _app.ToString("N")[..8];
        var id = await Create(name);
        // A whitespace-only password and a mismatched confirmation are both rejected.
        await Send(Put, $"v1/users/{id}/password", new { newPassword = " ", confirmPassword = " " }, BadRequest);
        await Send(Put, $"v1/users/{id}/password", new { newPassword = "a", confirmPassword = "b" }, BadRequest);
        await Send(Put, $"v1/users/{id}/password", new { newPassword = "new", confirmPassword = "new" });
        // After the set, "old" no longer matches. "new" succeeds and changes the password to "x",
        // so a second try with "new" fails.
        foreach (var (old, status) in new[] { ("old", BadRequest), ("new", OK), ("new", BadRequest) })
            await Send(Put, $"v1/users/{id}/changepassword", new FormUrlEncodedContent(new Dictionary<string, string> { ["oldPassword"] = old, ["password"] = "x" }), status);

        // A POST with no body asks for a recovery mail; language=en must give the English subject.
        await Send(Post, $"v1/users/{id}/password?language=en");
        Assert.Contains(_api.Mails(name + "@example.com"), m => m.Contains("Subject: Recover your password"));
    }

    [Fact]
    public async Task ListFiltersByApplicationAndTypeAndSorts()
    {
        // b, a and c are in this test's application with types 1, 2 and 3; d goes to another
        // application.
        await Create("b", 1);
        await Create("a", 2);
        await Create("c", 3);
        await Create("d", 1, Guid.NewGuid());
        // The filter names only the application, yet the asserts expect c to be left out: two
        // records, descending by user name.
        var page = await Read($"v1/users?sort=-userName&filter={Uri.EscapeDataString($"{{\"applicationId\":\"{_app}\"}}")}");
        Assert.Equal(("b,a", 2), (Join(page.GetProperty("content"), "userName"), page.GetProperty("totalRecords").GetInt32()));
        // Ascending order is a, b, so page 2 of size 1 holds b; here the application comes from
        // the header.
        Assert.Equal("b", Join((await Read("v1/users?size=1&page=2&sort=userName", appId: _app)).GetProperty("content"), "userName"));
    }

    [Fact]
    public async Task RightsAndRolesFollowTheParallelLists()
    {
        var id = await Create("r");
        Guid a = Guid.NewGuid(), b = Guid.NewGuid(), x = Guid.NewGuid(), y = Guid.NewGuid();
        // Entry i pairs listApplicationId[i] with listRightId[i] and listRoleId[i].
        await Send(Put, $"v1/users/{id}/rightrole/system",
            new { listApplicationId = new[] { a, b, a }, listRightId = new[] { x, y, y }, listRoleId = new[] { y, x, x } });
        await Send(Put, $"v1/users/{id}/rightrole/system",
            new { listApplicationId = new[] { a, b }, listRightId = new[] { x, y }, listRoleId = new[] { y, x } });
        var detail = (await Read($"v1/users/{id}/detail")).EnumerateArray().ToDictionary(d => d.GetProperty("applicationId").GetGuid());
        Assert.Equal($"{x};{y}", $"{detail[a].GetProperty("listRightId")[0]};{detail[b].GetProperty("listRightId")[0]}");
        Assert.Equal($"{y};{x}", $"{detail[a].GetProperty("listRoleId")[0]};{detail[b].GetProperty("listRoleId")[0]}");
        // Application a ends with one right, so the second call replaced the first call's extra
        // (a, y, x) entry rather than adding to it.
        Assert.Equal(1, detail[a].GetProperty("listRightId").GetArrayLength());
    }

    [Fact]
    public async Task TokenAndPermissionGuardTheRoutes()
    {
        var id = await Create("g");
        var password = new { newPassword = "a", confirmPassword = "a" };
        // No token gives 401, while a valid token lacking the needed permission gives 403.
        await Send(Get, "v1/users", status: Unauthorized, client: _api.CreateClient());
        await Send(Put, $"v1/users/{id}/password", password, Unauthorized, client: _api.CreateClient());
        await Send(Put, $"v1/users/{id}/password", password, Forbidden, client: _api.Client(_me, _app, "USER_VIEW"));
    }

    [Fact]
    public async Task UserLogsListTheCallersEventsNewestFirst()
    {
        // The middle call runs under another application, so the caller's log in _app lists z,
        // then x, newest first.
        await Read("v1/users/x/IsAvailable");
        await Read("v1/users/y/IsAvailable", appId: Guid.NewGuid());
        await Read("v1/users/z/IsAvailable");
        var page = await Read($"v1/users/{_me}/logs?currentPage=1&pageSize=2");
        Assert.Equal(("GET /v1/users/z/IsAvailable 200,GET /v1/users/x/IsAvailable 200", 2),
            (Join(page.GetProperty("content"), "message"), page.GetProperty("totalRecords").GetInt32()));
        // The same logs are also reached under the api/ prefix.
        page = await Read($"api/v1/users/{_me}/logs?currentPage=2&pageSize=2");
        Assert.Equal("GET /v1/users/x/IsAvailable 200", Join(page.GetProperty("content"), "message"));
    }

    [Fact]
    public async Task UserLogsAreScopedToTheAskedUserAndApplication()
    {
        Guid other = Guid.NewGuid(), elsewhere = Guid.NewGuid();
        // Another user calls within this application; asking for that user's logs must return only
        // that call.
        await Send(Get, "v1/users/o/IsAvailable", client: _api.Client(other, _app, All));
        await Read("v1/users/m/IsAvailable", appId: elsewhere);
        Assert.Equal("GET /v1/users/o/IsAvailable 200", Join((await Read($"v1/users/{other}/logs")).GetProperty("content"), "message"));
        // With the header naming elsewhere, only the call made in that application is listed.
        Assert.Equal("GET /v1/users/m/IsAvailable 200",
            Join((await Read($"v1/users/{_me}/logs", elsewhere)).GetProperty("content"), "message"));
    }
}
