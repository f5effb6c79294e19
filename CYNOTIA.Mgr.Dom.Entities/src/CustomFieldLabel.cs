/*
 * Gives a display name to a numbered Field within a custom field type. Uid is a fresh version 7
 * Guid, and DisplayName starts null.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class CustomFieldLabel : KeyedBaseEntity
{
    public CustomFieldLabel() => Uid = Guid.CreateVersion7();

    public Guid Uid { get; set; }
    public CustomFieldType FieldType { get; set; }
    public int Field { get; set; }
    public string DisplayName { get; set; }
}
