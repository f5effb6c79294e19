/*
 * Names pick session modes; Both's value 3 equals Single plus Batch.
 */
namespace CYNOTIA.Mgr.Services.Picking.Enums;

/// <summary>Pick session mode.</summary>
public enum PickSessionMode
{
    None = 0,
    Single = 1,
    Batch = 2,
    Both = 3
}
