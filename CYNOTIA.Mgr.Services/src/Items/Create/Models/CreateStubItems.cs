/*
 * Batch request carrying several item numbers and one optional client id.
 */
namespace CYNOTIA.Mgr.Services.Items.Create.Models;

public class CreateStubItems
{
    /// <summary>
    /// Starts with no item numbers rather than null.
    /// </summary>
    public CreateStubItems() => ItemNumbers = Array.Empty<string>();
    public IEnumerable<string> ItemNumbers { get; set; }
    public int? ClientId { get; set; }
}
