/*
 * Models one print job inside a batch, linked through PrintBatchId and Batch. It records the
 * printer, the line status, where confirmation came from, the spooler job id, the attempt count
 * and timestamps, and whether the outcome was reported upstream.
 */
using System;
using CYNOTIA.Ops.PrintAgent.Old.Domain.Entities.Enums;

namespace CYNOTIA.Ops.PrintAgent.Old.Domain.Entities
{
    public class PrintBatchLine
    {
        public int Id { get; set; }

        public int PrintBatchId { get; set; }

        public PrintBatch Batch { get; set; }

        public int PrintMessageId { get; set; }

        public string ReferenceNumber { get; set; }

        public string DocumentName { get; set; }

        public string PrinterName { get; set; }

        public PrintBatchLineStatus Status { get; set; }

        public PrintConfirmationSource ConfirmationSource { get; set; }

        /// <summary>
        /// Nullable, so an absent spooler job id is kept apart from zero.
        /// </summary>
        public long? SpoolerJobId { get; set; }

        public string Pipeline { get; set; }

        public int Attempt { get; set; }

        public DateTime ClaimedUtc { get; set; }

        public DateTime? SpooledUtc { get; set; }

        public DateTime? SettledUtc { get; set; }

        public string FailureReason { get; set; }

        public bool ReportedUpstream { get; set; }

        public string ReportFailureReason { get; set; }

        /// <summary>
        /// A new line starts Claimed with ClaimedUtc set to now, NotAvailable as its confirmation
        /// source and Attempt at 1. SpooledUtc and SettledUtc stay null.
        /// </summary>
        public PrintBatchLine()
        {
            DocumentName = string.Empty;
            PrinterName = string.Empty;
            Status = PrintBatchLineStatus.Claimed;
            ClaimedUtc = DateTime.UtcNow;
            ConfirmationSource = PrintConfirmationSource.NotAvailable;
            Attempt = 1;
        }
    }
}
