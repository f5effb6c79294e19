/*
 * Carries a location scan for one or more order numbers, with an optional BoxLPN and cart label;
 * OrderNumbers stays null until a list is assigned.
 */
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class StageItem
    {
        public List<string> OrderNumbers { get; set; }
        public string LocationScan { get; set; }
        public string? BoxLPN { get; set; }
        public string? CartLabel { get; set; }
        public string Device { get; set; }
        public string User { get; set; }
    }
}
