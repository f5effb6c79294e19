/*
 * Lookup of components by slot and type key, returning either an instance or its descriptor, plus
 * listings per slot and across all slots.
 */
using System.Collections.Generic;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Registry;

public interface IComponentRegistry
{
    /// <summary>
    /// Returns an untyped object, so the caller must cast it to the contract for that slot.
    /// </summary>
    object Resolve(SlotKind slot, string typeKey);

    ComponentDescriptor GetDescriptor(SlotKind slot, string typeKey);

    IReadOnlyList<ComponentDescriptor> GetAvailableComponents(SlotKind slot);

    IReadOnlyList<ComponentDescriptor> GetAll();
}
