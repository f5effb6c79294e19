namespace CYNOTIA.Mgr.Services.Shared.Models;

/// <summary>
/// The location of a pick ticket inventory row. LocType holds a LocationType value as an int.
/// </summary>
public class PickTicketLocation
{
    public PickTicketLocation()
    {
        Name = string.Empty;
    }

    public int Id { get; set; }
    public string Name { get; set; }
    public int LocType { get; set; }
}
