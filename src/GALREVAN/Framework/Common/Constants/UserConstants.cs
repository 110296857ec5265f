namespace GALREVAN.Framework.Common.Constants;

/// <summary>
/// User types.
/// </summary>
public static class UserConstants
{
    public const int IsUser = 1;
    public const int IsStaff = 2;
}
