/*
 * Models a print batch that groups PrintBatchLine records and tracks its status along with its
 * start, last-activity and close times. A new batch starts Open with an empty line list and a null
 * ClosedUtc.
 */
using System;
using System.Collections.Generic;
using CYNOTIA.Ops.PrintAgent.Old.Domain.Entities.Enums;

namespace CYNOTIA.Ops.PrintAgent.Old.Domain.Entities
{
    public class PrintBatch
    {
        public int Id { get; set; }

        public string BatchNumber { get; set; } = string.Empty;

        public string SourceBatchName { get; set; }

        public string Queue { get; set; }

        public string StationName { get; set; }

        public PrintBatchStatus Status { get; set; }

        public DateTime StartedUtc { get; set; }

        public DateTime LastActivityUtc { get; set; } = DateTime.UtcNow;

        public DateTime? ClosedUtc { get; set; }

        public ICollection<PrintBatchLine> Lines { get; set; }

        public PrintBatch()
        {
            Queue = string.Empty;
            StationName = string.Empty;
            // StartedUtc and LastActivityUtc both read the clock when the batch is created, so a
            // fresh batch starts with them close together.
            StartedUtc = DateTime.UtcNow;
            Status = PrintBatchStatus.Open;
            Lines = new List<PrintBatchLine>();
        }
    }
}
