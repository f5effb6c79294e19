namespace CYNOTIA.Mgr.Dom.Entities.AlgorithmPipeline.Enums;

/// <summary>
/// Outcome classification for an
/// <see cref="AlgorithmExecutionSummary"/>.
/// </summary>
public enum SelectionStatusEnum
{
    FullySelected,
    PartiallySelected,
    NoneSelected
}
