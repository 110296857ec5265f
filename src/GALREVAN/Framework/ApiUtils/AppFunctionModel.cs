namespace GALREVAN.Framework.ApiUtils;

/// <summary>
/// The permission codes that a token carries in its "permission" claims.
/// </summary>
public static class AppFunctionModel
{
    public const string UserViewUsers = "USER_VIEW";
    public const string UserCreate = "USER_CREATE";
    public const string UserUpdate = "USER_UPDATE";
    public const string UserDelete = "USER_DELETE";
}
