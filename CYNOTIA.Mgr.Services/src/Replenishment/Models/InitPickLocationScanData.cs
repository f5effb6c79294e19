/*
 * Pairs a user id with a location name string that starts empty.
 */
namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class InitPickLocationScanData
{
    public int UserId { get; set; }

    public string LocationName { get; set; } = string.Empty;
}
