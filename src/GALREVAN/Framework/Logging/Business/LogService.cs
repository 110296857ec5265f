using GALREVAN.Framework.Common;
using GALREVAN.Framework.Logging.Models;
using GALREVAN.Framework.Models;
using GALREVAN.Identity.DB.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Framework.Logging.Business;

/// <summary>
/// Keeps the log events in the identity database.
/// </summary>
public class LogService : ILogService
{
    private readonly IdmDbContext _db;

    public LogService(IdmDbContext db)
    {
        _db = db;
    }

    public async Task AddAsync(LogEventDocument logEvent)
    {
        _db.LogEvents.Add(logEvent);
        await _db.SaveChangesAsync();
    }

    /// <summary>The asked page of the events of the query's user in its application, newest first.</summary>
    public async Task<Pagination<LogEventDocument>> GetAllAsync(LogQueryModel model, RequestUser actor)
    {
        var query = _db.LogEvents.Where(e => e.ApplicationId == model.ApplicationId && e.UserId == model.UserId);
        return await query.OrderByDescending(e => e.Time).ToPaginationAsync(model.CurrentPage, model.PageSize);
    }
}
