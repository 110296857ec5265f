namespace GALREVAN.Framework.Logging.Models;

/// <summary>
/// One logged event of a user in an application.
/// </summary>
public class LogEventDocument
{
    public int Id { get; set; }
    public DateTime Time { get; set; }
    public string UserId { get; set; }
    public Guid? ApplicationId { get; set; }
    public string Message { get; set; }
}
