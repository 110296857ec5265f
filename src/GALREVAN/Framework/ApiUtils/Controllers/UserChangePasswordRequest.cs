/*
 * Request body holding a new password and its confirmation as plain strings.
 */
namespace GALREVAN.Framework.ApiUtils.Controllers;

public class UserChangePasswordRequest
{
    public string NewPassword { get; set; }
    public string ConfirmPassword { get; set; }
}
