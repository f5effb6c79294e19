/*
 * Describes a paged, sorted, filtered query as settable data: Skip and Take set the page, Sort
 * lists fields with direction strings, and Filter nests child filters.
 */
namespace CYNOTIA.Cmn.Extensions.Models;

public class DataSourceQueryDescriptor
{
    /// <summary>
    /// Starts with an empty Sort and Filter, so readers need no null checks.
    /// </summary>
    public DataSourceQueryDescriptor()
    {
        Sort = [];
        Filter = new();
    }

    public int Skip { get; set; }
    public int Take { get; set; }

    public IReadOnlyList<SortDescriptor> Sort { get; set; }
    public FilterDescriptor Filter { get; set; }

}

public class FilterDescriptor
{

    public FilterDescriptor()
    {
        Filters = [];
    }

    public string? Logic { get; set; }
    public string? Field { get; set; }
    public string? Value { get; set; }
    public string? Operator { get; set; }
    public IReadOnlyList<FilterDescriptor>? Filters { get; set; }
}

public class SortDescriptor
{
    public SortDescriptor()
    {
        Field = string.Empty;
        Dir = string.Empty;
    }

    public string Field { get; set; }
    public string Dir { get; set; }
}
