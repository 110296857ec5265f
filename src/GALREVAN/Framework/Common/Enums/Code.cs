namespace GALREVAN.Framework.Common.Enums;

/// <summary>
/// Response codes, each the HTTP status it answers with.
/// </summary>
public enum Code
{
    OK = 200,
    BadRequest = 400,
    NotFound = 404,
    InternalServerError = 500
}
