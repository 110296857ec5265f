namespace GALREVAN.Framework.Common.Responses;

/// <summary>
/// The answer to a delete of several: the ids that were deleted.
/// </summary>
public class ResponseDeleteMulti : ResponseObject<List<Guid>>
{
    public ResponseDeleteMulti(List<Guid> ids) : base(ids, "DeleteSuccess") { }
}
