/*
 * Enum marking in-process items as Picked (zero) or Received (one).
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models.Search;

public enum ItemInProcessType
{
    Picked = 0,
    Received = 1
}
