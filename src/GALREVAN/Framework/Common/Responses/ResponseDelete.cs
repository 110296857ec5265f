namespace GALREVAN.Framework.Common.Responses;

/// <summary>
/// The answer to a delete: the id of what was deleted.
/// </summary>
public class ResponseDelete : ResponseObject<Guid>
{
    public ResponseDelete(Guid id) : base(id, "DeleteSuccess") { }
}
