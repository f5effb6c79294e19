/*
 * Holds the finished patch rules: for each allowed source property name, the source property to
 * read and the entity property to write. The dictionary arrives from the builder with a
 * case-insensitive comparer, so CanPatch and TryGetMapping match names regardless of case.
 */
using System.Collections.Generic;
using System.Reflection;

namespace CYNOTIA.Cmn.Services.Patching.Builders;

public class PatchPropertyMapping
{
    public PropertyInfo SourceProperty { get; }
    public PropertyInfo EntityProperty { get; }

    internal PatchPropertyMapping(PropertyInfo sourceProperty, PropertyInfo entityProperty)
    {
        SourceProperty = sourceProperty;
        EntityProperty = entityProperty;
    }
}

public class PatchConfiguration<TSource, TEntity>
    where TSource : class
    where TEntity : class
{
    public IReadOnlyDictionary<string, PatchPropertyMapping> Mappings { get; }

    internal PatchConfiguration(Dictionary<string, PatchPropertyMapping> mappings)
    {
        Mappings = mappings;
    }

    public bool CanPatch(string propertyName) =>
        Mappings.ContainsKey(propertyName);

    public bool TryGetMapping(string propertyName, out PatchPropertyMapping? mapping) =>
        Mappings.TryGetValue(propertyName, out mapping);
}
