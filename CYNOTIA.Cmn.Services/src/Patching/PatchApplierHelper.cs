/*
 * Finds and caches a patch configuration for each pair of source and entity types. On first use,
 * the registry scans loaded assemblies, skipping dynamic ones and those with framework name
 * prefixes, for classes implementing IPatchConfiguration<,>. It creates each one, runs its
 * Configure on a fresh builder and stores the built result by type pair. Lookups go through the
 * static For method; a miss rescans the two types' own assemblies, and a configuration whose setup
 * threw is reported with that exception.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CYNOTIA.Cmn.Services.Patching.Builders;

namespace CYNOTIA.Cmn.Services.Patching;

public static class PatchConfiguration
{
    public static PatchConfiguration<TSource, TEntity> For<TSource, TEntity>()
        where TSource : class
        where TEntity : class
    {
        return PatchConfigurationRegistry.Instance.GetConfiguration<TSource, TEntity>();
    }
}

internal class PatchConfigurationRegistry
{
    /// <summary>
    /// Lazy creates the registry once even when several threads ask at the same time, so the scan
    /// in the constructor runs a single time.
    /// </summary>
    private static readonly Lazy<PatchConfigurationRegistry> _instance;

    static PatchConfigurationRegistry()
    {
        _instance = new Lazy<PatchConfigurationRegistry>(() => new PatchConfigurationRegistry());
    }

    public static PatchConfigurationRegistry Instance => _instance.Value;

    private readonly Dictionary<(Type source, Type entity), object> _configurations = new();
    /// <summary>
    /// Keeps the exception thrown while building a pair's configuration so GetConfiguration can
    /// attach it as the cause.
    /// </summary>
    private readonly Dictionary<(Type source, Type entity), Exception> _failures = new();
    private readonly object _lock = new();

    /// <summary>
    /// Assemblies loaded after this point are only reached through the rescan in GetConfiguration.
    /// </summary>
    private PatchConfigurationRegistry()
    {
        AutoConfigure();
    }

    private void AutoConfigure()
    {
        var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && !IsSystemAssembly(a));

        foreach (var assembly in loadedAssemblies)
        {
            TryLoadConfigurationsFromAssembly(assembly);
        }
    }

    private void TryLoadConfigurationsFromAssembly(System.Reflection.Assembly assembly)
    {
        try
        {
            // GetTypes can throw on assemblies that fail to load, so the whole scan of an assembly
            // is wrapped and a failure to read its types drops every configuration in it.
            var configurationTypes = assembly.GetTypes()
                .Where(t => !t.IsAbstract && !t.IsInterface)
                .Select(t => new { Type = t, Interface = t.GetInterfaces()
                    .FirstOrDefault(i => i.IsGenericType &&
                        i.GetGenericTypeDefinition() == typeof(IPatchConfiguration<,>)) })
                .Where(x => x.Interface != null);

            foreach (var item in configurationTypes)
            {
                // Each configuration gets its own try, so one failing class does not stop the rest
                // of the assembly from loading.
                try
                {
                    ApplyConfiguration(item.Type, item.Interface!);
                }
                catch (Exception ex)
                {
                    var pair = item.Interface!.GetGenericArguments();
                    // Exceptions thrown in the configuration's constructor or Configure come
                    // wrapped in TargetInvocationException, so the inner exception is kept when
                    // present.
                    _failures[(pair[0], pair[1])] = ex.InnerException ?? ex;
                }
            }
        }
        catch
        {
            // Ignore assemblies that cannot be scanned
        }
    }

    private void ApplyConfiguration(Type configurationType, Type interfaceType)
    {
        // Get generic arguments from interface (TSource, TEntity)
        var genericArguments = interfaceType.GetGenericArguments();
        var sourceType = genericArguments[0];
        var entityType = genericArguments[1];
        // The key is the pair of interface type arguments, not the configuration class, so lookups
        // by (TSource, TEntity) find it.
        var key = (sourceType, entityType);

        // If configuration already exists, it's probably a duplicate
        if (_configurations.ContainsKey(key))
        {
            // The first class found for a pair wins; later ones, and repeat scans of the same
            // assembly, return here without running Configure.
            return;
        }

        // Create instance of user configuration
        var configurationInstance = Activator.CreateInstance(configurationType);

        // Create builder of appropriate type using interface generic arguments
        var builderType = typeof(PatchConfigurationBuilder<,>).MakeGenericType(sourceType, entityType);
        var builderInstance = Activator.CreateInstance(builderType);

        // Call Configure(builder)
        var configureMethod = interfaceType.GetMethod(nameof(IPatchConfiguration<object, object>.Configure));
        // Configure fills the builder through its public AllowPatch calls; Build is internal, so
        // it is found below with NonPublic binding flags.
        configureMethod!.Invoke(configurationInstance, [builderInstance]);

        // Extract Build() method from builder
        var buildMethod = builderType.GetMethod("Build",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var configuration = buildMethod!.Invoke(builderInstance, null);

        _configurations[key] = configuration!;
    }

    private bool IsSystemAssembly(System.Reflection.Assembly assembly)
    {
        // Only names starting with these prefixes are skipped, so an assembly named exactly System
        // is still scanned.
        var name = assembly.GetName().Name;
        return name != null && (
            name.StartsWith("System.") ||
            name.StartsWith("Microsoft.") ||
            name.StartsWith("netstandard") ||
            name == "mscorlib"
        );
    }

    public PatchConfiguration<TSource, TEntity> GetConfiguration<TSource, TEntity>()
        where TSource : class
        where TEntity : class
    {
        return (PatchConfiguration<TSource, TEntity>)GetConfiguration(typeof(TSource), typeof(TEntity));
    }

    public object GetConfiguration(Type sourceType, Type entityType)
    {
        // All lookups share one lock, so a rescan on a miss cannot run alongside another lookup or
        // rescan.
        lock (_lock)
        {
            var key = (sourceType, entityType);

            // If configuration exists, return it
            if (_configurations.TryGetValue(key, out var config))
            {
                return config;
            }

            // Try to load configuration from assemblies of types themselves
            // This handles dynamic assemblies
            TryLoadConfigurationsFromAssembly(sourceType.Assembly);
            // On a miss, both assemblies are scanned again on every call, and a configuration that
            // failed before is retried, because failures are never added to the cache.
            TryLoadConfigurationsFromAssembly(entityType.Assembly);

            // Check again
            if (_configurations.TryGetValue(key, out config))
            {
                return config;
            }

            // A recorded build failure takes priority over the generic not-found message and
            // becomes the inner exception.
            if (_failures.TryGetValue(key, out var failure))
            {
                throw new InvalidOperationException(
                    $"Patch configuration for {sourceType.Name} -> {entityType.Name} failed to build.", failure);
            }

            throw new InvalidOperationException(
                $"No patch configuration found for {sourceType.Name} -> {entityType.Name}. " +
                $"Ensure you have created a class implementing IPatchConfiguration<{sourceType.Name}, {entityType.Name}> " +
                $"in the same assembly or in an assembly that is loaded.");
        }
    }
}
