namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PresentationColor
{
    //KEEP THIS FOREVER - OVERRIDE THESE VALUES WITH ITEM TAGS
    C1,
    C2,
    C3,
    C4,
    C5,
    C6,
    C7,
    C8,
    C9,
    C10
}
