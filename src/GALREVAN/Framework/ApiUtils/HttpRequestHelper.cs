using GALREVAN.Framework.Models;

namespace GALREVAN.Framework.ApiUtils;

/// <summary>
/// Takes the caller from the token's "sub" and "appId" claims, and the asked application from the
/// X-ApplicationId header.
/// </summary>
public class HttpRequestHelper : IHttpRequestHelper
{
    public RequestUser GetRequestUser(HttpContext context)
    {
        Guid.TryParse(context.User.FindFirst("sub")?.Value, out var userId);
        Guid.TryParse(context.User.FindFirst("appId")?.Value, out var applicationId);
        return new RequestUser { UserId = userId, ApplicationId = applicationId };
    }

    public Guid? GetApplicationId(HttpContext context) =>
        Guid.TryParse(context.Request.Headers["X-ApplicationId"], out var id) ? id : null;
}
