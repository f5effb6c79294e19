/*
 * Copies the fields a caller marks as provided from a source object onto an entity, using a
 * PatchConfiguration that is either passed in or fetched from the registry. It stops at the first
 * field it cannot write and otherwise reports whether anything was written.
 */
using System;
using System.Collections.Generic;
using ErrorOr;
using CYNOTIA.Cmn.Services.Patching.Builders;

namespace CYNOTIA.Cmn.Services.Patching;

public static class PatchApplier
{
    /// <summary>
    /// Applies patch to destination object based on explicit configuration.
    /// </summary>
    public static ErrorOr<bool> Apply<TSource, TEntity>(
        TSource source,
        TEntity entity,
        HashSet<string> providedFields,
        PatchConfiguration<TSource, TEntity> config)
        where TSource : class
        where TEntity : class
    {
        bool hasChanges = false;

        // Names without a mapping are skipped silently, and fields written before a failing one
        // stay written on the entity.
        foreach (string fieldName in providedFields)
        {
            if (config.TryGetMapping(fieldName, out var mapping) && mapping != null)
            {
                var sourceValue = mapping.SourceProperty.GetValue(source);

                // A provided field whose value is null counts as an explicit clear and is written
                // to the entity as null; a non-nullable value-type property rejects it instead.
                if (sourceValue is null)
                {
                    // Only Nullable<T> types count here; a reference-type property yields false
                    // and is handled in the else branch.
                    bool isNullable = Nullable.GetUnderlyingType(mapping.EntityProperty.PropertyType) != null;
                    if (isNullable)
                    {
                        mapping.EntityProperty.SetValue(entity, null);
                    }
                    else
                    {
                        // A plain value type such as int cannot hold null, so the patch stops with
                        // a validation error.
                        if (mapping.EntityProperty.PropertyType.IsValueType)
                        {
                            string nullMessage = $"Field '{fieldName}' does not accept a null value.";
                            return Error.Validation("General.Validation", nullMessage);
                        }
                        // Reference-type properties take the null.
                        mapping.EntityProperty.SetValue(entity, null);
                    }

                    hasChanges = true;
                }
                else
                {
                    // SetValue throws when the value's type does not fit the property, for example
                    // a string for an int property; that becomes a validation error naming the
                    // expected type.
                    try
                    {
                        mapping.EntityProperty.SetValue(entity, sourceValue);
                        hasChanges = true;
                    }
                    catch
                    {
                        string errorMessage = $"Field '{fieldName}' expects value type {mapping.EntityProperty.PropertyType.Name}. Instead, got '{sourceValue}'.";
                        return Error.Validation("General.Validation", errorMessage);
                    }
                }
            }
        }

        // True whenever any value was written, even if it equals the value already there.
        return hasChanges;
    }

    /// <summary>
    /// Helper method that retrieves configuration from the registry and applies patch.
    /// </summary>
    public static ErrorOr<bool> Apply<TSource, TEntity>(
        TSource source,
        TEntity entity,
        HashSet<string> providedFields)
        where TSource : class
        where TEntity : class
    {
        var config = PatchConfiguration.For<TSource, TEntity>();
        return Apply(source, entity, providedFields, config);
    }
}
