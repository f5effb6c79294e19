/*
 * Marks whether an in-process item was picked (0) or received (1).
 */
namespace CYNOTIA.Mgr.Services.Search.Models;

public enum ItemInProcessType
{
    Picked = 0,
    Received = 1,
}
