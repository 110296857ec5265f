namespace GALREVAN.Framework.Common.Responses;

/// <summary>
/// The answer to an update: the id of what changed.
/// </summary>
public class ResponseUpdate : ResponseObject<Guid>
{
    public ResponseUpdate(Guid id) : base(id, "UpdateSuccess") { }
}
