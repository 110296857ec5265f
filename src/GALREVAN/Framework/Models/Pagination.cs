namespace GALREVAN.Framework.Models;

/// <summary>
/// One page of items, with the total count.
/// </summary>
public class Pagination<T>
{
    public List<T> Content { get; set; }
    public int TotalRecords { get; set; }
    public int CurrentPage { get; set; }
    public int PageSize { get; set; }
}
