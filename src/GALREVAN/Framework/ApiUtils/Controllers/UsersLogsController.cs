using System;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Logging;
using GALREVAN.Framework.Logging.Business;
using GALREVAN.Framework.Logging.Models;
using GALREVAN.Framework.Models;
using GALREVAN.Identity.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace GALREVAN.Framework.ApiUtils.Controllers
{
    /// <summary>
    /// Both routes map to the same action, so each request served here is reachable with or without
    /// the api prefix.
    /// </summary>
    [ApiVersion("1.0")]
    [ApiController]
    [Route("v{api-version:apiVersion}/users")]
    [Route("api/v{api-version:apiVersion}/users")]
    public class UsersLogsController : ApiControllerBase
    {
        private readonly IUserHandler _userService;
        private readonly IIdentityEmail _emailIdentity;
        private readonly ILogService _loggingService;
        private readonly ILogService _logService;

        public UsersLogsController(IUserHandler userService, IIdentityEmail emailIdentity, ILogService loggingService, ILogService logService, IHttpRequestHelper httpRequestHelper, ILogger<UsersLogsController> logger) : base(httpRequestHelper, logger)
        {
            _userService = userService;
            _emailIdentity = emailIdentity;
            _loggingService = loggingService;
            _logService = logService;
        }


        /// <summary>
        ///     Get the user logs
        /// </summary>
        /// <param name="id">User id</param>
        /// <param name="model">Query parameters</param>
        [HttpGet("{id:guid}/logs")]
        [ProducesResponseType(typeof(Pagination<LogEventDocument>), 200)]
        public virtual async Task<IActionResult> GetUserLogs(Guid id, [FromQuery] LogQueryModel model)
        {
            // ExecuteFunction supplies the calling user and an optional application id; its result
            // is returned as-is.
            return await ExecuteFunction(async (RequestUser actor, Guid? appId) =>
            {
                // An explicit application id wins; otherwise the query is scoped to the caller's
                // own application, overwriting any value the client put in the query.
                model.ApplicationId = appId ?? actor.ApplicationId;
                // The route id always replaces any user filter in the query, so one request reads
                // one user's logs only.
                model.UserId = id.ToString();
                // The caller is passed on so the log service receives the caller along with the
                // query.
                return await _logService.GetAllAsync(model, actor);
            });
        }
    }
}
