namespace GALREVAN.Framework.Common.Constants;

/// <summary>
/// Application-wide constants.
/// </summary>
public static class AppConstants
{
    /// <summary>The root application, whose callers see every application's users.</summary>
    public static readonly Guid RootAppId = new("00000000-0000-0000-0000-000000000001");
}
