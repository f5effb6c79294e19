/*
 * Records which properties of T a merge may overwrite and turns that record into a read-only
 * MergeConfiguration<T>. A configuration class calls AllowOverride and AllowNestedOverride on a
 * builder, and Build then hands the collected dictionaries to the configuration. Lookups there
 * ignore letter case because both dictionaries use OrdinalIgnoreCase. Nested objects and
 * collections get their own builder, which is built right away and stored untyped, so readers must
 * ask for it with the matching item type.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace CYNOTIA.Cmn.Services.Merging.Builders;

public class MergeConfigurationBuilder<T> where T : class
{
    /// <summary>
    /// Maps an allowed field name to the property that is actually written; registering the same
    /// name again replaces the earlier entry.
    /// </summary>
    private readonly Dictionary<string, PropertyInfo> _overridableProperties = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, object> _nestedConfigurations = new(StringComparer.OrdinalIgnoreCase);

    public MergeConfigurationBuilder<T> AllowOverride<TProperty>(
        Expression<Func<T, TProperty>> propertyExpression)
    {
        var propertyInfo = GetPropertyInfo(propertyExpression);
        _overridableProperties[propertyInfo.Name] = propertyInfo;
        return this;
    }

    /// <summary>
    /// Allows overriding navigation and foreign key simultaneously.
    /// </summary>
    /// <typeparam name="TProperty">Type of property of entity (alowed override)</typeparam>
    /// <param name="navigationProperty">Path to property of entity (allowed override), e.g. x => x.ErrorReport</param>
    /// <param name="foreignKeyProperty">Path to property of entity (allowed override), e.g. x => x.ErrorReportId</param>
    public MergeConfigurationBuilder<T> AllowOverride<TProperty>(
        Expression<Func<T, TProperty>> navigationProperty,
        Expression<Func<T, object>> foreignKeyProperty)
    {
        // Both names map to the foreign key property, so a merge asked to override "ErrorReport"
        // copies ErrorReportId and never assigns the navigation object itself.
        var navProperty = GetPropertyInfo(navigationProperty);
        // The foreign key lambda returns object, so a value-type key such as an int arrives
        // wrapped in a conversion node, which GetPropertyInfo unwraps.
        var fkProperty = GetPropertyInfo(foreignKeyProperty);

        // Allow entity navigation replacement
        _overridableProperties[navProperty.Name] = fkProperty;
        _overridableProperties[fkProperty.Name] = fkProperty;

        return this;
    }

    /// <summary>
    /// Configures a single nested object (e.g. MetaData, Address).
    /// </summary>
    public MergeConfigurationBuilder<T> AllowNestedOverride<TObject>(
        Expression<Func<T, TObject>> objectExpression,
        Action<MergeConfigurationBuilder<TObject>> configure)
        where TObject : class
    {
        var propertyInfo = GetPropertyInfo(objectExpression);
        var nestedBuilder = new MergeConfigurationBuilder<TObject>();
        // The nested builder is configured and built here, and its result is stored as object
        // under the property name; a second call for the same property replaces it.
        configure(nestedBuilder);
        _nestedConfigurations[propertyInfo.Name] = nestedBuilder.Build();
        return this;
    }

    /// <summary>
    /// Configures a collection of objects (e.g. Tags, Keywords).
    /// </summary>
    public MergeConfigurationBuilder<T> AllowNestedOverride<TItem>(
        Expression<Func<T, IEnumerable<TItem>>> collectionExpression,
        Action<MergeConfigurationBuilder<TItem>> configure)
        where TItem : class
    {
        // Rules are built against the element type TItem rather than the collection, so they
        // describe each item.
        var propertyInfo = GetPropertyInfo(collectionExpression);
        var nestedBuilder = new MergeConfigurationBuilder<TItem>();
        configure(nestedBuilder);
        _nestedConfigurations[propertyInfo.Name] = nestedBuilder.Build();
        return this;
    }

    internal MergeConfiguration<T> Build()
    {
        // The builder's own dictionaries are passed without copying, so calls made on this builder
        // after Build still change the returned configuration.
        return new MergeConfiguration<T>(_overridableProperties, _nestedConfigurations);
    }

    /// <summary>
    /// Accepts x =&gt; x.Prop, or the same access wrapped in a conversion; anything else throws
    /// ArgumentException, and a field access fails the PropertyInfo cast with InvalidCastException.
    /// </summary>
    private static PropertyInfo GetPropertyInfo<TProperty>(Expression<Func<T, TProperty>> propertyExpression)
    {
        if (propertyExpression.Body is MemberExpression memberExpression)
        {
            return (PropertyInfo)memberExpression.Member;
        }

        if (propertyExpression.Body is UnaryExpression unaryExpression && 
            unaryExpression.Operand is MemberExpression unaryMemberExpression)
        {
            return (PropertyInfo)unaryMemberExpression.Member;
        }

        throw new ArgumentException("Expression must be a property access", nameof(propertyExpression));
    }
}

public class MergeConfiguration<T> where T : class
{
    public IReadOnlyDictionary<string, PropertyInfo> OverridableProperties { get; }
    public IReadOnlyDictionary<string, object> NestedConfigurations { get; }

    internal MergeConfiguration(
        Dictionary<string, PropertyInfo> overridableProperties,
        Dictionary<string, object> nestedConfigurations)
    {
        OverridableProperties = overridableProperties;
        NestedConfigurations = nestedConfigurations;
    }

    public bool CanOverride(string propertyName) =>
        OverridableProperties.ContainsKey(propertyName);

    public bool TryGetNestedConfiguration<TItem>(string propertyName, out MergeConfiguration<TItem>? configuration)
        where TItem : class
    {
        if (NestedConfigurations.TryGetValue(propertyName, out var config))
        {
            // The stored object is cast back to MergeConfiguration<TItem>; asking with a different
            // item type than the one configured throws InvalidCastException rather than returning
            // false.
            configuration = (MergeConfiguration<TItem>)config;
            return true;
        }

        configuration = null;
        return false;
    }
}
