using GALREVAN.Framework.Common.Enums;

namespace GALREVAN.Framework.Common.Responses;

/// <summary>
/// An answer: its code, the HTTP status, and a message.
/// </summary>
public class Response
{
    public Code Code { get; set; }
    public string Message { get; set; }

    public Response(Code code, string message)
    {
        Code = code;
        Message = message;
    }
}
