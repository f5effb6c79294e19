using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CYNOTIA.Cmn.Services.Merging.Builders;

namespace CYNOTIA.Cmn.Services.Merging;

// Helper class to access merge configuration
public static class MergeConfiguration
{
    /// <summary>
    /// Gets the merge configuration for the specified type.
    /// </summary>
    /// <typeparam name="T">The type of the entity.</typeparam>
    /// <returns>Merge configuration for the specified type.</returns>
    public static MergeConfiguration<T> For<T>() where T : class
    {
        // Throws when T has no IMergeConfiguration implementation in any scanned assembly.
        return MergeConfigurationRegistry.Instance.GetConfiguration<T>();
    }

    /// <summary>
    /// Checks whether a field is overridable for the specified type.
    /// </summary>
    /// <typeparam name="T">The type of the entity.</typeparam>
    /// <param name="fieldName">The name of the field.</param>
    /// <returns>True if the field is overridable; otherwise, false.</returns>
    public static bool IsOverridable<T>(string fieldName) where T : class
    {
        // Field names are matched case-insensitively.
        return MergeConfigurationRegistry.Instance.IsOverridable<T>(fieldName);
    }

    /// <summary>
    /// Gets the PropertyInfo for the specified field.
    /// </summary>
    /// <typeparam name="T">The type of the entity.</typeparam>
    /// <param name="fieldName">The name of the field.</param>
    /// <returns>PropertyInfo for the field or null if not found.</returns>
    public static PropertyInfo? GetTargetProperty<T>(string fieldName) where T : class
    {
        return MergeConfigurationRegistry.Instance.GetTargetProperty<T>(fieldName);
    }
}

// Registry for configurations (singleton pattern)
internal class MergeConfigurationRegistry
{
    /// <summary>
    /// Holds one built merge configuration per entity type; it mirrors the patch registry with a
    /// single type key.
    /// </summary>
    private static readonly Lazy<MergeConfigurationRegistry> _instance;

    static MergeConfigurationRegistry()
    {
        _instance = new Lazy<MergeConfigurationRegistry>(() => new MergeConfigurationRegistry());
    }

    public static MergeConfigurationRegistry Instance => _instance.Value;

    private readonly Dictionary<Type, object> _configurations = new();
    private readonly object _lock = new();
    private bool _isConfigured = false;

    private MergeConfigurationRegistry()
    {
        // Scans assemblies already loaded when the registry is first used; later ones are reached
        // through the fallback in GetConfiguration.
        AutoConfigure();
    }

    private void AutoConfigure()
    {
        // Load configurations from all loaded assemblies
        var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && !IsSystemAssembly(a));

        foreach (var assembly in loadedAssemblies)
        {
            TryLoadConfigurationsFromAssembly(assembly);
        }

        _isConfigured = true;
    }

    private void TryLoadConfigurationsFromAssembly(System.Reflection.Assembly assembly)
    {
        try
        {
            // Any exception while reading types skips that whole assembly.
            var configurationTypes = assembly.GetTypes()
                .Where(t => !t.IsAbstract && !t.IsInterface)
                .Select(t => new
                {
                    Type = t,
                    Interface = t.GetInterfaces()
                        .FirstOrDefault(i => i.IsGenericType &&
                            i.GetGenericTypeDefinition() == typeof(IMergeConfiguration<>))
                })
                .Where(x => x.Interface != null);

            foreach (var item in configurationTypes)
            {
                // Only the first matching IMergeConfiguration interface on each class is
                // registered.
                ApplyConfiguration(item.Type, item.Interface!);
            }
        }
        catch
        {
            // Ignore assemblies that cannot be scanned (e.g. System, dynamic assemblies)
        }
    }

    private void ApplyConfiguration(Type configurationType, Type interfaceType)
    {
        // Get generic type argument from interface
        var genericType = interfaceType.GetGenericArguments()[0];

        // If configuration already exists for this type, it's probably a duplicate
        if (_configurations.ContainsKey(genericType))
        {
            // The first configuration found for a type wins, depending on assembly load order.
            return;
        }

        // Create instance of configuration
        var configurationInstance = Activator.CreateInstance(configurationType);

        // Create builder
        var builderType = typeof(MergeConfigurationBuilder<>).MakeGenericType(genericType);
        var builderInstance = Activator.CreateInstance(builderType);

        // Call Configure(builder)
        var configureMethod = interfaceType.GetMethod(nameof(IMergeConfiguration<object>.Configure));
        // Configure runs once per type; the built result is cached for the life of the process.
        configureMethod!.Invoke(configurationInstance, new[] { builderInstance });

        // Extract Build() method from builder
        var buildMethod = builderType.GetMethod("Build", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // Build is internal, so reflection needs NonPublic binding.
        var configuration = buildMethod!.Invoke(builderInstance, null);

        _configurations[genericType] = configuration!;
    }

    private bool IsSystemAssembly(System.Reflection.Assembly assembly)
    {
        var name = assembly.GetName().Name;
        return name != null && (
            name.StartsWith("System.") ||
            name.StartsWith("Microsoft.") ||
            name.StartsWith("netstandard") ||
            name == "mscorlib"
        );
    }

    public MergeConfiguration<T> GetConfiguration<T>() where T : class
    {
        return (MergeConfiguration<T>)GetConfiguration(typeof(T));
    }

    public object GetConfiguration(Type entityType)
    {
        // One lock serializes lookups and rescans over a dictionary that is not thread-safe.
        lock (_lock)
        {
            // If configuration exists, return it
            if (_configurations.TryGetValue(entityType, out var config))
            {
                return config;
            }

            // Try to load configuration from assembly where type entityType is located
            // (in case it was created dynamically after loading)
            TryLoadConfigurationsFromAssembly(entityType.Assembly);

            // Check again
            if (_configurations.TryGetValue(entityType, out config))
            {
                return config;
            }

            throw new InvalidOperationException(
                $"No merge configuration found for type {entityType.Name}. " +
                $"Ensure you have created a class implementing IMergeConfiguration<{entityType.Name}> " +
                $"in the same assembly as {entityType.Name} or in an assembly that is loaded.");
        }
    }

    public bool IsOverridable<T>(string fieldName) where T : class
    {
        var config = GetConfiguration<T>();
        return config.OverridableProperties.ContainsKey(fieldName);
    }

    public PropertyInfo? GetTargetProperty<T>(string fieldName) where T : class
    {
        var config = GetConfiguration<T>();
        config.OverridableProperties.TryGetValue(fieldName, out var property);
        return property;
    }
}
