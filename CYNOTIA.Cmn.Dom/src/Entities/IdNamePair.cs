namespace CYNOTIA.Cmn.Dom.Entities;

/// <summary>
/// An entity's id with its name.
/// </summary>
public sealed record IdNamePair<TId, TName>(TId Id, TName Name);
