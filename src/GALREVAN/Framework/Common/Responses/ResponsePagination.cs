using GALREVAN.Framework.Models;

namespace GALREVAN.Framework.Common.Responses;

/// <summary>
/// A successful answer that carries one page.
/// </summary>
public class ResponsePagination<T> : ResponseObject<Pagination<T>>
{
    public ResponsePagination(Pagination<T> data) : base(data) { }
}
