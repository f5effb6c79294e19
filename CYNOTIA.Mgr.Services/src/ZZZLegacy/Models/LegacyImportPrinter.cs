/*
 * Describes a printer in legacy import data by numeric id, name, external id and PrinterType.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models
{
   [Obsolete]
   public class LegacyImportPrinter
    {
        public Int32 Id { get; set; }
        public String Name { get; set; }
        public String ExternalId { get; set; }
        public PrinterType PrinterType { get; set; }
    }
}
