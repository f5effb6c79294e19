// ReSharper disable once CheckNamespace
namespace CYNOTIA.Mgr.Services.Picking.Models;

public class PickingOverrideLocation
{
}
