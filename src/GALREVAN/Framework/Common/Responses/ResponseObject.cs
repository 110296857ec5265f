using GALREVAN.Framework.Common.Enums;

namespace GALREVAN.Framework.Common.Responses;

/// <summary>
/// A successful answer that carries data.
/// </summary>
public class ResponseObject<T> : Response
{
    public T Data { get; set; }

    public ResponseObject(T data, string message = "Success") : base(Code.OK, message)
    {
        Data = data;
    }
}
