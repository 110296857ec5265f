using GALREVAN.Framework.Common.Enums;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Framework.Logging.Business;
using GALREVAN.Framework.Logging.Models;
using GALREVAN.Framework.Models;
using Microsoft.AspNetCore.Mvc;

namespace GALREVAN.Framework.ApiUtils;

/// <summary>
/// Runs a controller's job for the calling user and turns its result or error into the answer.
/// </summary>
public abstract class ApiControllerBase : ControllerBase
{
    private readonly IHttpRequestHelper _httpRequestHelper;
    private readonly ILogger _logger;

    protected ApiControllerBase(ILogger logger) : this(new HttpRequestHelper(), logger) { }

    protected ApiControllerBase(IHttpRequestHelper httpRequestHelper, ILogger logger)
    {
        _httpRequestHelper = httpRequestHelper;
        _logger = logger;
    }

    protected Task<IActionResult> ExecuteFunction<T>(Func<RequestUser, Task<T>> function) =>
        ExecuteFunction<T>((user, _) => function(user));

    /// <summary>
    /// Hands the function the caller and the asked application id; a Response result goes out with its
    /// code as the status, any other wrapped in a ResponseObject; errors answer 400, 404 or 500.
    /// Each call of a caller with a token is logged.
    /// </summary>
    protected async Task<IActionResult> ExecuteFunction<T>(Func<RequestUser, Guid?, Task<T>> function)
    {
        var user = _httpRequestHelper.GetRequestUser(HttpContext);
        var appId = _httpRequestHelper.GetApplicationId(HttpContext);
        Response response;
        try
        {
            var result = await function(user, appId);
            response = result as Response ?? new ResponseObject<T>(result);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "{Message}", e.Message);
            var code = e switch
            {
                ArgumentException => Code.BadRequest,
                NullReferenceException => Code.NotFound,
                _ => Code.InternalServerError
            };
            response = new Response(code, e.Message);
        }

        if (User.Identity?.IsAuthenticated == true)
        {
            await HttpContext.RequestServices.GetRequiredService<ILogService>().AddAsync(new LogEventDocument
            {
                Time = DateTime.UtcNow,
                UserId = user.UserId.ToString(),
                ApplicationId = appId ?? user.ApplicationId,
                Message = $"{Request.Method} {Request.Path} {(int)response.Code}"
            });
        }

        return new ObjectResult(response) { StatusCode = (int)response.Code };
    }
}
