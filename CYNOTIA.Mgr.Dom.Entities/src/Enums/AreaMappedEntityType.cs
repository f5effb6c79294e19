/*
 * Obsolete marker for whether an area maps to a facility or a zone.
 */
using System;

namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete("Helper for order management transition, goes away after completion")]
public enum AreaMappedEntityType
{
    Facility,
    Zone
}
