/*
 * Describes one compartment: its name, grid row and column index and sequence, plus the cart type
 * and batch it belongs to, each given by id and name.
 */
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models
{
   [Obsolete]
   public class LegacyOpenBatchCompartment
    {
        /// <summary>
        /// Strings start empty rather than null.
        /// </summary>
        public LegacyOpenBatchCompartment()
        {
            CompartmentName = String.Empty;
            CartTypeName = String.Empty;
            BatchName = String.Empty;
        }
        public Int32 Id { get; set; }
        public String CompartmentName { get; set; }
        public Int32 RowIdx { get; set; }
        public Int32 ColIdx { get; set; }
        public Int32 Sequence { get; set; }
        public Int32 CartTypeId { get; set; }
        public String CartTypeName { get; set; }
        public Int32 BatchId { get; set; }
        public String BatchName { get; set; }
    }
}
