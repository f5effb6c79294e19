/*
 * Holds an alias Value, defaulting to empty, with its Id and an ItemCount.
 */
namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

public class ItemAliasViewItem
{
    public int Id { get; set; }
    
    public string Value { get; set; } = string.Empty;
    public int ItemCount { get; set; }
}
