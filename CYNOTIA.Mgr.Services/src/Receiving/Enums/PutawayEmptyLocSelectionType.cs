/*
 * Empty-location selection options for putaway; the members are written in lowercase.
 */
namespace CYNOTIA.Mgr.Services.Receiving.Enums;
public enum PutawayEmptyLocSelectionType
{
    preferred,
    zone,
    proximity
}
