using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Core;
using CYNOTIA.Mgr.Services.PickTickets.Abst;
using CYNOTIA.Mgr.Services.PickTickets.Core.Models;
using CYNOTIA.Cmn.Services.Merging;
using CYNOTIA.Cmn.Services.Merging.Builders;
using ErrorOr;

namespace CYNOTIA.Mgr.Services.PickTickets.Core;

public partial class PickTicketService : PickTicketServiceBase, IPickTicketService
{
    public async Task<ErrorOr<Success>> MergeWithIdsAsync(MergePickTicketsWithIds data, string? updatedBy)
    {
        if (Equals(data.ParentId, data.OtherId))
        {
            return Error.Validation(description: "A pick ticket cannot be merged with itself.");
        }

        // Get the parent and other entities from the repository
        var parentPickTicket = await PickTicketRepository.GetByIdAsync(data.ParentId, includeDetails: true).ConfigureAwait(false);
        // Both tickets are loaded with details so that Lines is filled for matching.
        var otherPickTicket = await PickTicketRepository.GetByIdAsync(data.OtherId, includeDetails: true).ConfigureAwait(false);

        // Configure the merge - use ParentKeepsWins strategy for PickTickets
        var lineConfig = MergeConfiguration<PickTicketLine>.Create(MergeStrategy.ParentKeepsWins)
            .MatchOn(nameof(PickTicketLine.LineNo), nameof(PickTicketLine.ItemIdentifier))
            .WithMaxCandidates(5);

        // Get matches between parent and other lines
        var matches = Merger.GetMatches(parentPickTicket.Lines, otherPickTicket.Lines, lineConfig);

        // Process each pair of matching lines
        foreach (var (matchParentLine, matchOtherLine) in matches)
        {
            // Merge line properties based on configuration
            Merger.Merge(matchParentLine, matchOtherLine, lineConfig);
        }

        // For unmatched other lines, add them to the parent pick ticket
        var unmatchedOtherLines = otherPickTicket.Lines.Where(l => !matches.Any(m => m.Other.Id == l.Id));
        // Matching is by line Id, so any other line that no pair claims moves across. The query is
        // lazy and reads the other ticket's Lines, not the parent's, so adding to the parent while
        // looping does not change what it yields.
        foreach (var otherLine in unmatchedOtherLines)
        {
            // The other ticket's own line object is added, not a copy. Matched other lines are
            // never added and stay on the other ticket.
            parentPickTicket.Lines.Add(otherLine);
        }

        // Save the merged parent pickTicket
        await Repository.UpdateAsync(parentPickTicket, updatedBy).ConfigureAwait(false);

        // Delete the other pickTicket
        Repository.Remove(otherPickTicket);
        // This one save commits the removal queued just above.
        await Repository.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }
}
