using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace GALREVAN.Framework.ApiUtils;

/// <summary>
/// Lets the action run only for a valid token whose "permission" claims hold the function:
/// 401 without one, 403 when the function is missing.
/// </summary>
public class PermissionJWTAttribute : Attribute, IAuthorizationFilter
{
    private readonly string _function;

    public PermissionJWTAttribute(string function)
    {
        _function = function;
    }

    public void OnAuthorization(AuthorizationFilterContext context)
    {
        var user = context.HttpContext.User;
        if (user.Identity?.IsAuthenticated != true)
        {
            context.Result = new UnauthorizedResult();
        }
        else if (!user.HasClaim("permission", _function))
        {
            context.Result = new StatusCodeResult(403);
        }
    }
}
