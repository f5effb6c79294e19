/*
 * Stores a page entry with an optional description and controller and action name strings. The
 * whole class is marked obsolete.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("Will be removed when saved filters are revamped.")]
public class Page : LegacyEntity
{
    public string? Description { get; set; }

    public string Controller { get; set; }

    public string Action { get; set; }
}
