/*
 * Cart id and label with its cart type names; the label and the list start empty.
 */
namespace CYNOTIA.Mgr.Services.Picking.Models;

public class PickingCart
{
    public PickingCart()
    {
        Label = string.Empty;
        CartTypes = [];
    }

    public int Id { get; set; }
    public string Label { get; set; }
    public List<string> CartTypes { get; set; }
}
