/*
 * Exposes HTTP endpoints under the versioned users route for listing, creating, reading, updating,
 * deleting and locking users, changing and recovering passwords, and setting a system account's
 * rights and roles. Each action runs its work inside ExecuteFunction. The lambda gets the caller
 * and, in most actions, an optional application id, and most actions use that id or else fall back
 * to the caller's own ApplicationId. Paging and listing go to the user repository, most other work
 * to the user handler, rights and roles to the two map handlers, and mail to the email service.
 * Actions that change a password, the lock state or existence of a user then look up the user name
 * and pass it to FlushCacheAuthenticationAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Constants;
using GALREVAN.Framework.Common.Enums;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Business.Services;
using GALREVAN.Identity.DB.Entities;

namespace GALREVAN.Framework.ApiUtils.Controllers
{
    /// <summary>
    /// User controller.
    /// </summary>
    [ApiVersion("1.0")]
    [ApiController]
    [Route("v{api-version:apiVersion}/users")]
    public class IdmUserController : ApiControllerBase
    {
        /// <summary>
        /// Injected collaborators, set once in the constructor and shared by every action; none is
        /// replaced after construction.
        /// </summary>
        private readonly IUserRepository _userRepository;
        private readonly IUserHandler _userHandler;
        private readonly IRightMapUserHandler _rightMapUserHandler;
        private readonly IUserMapRoleHandler _userMapRoleHandler;
        private readonly IIdentityEmail _emailIdentity;
        /// <summary>
        /// Joined with "-" and a username to form an authentication cache key, e.g.
        /// "Authentication-admin".
        /// </summary>
        private string CachePrefix = "Authentication";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="userRepository">User repository instance.</param>
        /// <param name="userHandler">User handler instance.</param>
        /// <param name="rightMapUserHandler">Right map user handler.</param>
        /// <param name="userMapRoleHandler">User map role handler.</param>
        /// <param name="emailIdentity">Email identity handler.</param>
        /// <param name="logger">The logger instance.</param>
        public IdmUserController(IUserRepository userRepository,
                                 IUserHandler userHandler,
                                 IRightMapUserHandler rightMapUserHandler,
                                 IUserMapRoleHandler userMapRoleHandler,
                                 IIdentityEmail emailIdentity,
                                 ILogger<IdmUserController> logger) : base(logger)
        {
            _userRepository = userRepository;
            _userHandler = userHandler;
            _rightMapUserHandler = rightMapUserHandler;
            _userMapRoleHandler = userMapRoleHandler;
            _emailIdentity = emailIdentity;
        }

        /// <summary>
        /// Get filter users.
        /// </summary>
        /// <param name="page">The page number (Default value: 1)</param>
        /// <param name="size">The size per page (Default value: 20)</param>
        /// <param name="filter">The filter condition.</param>
        /// <param name="sort">The sort condition</param>
        /// <returns>The paginated user list.</returns>
        [ProducesResponseType(typeof(ResponsePagination<UserResponseModel>), 200)]
        [Authorize]
        [HttpGet]
        [PermissionJWT(AppFunctionModel.UserViewUsers)]
        public async Task<IActionResult> GetFilterAsync([FromQuery] int page = 1,
                                                        [FromQuery] int size = 20,
                                                        [FromQuery] string filter = "{}",
                                                        [FromQuery] string sort = null)
        {
            return await ExecuteFunction(async (user, appId) =>
            {
                // The repository is queried with this resolved id, while the filter's own
                // ApplicationId is handled separately below.
                var applicationId = appId ?? user.ApplicationId;
                // The default filter "{}" deserializes to a model with no conditions set, so the
                // query is limited only by the paging values and user types set below.
                var f = JsonConvert.DeserializeObject<UserQueryModel>(filter);
                // A caller scoped to a non-root application gets the filter pinned to that
                // application unless the filter already names one; under the root application the
                // filter's ApplicationId is left as the client sent it.
                if (appId != AppConstants.RootAppId && f.ApplicationId == null)
                {
                    f.ApplicationId = appId;
                }

                // A sort passed in the query string takes precedence over one inside the filter
                // JSON; a null query sort keeps the filter's value.
                f.Sort = sort ?? f.Sort;
                f.PageSize = size;
                f.CurrentPage = page;
                // Restricts the listing to ordinary users and staff, replacing any ListType the
                // client put in the filter.
                f.ListType = new List<int>
                             {
                                 UserConstants.IsUser,
                                 UserConstants.IsStaff
                             };
                var result = await _userRepository.GetPageAsync(applicationId, f);
                // Converts the page of IdmUser entities into UserResponseModel items for the
                // response.
                return result.AutoMap<IdmUser, UserResponseModel>();
            });
        }

        /// <summary>
        /// Get all users.
        /// </summary>
        /// <returns>The users.</returns>
        [ProducesResponseType(typeof(ResponseObject<List<UserPasswordModel>>), 200)]
        [Authorize]
        [HttpGet]
        [Route("all")]
        [PermissionJWT(AppFunctionModel.UserViewUsers)]
        public async Task<IActionResult> GetAllAsync([FromQuery] Guid? applicationId,
                                                     [FromQuery] string filter = "{}")
        {
            return await ExecuteFunction(async u =>
            {
                // Falls back to the caller's own application when no applicationId is given in the
                // query.
                var appId = applicationId ?? u.ApplicationId;
                return await _userRepository.GetAllAsync(appId);
            });
        }

        /// <summary>
        /// Create new user.
        /// </summary>
        /// <param name="model">The user model.</param>
        /// <returns>The response object.</returns>
        [ProducesResponseType(typeof(ResponseObject<UserPasswordModel>), 200)]
        [Authorize]
        [HttpPost]
        [PermissionJWT(AppFunctionModel.UserCreate)]
        public async Task<IActionResult> CreateAsync([FromBody] UserCreateModel model)
        {
            return await ExecuteFunction(async (u, appId) =>
            {
                var applicationId = appId ?? u.ApplicationId;
                // A model without a Type is created as an ordinary user.
                if (!model.Type.HasValue)
                {
                    model.Type = UserConstants.IsUser;
                }

                var userResponse = await _userHandler.CreateAsync(model, applicationId);
                // Anything other than a ResponseObject<UserPasswordModel> carrying data is treated
                // as a failed creation and turned into a "UserNotFound" exception, so the email
                // step below only runs for a created user.
                if (!(userResponse is ResponseObject<UserPasswordModel> user) ||
                    user.Data == null)
                {
                    throw new NullReferenceException("UserNotFound");
                }

                var result = user.Data;
                // The recover-password email is sent with the "vn" language; the catch discards
                // any failure, so the user stays created and the action still succeeds if sending
                // fails.
                try
                {
                    await _emailIdentity.SendRecoverPasswordEmail(applicationId.ToString(), result, "vn");
                }
                catch
                {
                }

                // Hash and salt are cleared after the email call has used the model, so they are
                // not returned to the client.
                result.Password = null;
                result.PasswordSalt = null;
                return result;
            });
        }

        /// <summary>
        /// Change user password.
        /// </summary>
        /// <param name="id">The user id.</param>
        /// <param name="request">The request object.</param>
        /// <returns>The response object.</returns>
        [ProducesResponseType(typeof(ResponseUpdate), 200)]
        [HttpPut]
        [Route("{id}/password")]
        [PermissionJWT(AppFunctionModel.UserUpdate)]
        public async Task<IActionResult> ChangePasswordAsync(Guid id, [FromBody] UserChangePasswordRequest request)
        {
            return await ExecuteFunction(async (u, appId) =>
            {
                // Rejects null, empty or whitespace-only passwords before the match check, so two
                // blank values cannot pass as a match.
                if (string.IsNullOrWhiteSpace(request.NewPassword))
                {
                    throw new ArgumentException("NewPasswordCannotBeEmpty");
                }

                // Compared with ordinal string equality: "Abc1" and "abc1" do not match.
                if (request.NewPassword != request.ConfirmPassword)
                {
                    throw new ArgumentException("ConfirmPasswordNotMatch");
                }

                var applicationId = appId ?? u.ApplicationId;
                // Sets the new password without an old one, unlike the form-based overload below.
                var result = await _userHandler.ChangePasswordAsync(id, request.NewPassword, applicationId);
                var name = await _userHandler.GetUserNameAsync(applicationId, id);
                // The username is resolved after the change so the authentication cache key of
                // that user can be built from it.
                await FlushCacheAuthenticationAsync(name);
                return result;
            });
        }

        /// <summary>
        /// Send email to recover password.
        /// </summary>
        /// <param name="id">The user id.</param>
        /// <param name="language">Language parameter</param>
        /// <returns>The response object.</returns>
        [ProducesResponseType(typeof(ResponseUpdate), 200)]
        [HttpPost]
        [Route("{id}/password")]
        [PermissionJWT(AppFunctionModel.UserUpdate)]
        public async Task<IActionResult> RecoverPassword(Guid id, [FromQuery] string language = "vn")
        {
            return await ExecuteFunction(async (u, appId) =>
            {
                // The lookup is by id alone, not scoped to the caller's application.
                var response = await _userHandler.FindAsync(id);
                if (!(response is ResponseObject<UserPasswordModel> user) ||
                    user.Data == null)
                {
                    throw new NullReferenceException("UserNotFound");
                }

                var result = user.Data;
                // Sends under the caller's application id when there is one, otherwise under the
                // application the found user belongs to.
                await _emailIdentity.SendRecoverPasswordEmail(appId == null ? result.ApplicationId.ToString() : appId.ToString(), result, language);
                // Returns the message key "RecoverPasswordSucess" with an OK code rather than any
                // user data.
                return new Response(Code.OK, "RecoverPasswordSucess");
            });
        }

        /// <summary>
        /// Change user password.
        /// </summary>
        /// <param name="id">The user id.</param>
        /// <param name="oldPassword">The old password.</param>
        /// <param name="password">The new password.</param>
        /// <returns>The response object.</returns>
        [Authorize]
        [ProducesResponseType(typeof(ResponseUpdate), 200)]
        [HttpPut]
        [Route("{id}/changepassword")]
        [PermissionJWT(AppFunctionModel.UserUpdate)]
        public async Task<IActionResult> ChangePasswordAsync(Guid id,
                                                             [FromForm] string oldPassword,
                                                             [FromForm] string password)
        {
            return await ExecuteFunction(async (u, appId) =>
            {
                var applicationId = appId ?? u.ApplicationId;
                // Passes the old password along with the new one to the handler, which takes part
                // in this change; this overload reads both values from form fields, not JSON.
                var result = await _userHandler.ChangePasswordAsync(id, oldPassword, password, applicationId);
                var name = await _userHandler.GetUserNameAsync(applicationId, id);
                await FlushCacheAuthenticationAsync(name);
                return result;
            });
        }

        /// <summary>
        /// Update user info.
        /// </summary>
        /// <param name="id">The user id.</param>
        /// <param name="model">The user model.</param>
        /// <returns>The response object.</returns>
        [Authorize]
        [ProducesResponseType(typeof(ResponseUpdate), 200)]
        [HttpPut]
        [Route("{id}")]
        [PermissionJWT(AppFunctionModel.UserUpdate)]
        public async Task<IActionResult> UpdateAsync(Guid id, [FromBody] UserUpdateModel model)
        {
            return await ExecuteFunction(async (u, appId) =>
            {
                // Returns the handler's update response as is, under the resolved application id.
                return await _userHandler.UpdateAsync(id, model, appId ?? u.ApplicationId);
            });
        }

        /// <summary>
        /// Delete user by id.
        /// </summary>
        /// <param name="id">The user id.</param>
        /// <returns>The response object.</returns>
        [Authorize]
        [ProducesResponseType(typeof(ResponseDelete), 200)]
        [HttpDelete]
        [Route("{id}")]
        [PermissionJWT(AppFunctionModel.UserDelete)]
        public async Task<IActionResult> DeleteAsync(Guid id)
        {
            return await ExecuteFunction(async (u, appId) =>
            {
                var applicationId = appId ?? u.ApplicationId;
                // The handler's delete result is returned; the username lookup and cache key step
                // run after the delete call.
                var result = await _userHandler.DeleteAsync(applicationId, id);
                var name = await _userHandler.GetUserNameAsync(applicationId, id);
                await FlushCacheAuthenticationAsync(name);
                return result;
            });
        }

        /// <summary>
        /// Delete users by list ids.
        /// </summary>
        /// <param name="listIds">The user id.</param>
        /// <returns>The response object.</returns>
        [Authorize]
        [ProducesResponseType(typeof(ResponseDeleteMulti), 200)]
        [HttpDelete]
        [PermissionJWT(AppFunctionModel.UserDelete)]
        public async Task<IActionResult> DeleteRangeAsync([FromQuery] List<Guid> listIds)
        {
            return await ExecuteFunction(async (u, appId) =>
            {
                var applicationId = appId ?? u.ApplicationId;
                var result = await _userHandler.DeleteRangeAsync(applicationId, listIds);
                // Names are fetched for the same list of ids that was deleted, so each one yields
                // one cache key.
                var names = await _userHandler.GetUserNameAsync(applicationId, listIds);
                // A null name list is skipped, so no cache key is built in that case.
                if (names != null)
                {
                    // Keys are handled one at a time, each awaited before the next.
                    foreach (var name in names)
                    {
                        await FlushCacheAuthenticationAsync(name);
                    }
                }

                return result;
            });
        }

        /// <summary>
        /// Get user by id.
        /// </summary>
        /// <param name="id">User id or username or user email</param>
        /// <returns>The response object.</returns>
        [Authorize]
        [ProducesResponseType(typeof(ResponseObject<UserPasswordModel>), 200)]
        [HttpGet]
        [Route("{id}")]
        [PermissionJWT(AppFunctionModel.UserViewUsers)]
        public async Task<IActionResult> GetByIdAsync(string id)
        {
            // The explicit Response type lets all three branches return the same base type
            // produced by HidePassword.
            return await ExecuteFunction<Response>(async (user, appId) =>
            {
                if (Guid.TryParse(id, out var userId))
                {
                    return HidePassword(await _userHandler.FindAsync(userId));
                }

                // Email and username lookups are scoped to the resolved application, while the
                // Guid lookup above is not.
                if (Utils.IsEmail(id))
                {
                    return HidePassword(await _userHandler.FindByEmailAsync(appId ?? user.ApplicationId, id));
                }

                return HidePassword(await _userHandler.FindByUserNameAsync(appId ?? user.ApplicationId, id));
            });
        }

        /// <summary>
        /// Kiểm tra username đã được sử dụng hay chưa.
        /// </summary>
        /// <param name="username">Tên tài khoản đăng nhập</param>
        /// <returns>Response</returns>
        [Authorize]
        [Obsolete("Use users/info instead.")]
        [ProducesResponseType(typeof(ResponseObject<bool>), 200)]
        [HttpGet]
        [Route("{username}/IsAvailable")]
        public async Task<IActionResult> CheckUsernameAvailability(string username)
        {
            return await ExecuteFunction(async (u, appId) =>
            {
                // Passes appId unchanged, with no fallback to the caller's application, so it may
                // be null here.
                return await _userHandler.CheckUsernameAvailability(username, appId);
            });
        }

        /// <summary>
        /// Kiểm tra email có hợp lệ hay không.
        /// </summary>
        /// <param name="email">Email</param>
        /// <returns>Response</returns>
        [Authorize]
        [Obsolete("Use users/info instead.")]
        [ProducesResponseType(typeof(ResponseObject<bool>), 200)]
        [HttpGet]
        [Route("{email}/EmailIsAvailable")]
        public async Task<IActionResult> CheckEmailAvailability(string email)
        {
            return await ExecuteFunction(async (u, appId) =>
            {
                // As with the username check, appId is passed through without the
                // caller's-application fallback.
                return await _userHandler.CheckEmailAvailability(email, appId);
            });
        }

        /// <summary>
        /// Get user roles, app and rights
        /// </summary>
        /// <param name="id">UserId</param>
        /// <returns>Response object of the user's roles and rights in each app</returns>
        [Authorize]
        [ProducesResponseType(typeof(ResponseObject<List<UserRoleDetailModel>>), 200)]
        [HttpGet]
        [Route("{id}/detail")]
        [PermissionJWT(AppFunctionModel.UserViewUsers)]
        public async Task<IActionResult> GetDetail(Guid id)
        {
            return await ExecuteFunction(async (u, applicationId) =>
            {
                var appId = applicationId ?? u.ApplicationId;
                // Returns the handler's view of the user's roles and rights for the resolved
                // application.
                return await _userHandler.GetDetail(id, appId);
            });
        }

        /// <summary>
        /// Set list app right and role for system account.
        /// </summary>
        /// <param name="id">User ID</param>
        /// <param name="request">Request object</param>
        /// <returns>Response object</returns>
        [Authorize]
        [ProducesResponseType(typeof(Response), 200)]
        [HttpPut]
        [Route("{id}/rightrole/system")]
        [PermissionJWT(AppFunctionModel.UserUpdate)]
        public async Task<IActionResult> UpdateSystemRightRoleMapAppsAsync(Guid id, UpdateSystemRightRoleMapAppsRequest request)
        {
            return await ExecuteFunction(async u =>
            {
                // With ApiController, the complex request parameter binds from the body. Rights
                // are mapped first and their result is what the action returns.
                var result = await _rightMapUserHandler.UpdateSystemRightMapAppsAsync(id, request.ListApplicationId,
                    request.ListRightId);
                // The role mapping runs after the rights mapping; its own result is not returned.
                await _userMapRoleHandler.UpdateSystemRoleMapAppsAsync(id, request.ListApplicationId,
                    request.ListRoleId);
                return result;
            });
        }

        /// <summary>
        /// Get all users.
        /// </summary>
        /// <returns>The users.</returns>
        [ProducesResponseType(typeof(ResponseObject<List<UserPasswordModel>>), 200)]
        [Authorize]
        [HttpGet]
        [Route("alluser")]
        [PermissionJWT(AppFunctionModel.UserViewUsers)]
        public async Task<IActionResult> GetAll()
        {
            return await ExecuteFunction(async u =>
            {
                // Takes no application id, so the handler decides the scope of the list.
                return await _userHandler.GetAllAsync();
            });
        }

        /// <summary>
        /// Get user by id.
        /// </summary>
        /// <param name="id">The user id.</param>
        /// <returns>The response object.</returns>
        [Obsolete("Use users/info instead.")]
        [ProducesResponseType(typeof(ResponseObject<List<UserPasswordModel>>), 200)]
        [HttpGet]
        [Route("byid/{id}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetByIdNoAuthenAsync(Guid id)
        {
            return await ExecuteFunction(async u =>
            {
                // Anonymous callers reach this path, and the same hash and salt clearing as in
                // GetByIdAsync is applied.
                return HidePassword(await _userHandler.FindAsync(id));
            });
        }

        /// <summary>
        /// Lock or unlock a user.
        /// </summary>
        /// <param name="id">The user id.</param>
        /// <param name="isLock">Whether the user is to be locked.</param>
        /// <returns>The response object.</returns>
        [Authorize]
        [ProducesResponseType(typeof(ResponseUpdate), 200)]
        [HttpPut]
        [Route("{id}/lock")]
        [PermissionJWT(AppFunctionModel.UserUpdate)]
        public async Task<IActionResult> UpdateActiveUser(Guid id, [FromBody] bool isLock)
        {
            return await ExecuteFunction(async (u, appId) =>
            {
                var applicationId = appId ?? u.ApplicationId;
                // The body flag is inverted into an active flag: a JSON body of true locks the
                // user by setting active to false, and false unlocks it.
                var result = await _userHandler.UpdateActiveUser(applicationId, id, !isLock);
                var name = await _userHandler.GetUserNameAsync(applicationId, id);
                await FlushCacheAuthenticationAsync(name);
                return result;
            });
        }

        /// <summary>
        /// Clears the password hash and salt of a found user.
        /// </summary>
        /// <param name="response">The response object.</param>
        /// <returns>The same response.</returns>
        private static Response HidePassword(Response response)
        {
            // Only a ResponseObject<UserPasswordModel> with data is changed; other responses, such
            // as a not-found result, pass through untouched. The same instance is changed and
            // returned, not a copy.
            if (response is ResponseObject<UserPasswordModel> user && user.Data != null)
            {
                user.Data.Password = null;
                user.Data.PasswordSalt = null;
            }

            return response;
        }

        /// <summary>
        /// Builds the authentication cache key of a user.
        /// </summary>
        /// <param name="userName">The username.</param>
        private async Task FlushCacheAuthenticationAsync(string userName)
        {
            // Joins prefix, hyphen and name into the key; a null userName concatenates as empty,
            // giving "Authentication-".
            var cacheKey = CachePrefix + "-" + userName;
        }
    }
}
