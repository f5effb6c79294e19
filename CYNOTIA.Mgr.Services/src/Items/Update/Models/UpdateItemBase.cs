using CYNOTIA.Mgr.Services.Items.Core.Models;

namespace CYNOTIA.Mgr.Services.Items.Update.Models;

/// <summary>
/// Base model for updating an item.
/// </summary>
public class UpdateItemBase : AddOrUpdateItemBase
{
    public UpdateItemBase()
    {
        // Starts empty so the non-nullable string never holds null before a caller sets it.
        ItemNumber = string.Empty;
    }

    /// <summary>
    /// The item identifier.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The item number for the item.
    /// </summary>
    public string ItemNumber { get; set; }
}
