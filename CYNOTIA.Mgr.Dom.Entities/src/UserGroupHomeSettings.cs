using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Home screen options. The general search flag is kept but documented as deprecated.
/// </summary>
public class UserGroupHomeSettings : BaseEntity
{
    /// <summary>
    /// Whether to show the general search box on the home screen.
    /// </summary>
    /// <remarks>Deprecated. This setting was added before the entity-specific search was available.</remarks>
    public bool EnableGeneralSearch { get; set; }

    /// <summary>
    /// Whether to show the clear cart option on the home screen.
    /// </summary>
    public bool AllowClearCart { get; set; }
}
