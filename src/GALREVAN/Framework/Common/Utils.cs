using System.Text.RegularExpressions;

namespace GALREVAN.Framework.Common;

/// <summary>
/// Small string helpers.
/// </summary>
public static class Utils
{
    /// <summary>Whether the text has the shape of an email address.</summary>
    public static bool IsEmail(string text) => Regex.IsMatch(text ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
}
