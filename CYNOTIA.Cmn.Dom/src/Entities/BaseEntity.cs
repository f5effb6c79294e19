namespace CYNOTIA.Cmn.Dom.Entities;

/// <summary>
/// Root of every stored entity: when the row was created and last updated, and by whom.
/// </summary>
public abstract class BaseEntity
{
    protected BaseEntity()
    {
        UpdatedBy = string.Empty;
        // A new row carries its creation time unless the caller sets one; a row read from the
        // database gets the stored value over it.
        CreatedDateTime = DateTime.UtcNow;
    }

    public DateTime CreatedDateTime { get; set; }
    public DateTime UpdatedDateTime { get; set; }
    public string UpdatedBy { get; set; }
}
