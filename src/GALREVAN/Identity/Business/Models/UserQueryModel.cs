namespace GALREVAN.Identity.Business;

/// <summary>
/// Which users to list: application, types, sort ("Name" or "-Name" for descending) and page.
/// </summary>
public class UserQueryModel
{
    public Guid? ApplicationId { get; set; }
    public string Sort { get; set; }
    public int PageSize { get; set; }
    public int CurrentPage { get; set; }
    public List<int> ListType { get; set; }
}
