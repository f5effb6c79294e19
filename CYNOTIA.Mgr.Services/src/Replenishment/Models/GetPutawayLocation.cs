/*
 * Names a putaway location by LocationName, which starts empty rather than null, together with
 * user and item ids.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class GetPutawayLocation
{
    public GetPutawayLocation()
    {
        LocationName = string.Empty;
    }

    public int UserId { get; set; }

    public int ItemId { get; set; }

    public string LocationName { get; set; }
}
