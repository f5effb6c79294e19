using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Record of one shorting action: how many were shorted, by whom, and where.
/// </summary>
public class PickTicketLineShortPerformed : UniqueKeyedBaseEntity
{
    public PickTicketLineShortPerformed()
    {
        PickTicketNumber = string.Empty;
        Short = null!;
    }
    
    /// <summary>
    /// Number of units shorted in this action.
    /// </summary>
    public int ShortedQuantity { get; set; }
    
    // Store the pick ticket number directly for easier query and display. Reassigning a pick ticket number will change what we display here.
    // That is... a feature and not a bug.
    public string PickTicketNumber { get; set; }
    /// <summary>
    /// Location as text, so the record still reads correctly if the location changes.
    /// </summary>
    public string? Location { get; set; }
    
    // Reference to the PickTicketLineShort this "performed short" is associated with (the short to provide)
    public Guid ShortId { get; set; }
    /// <summary>
    /// Always set; every performed short belongs to a short.
    /// </summary>
    public PickTicketLineShort? Short { get; set; }

    // We always link but Foreign key should be able to be set to null in the event the pick ticket line is deleted.
    public Guid? PickTicketLineId { get; set; }
    /// <summary>
    /// Kept nullable so the history survives when the line is deleted.
    /// </summary>
    public PickTicketLine? PickTicketLine { get; set; }
    
    // The pick picker (the user who performed the pick and then "picked" short).
    public int? UserId { get; set; }
    public User? User { get; set; }
}
