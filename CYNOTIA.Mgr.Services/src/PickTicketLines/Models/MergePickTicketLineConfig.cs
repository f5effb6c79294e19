/*
 * Holds one option for merging pick ticket lines: whether notes get combined.
 */
namespace CYNOTIA.Mgr.Services.PickTicketLines.Models
{
    public class MergePickTicketLineConfig
    {
        public bool CombineNotes { get; set; }
    }
}
