namespace CYNOTIA.Mgr.Services.PickTickets.Core.Models;

/// <summary>
/// Written for IPickTicketService (not shipped): whether notes of the merged tickets and of their
/// merged lines are joined instead of one side winning.
/// </summary>
public class MergePickTicketsConfig
{
    public bool CombineNotes { get; set; }
    public bool CombineLineNotes { get; set; }
}

/// <summary>
/// Written for IPickTicketService (not shipped): the source ticket is absorbed by the destination;
/// both must belong to the same order. Override lists name the source fields that win.
/// </summary>
public class MergePickTicketsWithIds
{
    public required Guid SourceId { get; init; }
    public required Guid DestinationId { get; init; }
    public MergePickTicketsConfig Config { get; init; } = new();
    public List<string> OverrideFields { get; init; } = [];
    public List<string> OverrideLineFields { get; init; } = [];
}

/// <summary>
/// Written for IPickTicketService (not shipped): tickets by their pick ticket numbers.
/// </summary>
public class MergePickTicketsWithNames
{
    public required string SourcePickTicketNumber { get; init; }
    public required string DestinationPickTicketNumber { get; init; }
    public MergePickTicketsConfig Config { get; init; } = new();
    public List<string> OverrideFields { get; init; } = [];
    public List<string> OverrideLineFields { get; init; } = [];
}
