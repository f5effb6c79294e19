using System.Collections.Generic;
using System.Linq;
using ErrorOr;
using CYNOTIA.Cmn.Services.Merging.Builders;

namespace CYNOTIA.Cmn.Services.Merging;

/// <summary>
/// Copies chosen fields from one record onto another of the same type, but only fields configured
/// as overridable.
/// </summary>
public static class MergeApplier
{
    /// <summary>
    /// Applies merge (overwrite) to destination object based on explicit configuration.
    /// </summary>
    public static ErrorOr<Success> Apply<T>(
        T source,
        T destination,
        List<string> overrideFields,
        MergeConfiguration<T> config)
        where T : class
    {
        // An empty list is success with nothing copied.
        if (overrideFields.Count == 0)
            return Result.Success;

        // Validate allowed fields
        var invalidFields = overrideFields
            .Where(f => !config.OverridableProperties.ContainsKey(f))
            .ToArray();

        if (invalidFields.Length > 0)
        {
            return Error.Validation(
                "General.Validation",
                $"The following fields are not eligible for overwriting: {string.Join(", ", invalidFields)}");
        }

        // Apply merge (Hard Overwrite)
        foreach (string fieldName in overrideFields)
        {
            var property = config.OverridableProperties[fieldName];

            // A hard overwrite: null values are copied as well.
            var newValue = property.GetValue(source);

            property.SetValue(destination, newValue);
        }

        return Result.Success;
    }

    /// <summary>
    /// Helper method that retrieves configuration from the registry and applies merge.
    /// </summary>
    public static ErrorOr<Success> Apply<T>(
        T source,
        T destination,
        List<string> overrideFields)
        where T : class
    {
        // Throws InvalidOperationException when T has no merge configuration.
        var config = MergeConfiguration.For<T>();
        return Apply(source, destination, overrideFields, config);
    }

    /// <summary>
    /// Validates whether the field list is valid for the specified entity type.
    /// </summary>
    public static ErrorOr<Success> Validate<T>(
        List<string> overrideFields,
        MergeConfiguration<T> config)
        where T : class
    {
        // Runs the same check as Apply without writing anything, so a request can be rejected
        // before records are loaded.
        if (overrideFields.Count == 0)
            return Result.Success;

        var invalidFields = overrideFields
            .Where(f => !config.OverridableProperties.ContainsKey(f))
            .ToArray();

        if (invalidFields.Length > 0)
        {
            return Error.Validation(
                "General.Validation",
                $"The following fields are not eligible for overwriting: {string.Join(", ", invalidFields)}");
        }

        return Result.Success;
    }
}
