using GALREVAN.Framework.Logging.Models;
using GALREVAN.Framework.Models;

namespace GALREVAN.Framework.Logging.Business;

/// <summary>
/// Writes and reads the users' log events.
/// </summary>
public interface ILogService
{
    Task AddAsync(LogEventDocument logEvent);
    Task<Pagination<LogEventDocument>> GetAllAsync(LogQueryModel model, RequestUser actor);
}
