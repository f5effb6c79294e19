/*
 * Collects patch rules that pair a property read from TSource with one written on TEntity, keyed
 * by the source property's name, and Build wraps them in a PatchConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace CYNOTIA.Cmn.Services.Patching.Builders;

public class PatchConfigurationBuilder<TSource, TEntity>
    where TSource : class
    where TEntity : class
{
    private readonly Dictionary<string, PatchPropertyMapping> _mappings = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The two properties may differ in name and type; PatchApplier writes the value as read, so a
    /// type mismatch only shows when a patch runs.
    /// </summary>
    public PatchConfigurationBuilder<TSource, TEntity> AllowPatch<TSourceProp, TEntityProp>(
        Expression<Func<TSource, TSourceProp>> sourceProperty,
        Expression<Func<TEntity, TEntityProp>> entityProperty)
    {
        var sourcePropertyInfo = GetPropertyInfo(sourceProperty);
        var entityPropertyInfo = GetPropertyInfo(entityProperty);

        // A second rule for the same source name replaces the first.
        _mappings[sourcePropertyInfo.Name] = new PatchPropertyMapping(sourcePropertyInfo, entityPropertyInfo);

        return this;
    }

    internal PatchConfiguration<TSource, TEntity> Build()
    {
        return new PatchConfiguration<TSource, TEntity>(_mappings);
    }

    private static PropertyInfo GetPropertyInfo<T, TProperty>(Expression<Func<T, TProperty>> propertyExpression)
    {
        if (propertyExpression.Body is MemberExpression memberExpression)
        {
            return (PropertyInfo)memberExpression.Member;
        }

        // A conversion node, as produced when a value-type property is boxed, is unwrapped to
        // reach the property.
        if (propertyExpression.Body is UnaryExpression { Operand: MemberExpression unaryMemberExpression })
        {
            return (PropertyInfo)unaryMemberExpression.Member;
        }

        throw new ArgumentException("Expression must be a property access", nameof(propertyExpression));
    }
}
