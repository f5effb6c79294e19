using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Mappers;

/// <summary>
/// Maps item aliases to their flat response form.
/// </summary>
public static class ItemAliasMappers
{
    public static FlatItemAlias ToFlatItemAlias(this ItemAlias alias) => new(alias);
}
