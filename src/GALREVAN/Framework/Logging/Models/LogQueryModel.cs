namespace GALREVAN.Framework.Logging.Models;

/// <summary>
/// Which log events to read, and which page of them.
/// </summary>
public class LogQueryModel
{
    public Guid? ApplicationId { get; set; }
    public string UserId { get; set; }
    public int CurrentPage { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}
