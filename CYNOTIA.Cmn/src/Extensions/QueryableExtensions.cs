using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using CYNOTIA.Cmn.Extensions.Models;

namespace CYNOTIA.Cmn.Extensions;

/// <summary>
/// Extension methods for <see cref="IQueryable{T}"/> that add server-side filtering,
/// sorting, and pagination support on top of LINQ's built-in <c>Where</c>, <c>OrderBy</c>,
/// <c>Skip</c>, and <c>Take</c> methods.
/// </summary>
public static class QueryableExtensions
{
    /// <summary>
    /// Caches resolved <see cref="PropertyInfo"/> objects keyed by entity type and property name,
    /// avoiding repeated reflection lookups on every filter or sort operation.
    /// </summary>
    private static readonly ConcurrentDictionary<(Type EntityType, string PropertyName), PropertyInfo> _propertyCache = new();

    /// <summary>
    /// Caches <see cref="ParameterExpression"/> objects keyed by element type.
    /// The same parameter instance is reused across all expression trees for a given type,
    /// so nested expressions (e.g. from different filter rules) all share the same parameter
    /// rather than introducing a new one per rule.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, ParameterExpression> _parameterCache = new();

    /// <summary>
    /// Caches sort key lambda expression trees keyed by entity type and property name,
    /// avoiding repeated reflection on every sort operation.
    /// </summary>
    private static readonly ConcurrentDictionary<(Type EntityType, string PropertyName), LambdaExpression> _sortLambdaCache = new();

    /// <summary>
    /// Caches filter builder delegates keyed by entity type, field name, operator, and materialization mode.
    /// Each cached delegate builds a filter lambda from a runtime value.
    /// </summary>
    private static readonly ConcurrentDictionary<FilterKey, Func<string, LambdaExpression>> _filterBuilderCache = new();

    /// <summary>
    /// Controls how multiple sibling filter descriptors are combined in the generated expression tree.
    /// </summary>
    private enum LogicType
    {
        /// <summary>All sibling filters must match (logical AND).</summary>
        And,

        /// <summary>At least one sibling filter must match (logical OR).</summary>
        Or
    }

    /// <summary>
    /// Binding flags used when resolving properties: case-insensitive public instance properties only.
    /// Prevents accidentally matching private, static, or field members.
    /// </summary>
    private const BindingFlags _bindingFlags =
        BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public;

    /// <summary>
    /// Cached MethodInfo for <see cref="string.Contains(string)"/> to avoid repeated reflection
    /// lookups on every string filter operation.
    /// </summary>
    private static readonly MethodInfo? _stringContains =
        typeof(string).GetMethod(nameof(string.Contains), [typeof(string)]);

    /// <summary>
    /// Cached MethodInfo for <see cref="string.StartsWith(string)"/> to avoid repeated reflection
    /// lookups on every string filter operation.
    /// </summary>
    private static readonly MethodInfo? _stringStartsWith =
        typeof(string).GetMethod(nameof(string.StartsWith), [typeof(string)]);

    /// <summary>
    /// Cached MethodInfo for <see cref="string.EndsWith(string)"/> to avoid repeated reflection
    /// lookups on every string filter operation.
    /// </summary>
    private static readonly MethodInfo? _stringEndsWith =
        typeof(string).GetMethod(nameof(string.EndsWith), [typeof(string)]);

    /// <summary>
    /// Cached MethodInfo for <see cref="string.ToLowerInvariant()"/> to avoid repeated reflection
    /// lookups on every in-memory string filter operation.
    /// </summary>
    private static readonly MethodInfo? _stringToLowerInvariant =
        typeof(string).GetMethod(nameof(string.ToLowerInvariant), Type.EmptyTypes);

    /// <summary>
    /// Cached generic <see cref="Queryable.OrderBy{TSource, TKey}"/> method definition,
    /// resolved once at class load to avoid repeated LINQ + reflection resolution on every sort call.
    /// </summary>
    private static readonly MethodInfo _orderBy =
        GetQueryableSortMethod("OrderBy");

    /// <summary>
    /// Cached generic <see cref="Queryable.OrderByDescending{TSource, TKey}"/> method definition,
    /// resolved once at class load to avoid repeated LINQ + reflection resolution on every sort call.
    /// </summary>
    private static readonly MethodInfo _orderByDescending =
        GetQueryableSortMethod("OrderByDescending");

    /// <summary>
    /// Cached generic <see cref="Queryable.ThenBy{TSource, TKey}"/> method definition,
    /// resolved once at class load to avoid repeated LINQ + reflection resolution on every sort call.
    /// </summary>
    private static readonly MethodInfo _thenBy =
        GetQueryableSortMethod("ThenBy");

    /// <summary>
    /// Cached generic <see cref="Queryable.ThenByDescending{TSource, TKey}"/> method definition,
    /// resolved once at class load to avoid repeated LINQ + reflection resolution on every sort call.
    /// </summary>
    private static readonly MethodInfo _thenByDescending =
        GetQueryableSortMethod("ThenByDescending");

    /// <summary>
    /// Takes the provided <paramref name="filter"/> and generates expression code to filter the <paramref name="query"/> item.
    /// Supports server-side (EF Core) and client-side (in-memory) materialization; queries backed by an
    /// <see cref="EnumerableQuery"/> provider are treated as in-memory and compare strings case-insensitively.
    /// </summary>
    /// <typeparam name="T">The element type of the query (must be a reference type to support null checks in filters).</typeparam>
    /// <param name="query">The query to filter.</param>
    /// <param name="filter">The filter to be applied. If <c>null</c>, the original query is returned unchanged.</param>
    /// <returns>A new query with the filter applied, or the original query if no filter criteria are specified.</returns>
    public static IQueryable<T> ApplyFiltering<T>(this IQueryable<T> query, FilterDescriptor filter) where T : class
    {
        ArgumentNullException.ThrowIfNull(query);
        if (filter == null)
        {
            return query;
        }

        // Only an EnumerableQuery provider counts as in-memory, and that mode lowercases both
        // sides of string comparisons.
        bool isInMemory = query.Provider is EnumerableQuery;
        Expression<Func<T, bool>>? predicate = BuildPredicate<T>(filter, isInMemory);
        // A filter that resolves to nothing, such as unknown fields or only empty groups, leaves
        // the query untouched rather than matching nothing.
        if (predicate == null)
        {
            return query;
        }

        return query.Where(predicate);
    }

    /// <summary>
    /// Takes the provided list of <paramref name="sorts"/> and generates expression code to sort the <paramref name="query"/> items.
    /// The first sort uses <c>OrderBy</c>/<c>OrderByDescending</c>; subsequent sorts use
    /// <c>ThenBy</c>/<c>ThenByDescending</c> to break ties. If <paramref name="sorts"/> is empty,
    /// returns the query ordered by a constant <c>true</c> value (effectively unordered).
    /// </summary>
    /// <typeparam name="T">The element type of the query.</typeparam>
    /// <param name="query">The query to sort.</param>
    /// <param name="sorts">The list of sorts to be applied, in priority order.</param>
    /// <returns>A new sorted query, or the original query returned as an <see cref="IOrderedQueryable{T}"/> if no valid sorts are provided.</returns>
    public static IOrderedQueryable<T> ApplySorting<T>(this IQueryable<T> query, IReadOnlyList<SortDescriptor> sorts) where T : class
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(sorts);

        if (sorts.Count == 0)
        {
            // A constant key gives back an IOrderedQueryable without imposing any real order, so
            // callers can always chain ThenBy.
            return query.OrderBy(_ => true);
        }

        IOrderedQueryable<T>? ordered = null;

        foreach (SortDescriptor sort in sorts)
        {
            // A blank field or an unknown property is skipped, and the next valid sort becomes the
            // OrderBy.
            if (string.IsNullOrWhiteSpace(sort.Field))
            {
                continue;
            }

            LambdaExpression? lambda = GetOrBuildSortLambda(typeof(T), sort.Field);
            if (lambda == null)
            {
                continue;
            }

            bool firstSort = ordered == null;
            MethodInfo sortMethod = ResolveSortMethod(sort.Dir, firstSort);

            // The key type comes from the property type, so OrderBy<T, int> and OrderBy<T,
            // string?> are built per field.
            MethodInfo genericSortMethod = sortMethod.MakeGenericMethod(typeof(T), lambda.ReturnType);

            IQueryable<T> sourceQuery = firstSort
                ? query
                : ordered!;

            var call = Expression.Call(
                genericSortMethod,
                sourceQuery.Expression,
                Expression.Quote(lambda));

            // The call is built through the provider so that it stays a translatable expression
            // instead of being compiled in memory.
            ordered = (IOrderedQueryable<T>)sourceQuery.Provider.CreateQuery<T>(call);
        }

        return ordered ?? query.OrderBy(_ => true);
    }

    /// <summary>
    /// Applies skip/take pagination to the query. A <paramref name="skip"/> of zero or less
    /// returns elements from the start; a <paramref name="take"/> of zero or less returns
    /// all remaining elements after skipping.
    /// </summary>
    /// <typeparam name="T">The element type of the query.</typeparam>
    /// <param name="query">The query to paginate.</param>
    /// <param name="skip">The number of elements to skip.</param>
    /// <param name="take">The maximum number of elements to return.</param>
    /// <returns>A new query with skip/take applied.</returns>
    public static IQueryable<T> ApplyPaging<T>(this IQueryable<T> query, int skip, int take) where T : class
    {
        ArgumentNullException.ThrowIfNull(query);

        // A negative skip is treated as 0, and a take of 0 or less applies no limit.
        if (skip < 0)
        {
            skip = 0;
        }

        if (skip > 0)
        {
            query = query.Skip(skip);
        }

        if (take > 0)
        {
            query = query.Take(take);
        }

        return query;
    }

    /// <summary>
    /// Recursively builds a combined predicate from a filter descriptor and its nested filters.
    /// Sibling filters within a parent are combined using the parent's <see cref="LogicType"/>
    /// (AND or OR). When the parent has a <see cref="FilterDescriptor.Field"/> and an operator,
    /// each nested filter is built as a leaf predicate; when the parent has no field, each nested
    /// filter is built recursively as a group. A filter without nested filters but with a
    /// <see cref="FilterDescriptor.Field"/> is treated as a leaf predicate.
    /// </summary>
    /// <typeparam name="T">The element type the predicate operates on.</typeparam>
    /// <param name="filter">The filter descriptor to build a predicate from.</param>
    /// <param name="isInMemory">Whether the query targets an in-memory collection, affecting string comparison and materialization decisions.</param>
    /// <returns>A lambda expression representing the combined predicate, or <c>null</c> if no valid filter criteria were found.</returns>
    private static Expression<Func<T, bool>>? BuildPredicate<T>(FilterDescriptor filter, bool isInMemory) where T : class
    {
        Expression<Func<T, bool>>? predicate = null;
        LogicType combineLogic = ResolveLogicType(filter.Logic);

        // When a node has nested filters, its own Field is never built as a leaf; it only decides
        // whether children are leaves or groups.
        if (filter.Filters.Count > 0)
        {
            foreach (FilterDescriptor nested in filter.Filters)
            {
                if (nested == null)
                {
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(filter.Field))
                {
                    // A parent with a field but no operator makes every child get skipped, so the
                    // group comes back null.
                    if (string.IsNullOrWhiteSpace(filter.Operator))
                    {
                        continue;
                    }

                    // FilterDescriptors having set 'Field' is considered a leaf
                    Expression<Func<T, bool>>? leaf = BuildLeaf<T>(nested, isInMemory);
                    predicate = Combine(predicate, leaf, combineLogic);
                    continue;
                }

                // FilterDescriptors having nested then needs to be considered
                // grouped together as one filter (recursive).
                Expression<Func<T, bool>>? nestedPredicate = BuildPredicate<T>(nested, isInMemory);
                predicate = Combine(predicate, nestedPredicate, combineLogic);
            }

            // A group whose children all resolve to null returns null, and Combine then ignores it
            // in the parent.
            return predicate;
        }

        // No nested filters exist, so just compute current filter
        // this will probably be the term leaf "break" condition but
        // not guaranteed
        if (!string.IsNullOrWhiteSpace(filter.Field))
        {
            Expression<Func<T, bool>>? leaf = BuildLeaf<T>(filter, isInMemory);
            predicate = Combine(predicate, leaf, combineLogic);
        }

        return predicate;
    }

    /// <summary>
    /// Builds a predicate lambda for a single leaf filter descriptor (one with a <see cref="FilterDescriptor.Field"/>
    /// and <see cref="FilterDescriptor.Operator"/>). The generated lambda takes an element and compares the field against
    /// the filter's <see cref="FilterDescriptor.Value"/> using the specified operator.
    /// </summary>
    /// <typeparam name="T">The element type the predicate operates on.</typeparam>
    /// <param name="filter">The leaf filter descriptor to build the predicate from.</param>
    /// <param name="isInMemory">Whether the query targets an in-memory collection, affecting string comparisons.</param>
    /// <returns>A lambda expression for the leaf filter, or <c>null</c> if the filter is missing a field or operator,
    /// or if the field name does not match any public instance property on type <typeparamref name="T"/>.</returns>
    /// <remarks>
    /// Property lookups use <see cref="_bindingFlags"/> which restricts matching to public instance
    /// properties, avoiding ambiguous matches against private, static, or field members.
    /// </remarks>
    private static Expression<Func<T, bool>>? BuildLeaf<T>(
        FilterDescriptor filter,
        bool isInMemory) where T : class
    {
        if (string.IsNullOrWhiteSpace(filter.Field) || string.IsNullOrWhiteSpace(filter.Operator))
        {
            return null;
        }

        Func<string, LambdaExpression>? builder = GetOrBuildFilterBuilder(typeof(T), filter.Field, filter.Operator, isInMemory);
        if (builder == null)
        {
            return null;
        }

        // The cast holds because the builder was created for typeof(T) and its lambda is Func<T,
        // bool>.
        return (Expression<Func<T, bool>>) builder(filter.Value);
    }

    /// <summary>
    /// Combines two predicates using the specified <see cref="LogicType"/>. If either predicate is <c>null</c>,
    /// the other is returned unchanged. Both predicates share the cached parameter for <typeparamref name="T"/>,
    /// so their bodies can be collapsed into a single valid lambda expression.
    /// </summary>
    /// <typeparam name="T">The element type of both predicates.</typeparam>
    /// <param name="left">The existing predicate (accumulated so far), or <c>null</c> if this is the first predicate.</param>
    /// <param name="right">The new predicate to combine, or <c>null</c> if there is nothing to add.</param>
    /// <param name="logic">Determines whether to combine with <c>AndAlso</c> or <c>OrElse</c>.</param>
    /// <returns>The combined predicate, or the non-null one if only one is provided.</returns>
    private static Expression<Func<T, bool>>? Combine<T>(Expression<Func<T, bool>>? left, Expression<Func<T, bool>>? right, LogicType logic)
    {
        if (right == null)
        {
            return left;
        }

        if (left == null)
        {
            return right;
        }

        // Reusing the shared parameter keeps both bodies bound to the same ParameterExpression;
        // with a fresh one the lambda would not be valid.
        ParameterExpression parameter = GetParameter(typeof(T));

        BinaryExpression combined = logic == LogicType.Or
            ? Expression.OrElse(left.Body, right.Body)
            : Expression.AndAlso(left.Body, right.Body);

        var predicate = Expression.Lambda<Func<T, bool>>(combined, parameter);
        return predicate;
    }

    /// <summary>
    /// Retrieves a cached filter builder delegate for the specified field, operator, and materialization mode,
    /// or creates and caches one if it doesn't exist. The delegate takes a runtime value string and returns
    /// a ready-to-use predicate lambda.
    /// </summary>
    private static Func<string, LambdaExpression>? GetOrBuildFilterBuilder(Type entityType, string field, string op, bool isInMemory)
    {
        // Field and operator are lowercased so "Name" and "name" share one cached builder; the
        // property lookup itself is case-insensitive too.
        var key = new FilterKey(entityType, field.ToLowerInvariant(), op.ToLowerInvariant(), isInMemory);
        // Unknown fields are cached as null builders, so repeated unknown names still add cache
        // entries.
        return _filterBuilderCache.GetOrAdd(key, k => BuildFilterBuilder(k));
    }

    /// <summary>
    /// Resolves a <see cref="FilterKey"/> into a <see cref="Func{T, TResult}"/> that can convert a runtime value string
    /// into a typed predicate lambda. Returns <c>null</c> if the field cannot be resolved.
    /// </summary>
    private static Func<string, LambdaExpression>? BuildFilterBuilder(FilterKey key)
    {
        PropertyInfo? propInfo = ResolveProperty(key.Type, key.Field);
        if (propInfo == null)
        {
            return null;
        }

        ParameterExpression parameter = GetParameter(key.Type);
        MemberExpression propertyAccess = Expression.Property(parameter, propInfo);
        Type propertyType = propInfo.PropertyType;
        Type? underlyingType = Nullable.GetUnderlyingType(propertyType);

        Type lambdaDelegateType = typeof(Func<,>).MakeGenericType(key.Type, typeof(bool));

        string op = key.Operator;

        if (op == "isnull")
        {
            // A non-nullable value type can never be null, so isnull is constant false and
            // isnotnull constant true.
            Expression body = propertyType.IsValueType && (underlyingType == null)
                ? Expression.Constant(false)
                : Expression.Equal(propertyAccess, Expression.Constant(null, propertyType));

            LambdaExpression lambda = Expression.Lambda(lambdaDelegateType, body, parameter);
            // Null checks ignore the value, so one prebuilt lambda is returned for every input.
            return _ => lambda;
        }

        if (op == "isnotnull")
        {
            Expression body = propertyType.IsValueType && (underlyingType == null)
                ? Expression.Constant(true)
                : Expression.NotEqual(propertyAccess, Expression.Constant(null, propertyType));

            LambdaExpression lambda = Expression.Lambda(lambdaDelegateType, body, parameter);
            return _ => lambda;
        }

        return value =>
        {
            object? converted = ConvertValue(value, propertyType);

            // A value that fails to convert for a non-nullable value property gives a predicate
            // that matches nothing, not an exception.
            if (converted == null && underlyingType == null && propertyType.IsValueType)
            {
                return Expression.Lambda(lambdaDelegateType, Expression.Constant(false), parameter);
            }

            object? valueForConstant = converted;
            if (key.IsInMemory && converted is string convertedStr)
            {
                // In-memory string constants are lowercased here, matching the ToLowerInvariant
                // call wrapped around the property in BuildStringComparisonBody.
                valueForConstant = convertedStr.ToLowerInvariant();
            }

            // Typing the constant as the property type lets Nullable<int> properties compare with
            // a converted int; a null converted value becomes a null constant.
            ConstantExpression constant = Expression.Constant(valueForConstant, propertyType);
            Expression body = BuildComparisonBody(propertyAccess, constant, op, key.IsInMemory);
            LambdaExpression lambda = Expression.Lambda(lambdaDelegateType, body, parameter);
            return lambda;
        };
    }

    /// <summary>
    /// Constructs the comparison portion of a predicate expression based on the specified operator.
    /// String properties are delegated to <see cref="BuildStringComparisonBody"/>; other types support
    /// eq, neq, lt, lte, gt and gte, with unknown operators falling back to <see cref="ExpressionType.Equal"/>.
    /// </summary>
    /// <returns>An expression comparing the property access against the constant value.</returns>
    private static Expression BuildComparisonBody(Expression property, Expression constant, string op, bool isInMemory)
    {
        Expression propToUse = property;
        Expression constToUse = constant;

        bool propIsNullable = Nullable.GetUnderlyingType(property.Type) != null;
        bool constIsNullable = Nullable.GetUnderlyingType(constant.Type) != null;

        // Expression.Equal needs both operand types to match, so the non-nullable side is lifted
        // to Nullable.
        if (propIsNullable && !constIsNullable)
        {
            constToUse = Expression.Convert(constant, property.Type);
        }
        else if (!propIsNullable && constIsNullable)
        {
            propToUse = Expression.Convert(property, constant.Type);
        }

        if (propToUse.Type == typeof(string))
        {
            return BuildStringComparisonBody(propToUse, constToUse, op, isInMemory);
        }

        // Ordering operators need a type with comparison operators defined; for others, such as
        // Guid with lt, Expression construction throws.
        return op switch
        {
            "eq" => Expression.Equal(propToUse, constToUse),
            "neq" => Expression.NotEqual(propToUse, constToUse),
            "lt" => Expression.LessThan(propToUse, constToUse),
            "lte" => Expression.LessThanOrEqual(propToUse, constToUse),
            "gt" => Expression.GreaterThan(propToUse, constToUse),
            "gte" => Expression.GreaterThanOrEqual(propToUse, constToUse),
            _ => Expression.Equal(propToUse, constToUse) // default to equals
        };
    }

    /// <summary>
    /// Constructs a string comparison expression for the given operator. When <paramref name="isInMemory"/> is <c>true</c>,
    /// the property side is wrapped in <c>ToLowerInvariant()</c> to match the already lowercase constant
    /// from <see cref="BuildFilterBuilder"/>. Supports: eq, neq, contains, doesnotcontain,
    /// startswith, doesnotstartwith, endswith, doesnotendwith.
    /// All operators except neq require the property to be non-null before comparing or calling
    /// <c>.Contains()</c>, <c>.StartsWith()</c>, or <c>.EndsWith()</c>; neq also matches null values.
    /// </summary>
    /// <param name="property">The property expression.</param>
    /// <param name="constant">The constant value expression.</param>
    /// <param name="op">The comparison operator to apply.</param>
    /// <param name="isInMemory">Whether the query targets an in-memory collection, requiring ToLowerInvariant on the property side.</param>
    /// <returns>A binary expression combining null-guard and string comparison.</returns>
    private static Expression BuildStringComparisonBody(Expression property, Expression constant, string op, bool isInMemory)
    {
        ConstantExpression nullConst = Expression.Constant(null, typeof(string));
        BinaryExpression isNotNull = Expression.NotEqual(property, nullConst);
        BinaryExpression isNull = Expression.Equal(property, nullConst);

        // Lowercasing both sides makes in-memory comparisons case-insensitive; for the server side
        // the database collation decides.
        Expression propteryToUseInComparison = isInMemory ?
            Expression.Call(property, _stringToLowerInvariant!) :
            property;

        // The null guard comes first so that AndAlso short-circuits before a member call on a null
        // string in memory.
        return op switch
        {
            "eq" => Expression.AndAlso(isNotNull,
                Expression.Equal(propteryToUseInComparison, constant)),

            "neq" => Expression.OrElse(isNull,
                Expression.NotEqual(propteryToUseInComparison, constant)),

            "contains" => Expression.AndAlso(isNotNull,
                Expression.Call(propteryToUseInComparison, _stringContains!, constant)),

            "doesnotcontain" => Expression.AndAlso(isNotNull,
                Expression.Not(Expression.Call(propteryToUseInComparison, _stringContains!, constant))),

            "startswith" => Expression.AndAlso(isNotNull,
                Expression.Call(propteryToUseInComparison, _stringStartsWith!, constant)),

            "doesnotstartwith" => Expression.AndAlso(isNotNull,
                Expression.Not(Expression.Call(propteryToUseInComparison, _stringStartsWith!, constant))),

            "endswith" => Expression.AndAlso(isNotNull,
                Expression.Call(propteryToUseInComparison, _stringEndsWith!, constant)),

            "doesnotendwith" => Expression.AndAlso(isNotNull,
                Expression.Not(Expression.Call(propteryToUseInComparison, _stringEndsWith!, constant))),

            _ => Expression.AndAlso(isNotNull,
                Expression.Equal(propteryToUseInComparison, constant)) // default to equals
        };
    }

    /// <summary>
    /// Retrieves a cached lambda for the specified field (or creates and caches one if it doesn't exist).
    /// The lambda represents an order by/then by lambda (<c>x => x.Field</c>) used when building
    /// OrderBy/ThenBy calls via MethodCallExpression.
    /// </summary>
    /// <returns>A lambda expression for the sort key.</returns>
    private static LambdaExpression? GetOrBuildSortLambda(Type entityType, string fieldName)
    {
        // Missing properties are cached as null, and ApplySorting skips sorts whose lambda is
        // null.
        var key = (entityType, fieldName.ToLowerInvariant());
        return _sortLambdaCache.GetOrAdd(key, k =>
        {
            PropertyInfo? propInfo = ResolveProperty(k.EntityType, k.PropertyName);
            if (propInfo == null)
            {
                return null;
            }

            ParameterExpression parameter = GetParameter(k.EntityType);
            MemberExpression access = Expression.Property(parameter, propInfo);
            return Expression.Lambda(access, parameter);
        });
    }

    /// <summary>
    /// Retrieves a <see cref="PropertyInfo"/> for the specified property name using a thread-safe
    /// <see cref="ConcurrentDictionary{TKey, TValue}"/> cache, or resolves it via ignore-case public instance reflection
    /// if it doesn't exist.
    /// </summary>
    private static PropertyInfo? ResolveProperty(Type type, string fieldName)
    {
        var key = (type, fieldName.ToLowerInvariant());
        // The lowercased name is only the cache key; the original casing is passed to GetProperty,
        // which ignores case anyway.
        return _propertyCache.GetOrAdd(key, static (k, f) => k.EntityType.GetProperty(f, _bindingFlags), fieldName);
    }

    /// <summary>
    /// Retrieves a cached <see cref="ParameterExpression"/> for the specified entity type, or
    /// creates one if it doesn't exist. The parameter is reused across all filter and sort
    /// lambdas for a given type to ensure consistent expression tree identity.
    /// </summary>
    private static ParameterExpression GetParameter(Type type) =>
        _parameterCache.GetOrAdd(type, t => Expression.Parameter(t, "x"));

    /// <summary>
    /// Parses the logic operator string from a <see cref="FilterDescriptor"/>, case-insensitively.
    /// <c>"or"</c> returns <see cref="LogicType.Or"/>; everything else (including <c>null</c>) returns <see cref="LogicType.And"/>.
    /// </summary>
    private static LogicType ResolveLogicType(string? logic)
    {
        // Any value other than "or", including typos, falls back to AND.
        if (string.IsNullOrWhiteSpace(logic) || !logic.Equals("or", StringComparison.OrdinalIgnoreCase))
        {
            return LogicType.And;
        }

        return LogicType.Or;
    }

    /// <summary>
    /// Converts a runtime string value to the target property type for constant expression building.
    /// <list type="bullet">
    /// <item><description>Returns <c>null</c> if the value is null or cannot be converted.</description></item>
    /// <item><description>Returns the value unchanged if it's already the correct type.</description></item>
    /// </list>
    /// </summary>
    private static object? ConvertValue(object? value, Type targetType)
    {
        if (value == null)
        {
            return null;
        }
        
        Type? underlyingType = Nullable.GetUnderlyingType(targetType);
        Type resolvedType = underlyingType ?? targetType;

        // Values that already have the target type skip parsing; Guid, dates and enums are parsed
        // directly because Convert.ChangeType does not handle them from strings.
        if (value.GetType() == resolvedType)
        {
            return value;
        }

        if (value is string str)
        {
            if (resolvedType == typeof(Guid))
            {
                return Guid.TryParse(str, out Guid result) ? result : null;
            }
            if (resolvedType == typeof(DateTime))
            {
                // DateTime and DateTimeOffset parse with the current culture.
                return DateTime.TryParse(str, out DateTime result) ? result : null;
            }
            if (resolvedType == typeof(DateTimeOffset))
            {
                return DateTimeOffset.TryParse(str, out DateTimeOffset result) ? result : null;
            }
            if (resolvedType.IsEnum)
            {
                // Enums parse names case-insensitively and also accept numeric strings.
                return Enum.TryParse(resolvedType, str, ignoreCase: true, out object? result) ? result : null;
            }
        }

        try
        {
            // Any conversion failure gives null instead of throwing, and the caller then builds a
            // predicate that matches nothing or compares against null.
            return Convert.ChangeType(value, resolvedType);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Resolves the appropriate <c>OrderBy</c>, <c>OrderByDescending</c>,
    /// <c>ThenBy</c>, or <c>ThenByDescending</c> <see cref="MethodInfo"/>
    /// from the static cache based on the sort direction and whether this is the first sort.
    /// </summary>
    private static MethodInfo ResolveSortMethod(string dir, bool firstSort)
    {
        // Only "desc" in any casing sorts descending; anything else, including blank, sorts
        // ascending.
        bool isDesc = !string.IsNullOrWhiteSpace(dir) &&
                      dir.Equals("desc", StringComparison.OrdinalIgnoreCase);

        if (firstSort)
        {
            return isDesc ? _orderByDescending : _orderBy;
        }
        else
        {
            return isDesc ? _thenByDescending : _thenBy;
        }
    }

    /// <summary>
    /// Retrieves a generic method definition from <see cref="Queryable"/> by name,
    /// matching methods with two generic parameters that take exactly two arguments.
    /// </summary>
    private static MethodInfo GetQueryableSortMethod(string name) =>
        typeof(Queryable).GetMethods(BindingFlags.Static | BindingFlags.Public)
            .First(m => m.Name == name
                && m.IsGenericMethodDefinition
                && m.GetGenericArguments().Length == 2
                && m.GetParameters().Length == 2);

    /// <summary>
    /// Represents a cache key for filter predicate builders, combining the entity type, targeted property name,
    /// filter operator, and materialization mode. Used so that filter builder delegate generation can be cached
    /// and reused for repeated queries with the same type, field, operator and materialization mode.
    /// </summary>
    private readonly record struct FilterKey(Type Type, string Field, string Operator, bool IsInMemory);
}
