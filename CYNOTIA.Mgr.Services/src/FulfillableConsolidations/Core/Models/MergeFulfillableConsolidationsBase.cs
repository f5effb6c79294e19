/*
 * Shared merge request data: the note-combining flags and lists of consolidation and line field
 * names to override, all required at initialization.
 */
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

public abstract class MergeFulfillableConsolidationsBase
{
    public required MergeFulfillableConsolidationConfig Config { get; init; }
    public required List<string> OverrideFields { get; init; }
    public required List<string> OverrideLineFields { get; init; }
}
