/*
 * Enumerates the three kinds of assignable location: home, dedicated and preferred.
 */
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Inventories.Core.Models;

public enum AssignableLocationType
{
    Home,
    Dedicated,
    Preferred
}
