using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class CycleCountPerformed : Cmn.Dom.Entities.KeyedBaseEntity
{
    public CycleCountPerformed()
    {
        // Version 7 GUIDs start with a timestamp, so new counts sort roughly by creation time and
        // index in insertion order.
        Uid = Guid.CreateVersion7();

        // A new record defaults to a first count of a single item using the standard method, so
        // callers must set these for recounts or other targets.
        CountType = CycleCountType.FirstCount;
        CountTarget = CycleCountTarget.Item;
        CountMethod = CycleCountMethod.Standard;

        Group = string.Empty;
        // Set to the UTC time of construction, so a count loaded or built later must overwrite it
        // to keep the real count time.
        CountedDateTime = DateTime.UtcNow;

        // Navigations start null and are filled by the data layer or the caller; only the Id
        // fields are needed to save.
        Location = null;
        ItemMaster = null;
        User = null;

        // Collections start empty rather than null, so code can add to or iterate them without
        // null checks.
        RelatedCounts = [];
        OpenTasks = [];
    }

    public Guid Uid { get; set; }
    public CycleCountType CountType { get; set; }
    public CycleCountTarget CountTarget { get; set; }
    public CycleCountMethod CountMethod { get; set; }
    /// <summary>
    /// Quantity is the counted amount, while OriginalQuantity keeps the value before any change, so
    /// the pair shows the variance.
    /// </summary>
    public int Quantity { get; set; }
    public int OriginalQuantity { get; set; }
    public string Group { get; set; }
    public DateTime CountedDateTime { get; set; }

    public int LocationId { get; set; }
    public Location Location { get; set; }

    public int ItemMasterId { get; set; }
    public ItemMaster ItemMaster { get; set; }

    /// <summary>
    /// Null when the counted item is not lot-tracked.
    /// </summary>
    public int? LotId { get; set; }
    public Lot? Lot { get; set; }

    public int UserId { get; set; }
    public User User { get; set; }

    /// <summary>
    /// The "up chain" count. If this CycleCount has a Parent Count, then it will reference it.
    /// </summary>
    public int? ParentCountId { get; set; }
    public CycleCountPerformed? ParentCount { get; set; }

    /// <summary>
    /// Other counts in this "down chain" of a count which has been reviewed, or "nested recounts".
    /// </summary>
    public List<CycleCountPerformed> RelatedCounts { get; set; }

    /// <summary>
    /// Count tasks still open that point back at this count as their parent, such as requested
    /// recounts.
    /// </summary>
    public List<CycleCountTask> OpenTasks { get; set; }
}
