using GALREVAN.Framework.Models;

namespace GALREVAN.Framework.ApiUtils;

/// <summary>
/// Reads the caller and the asked application off a request.
/// </summary>
public interface IHttpRequestHelper
{
    RequestUser GetRequestUser(HttpContext context);
    Guid? GetApplicationId(HttpContext context);
}
