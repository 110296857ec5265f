using GALREVAN.Framework.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace GALREVAN.Framework.Common;

/// <summary>
/// Pages of a query, and mapping onto another type by property names.
/// </summary>
public static class PaginationExtensions
{
    /// <summary>Copies the properties that both types share into a new TDest.</summary>
    public static TDest AutoMap<TDest>(this object source) =>
        JsonConvert.DeserializeObject<TDest>(JsonConvert.SerializeObject(source));

    /// <summary>The same page with each item mapped onto TDest.</summary>
    public static Pagination<TDest> AutoMap<TSource, TDest>(this Pagination<TSource> page) =>
        page.AutoMap<Pagination<TDest>>();

    /// <summary>The asked page of an ordered query, counted from 1.</summary>
    public static async Task<Pagination<T>> ToPaginationAsync<T>(this IQueryable<T> query, int page, int size) => new()
    {
        Content = await query.Skip((page - 1) * size).Take(size).ToListAsync(),
        TotalRecords = await query.CountAsync(),
        CurrentPage = page,
        PageSize = size
    };
}
