/*
 * Pairs a quantity with an optional facility id and its name.
 */
using System;

namespace CYNOTIA.Mgr.Services.PickTicketLines.Models
{
    public class OpenPickTicketLineQuantityFiltered
    {
        public Guid? FacilityId { get; set; }
        public string FacilityName { get; set; }
        public int Quantity { get; set; }
    }
}
