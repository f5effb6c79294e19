/*
 * Create request naming its facility by string and its pick tickets by number.
 */
namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Create.Models;

public class CreateAssemblyConsolidationWithNames : CreateAssemblyConsolidationBase
{
    public CreateAssemblyConsolidationWithNames()
    {
        // A new instance gets an empty, not null, number list.
        PickTicketNumbers = [];
    }

    public string? Facility { get; set; }
    public IReadOnlyList<string> PickTicketNumbers { get; set; }
}
