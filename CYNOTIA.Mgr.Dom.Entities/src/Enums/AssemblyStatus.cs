namespace CYNOTIA.Mgr.Dom.Entities.Enums;

/// <summary>
/// Per-line OLPN creation lifecycle. NULL on the parent
/// <see cref="OrderLine.AssemblyStatus"/> means "not an assemblable line";
/// classification is driven by the presence of an
/// <see cref="ItemBoms.ItemBomVersion"/> in <see cref="ItemBomVersionStatus.Released"/>.
/// </summary>
public enum AssemblyStatus
{
    NotAssembled,
    PartiallyAssembled,
    Assembled,
    Skipped
}
