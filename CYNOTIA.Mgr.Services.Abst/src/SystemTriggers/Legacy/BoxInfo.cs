/*
 * Optional box dimensions and weight as decimals; null means the value was not supplied.
 */
namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class BoxInfo
    {
        public decimal? Height { get; set; }

        public decimal? Width { get; set; }

        public decimal? Length { get; set; }

        public decimal? BoxWeight { get; set; }
    }
}
