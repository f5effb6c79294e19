/*
 * Holds one agent's settings as a plain data object: server address and key, station identity,
 * printer names, link and path strings, a pull interval and feature switches. It has no behavior
 * beyond the defaults its constructor sets.
 */
namespace CYNOTIA.Ops.PrintAgent.Old.Domain.Entities
{
    public class AgentConfig
    {
        public int Id { get; set; }

        public string HostUrl { get; set; }

        public string ApiKey { get; set; }

        /// <summary>
        /// Nullable, so a missing station id stays distinct from zero.
        /// </summary>
        public int? StationId { get; set; }

        public string StationName { get; set; }

        public string PrinterQueue { get; set; }

        public string Printer1Name { get; set; }

        public string Printer2Name { get; set; }

        public string MSVCRegex { get; set; }

        public string MSVCLink { get; set; }

        public string DocLink { get; set; }

        public string SupportPath { get; set; }

        public int PullInterval { get; set; }

        public bool IsDebug { get; set; }

        public bool UseExperimentalPrinting { get; set; }

        public bool UseDeduplication { get; set; }

        public bool EnableLogging { get; set; }

        /// <summary>
        /// Every string except MSVCRegex starts empty rather than null, and PullInterval starts at
        /// 5. UseExperimentalPrinting is not assigned here, so it keeps the bool default of false.
        /// </summary>
        public AgentConfig()
        {
            HostUrl = string.Empty;
            ApiKey = string.Empty;
            StationName = string.Empty;
            PrinterQueue = string.Empty;
            Printer1Name = string.Empty;
            Printer2Name = string.Empty;
            MSVCLink = string.Empty;
            DocLink = string.Empty;
            SupportPath = string.Empty;
            PullInterval = 5;
            IsDebug = false;
            UseDeduplication = false;
            EnableLogging = false;
        }
    }
}
