/*
 * Finds orders by a free-text term. LookupAsync trims the term and calls FindAsync once per tier
 * until a tier returns matches. FindAsync runs one database query per searchable field, each built
 * by Query, which composes expression trees for the filter and projection so they translate to SQL
 * instead of running in memory. The rows are merged and deduplicated in memory.
 */
using System.Linq.Expressions;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Orders.Lookup.Models;

namespace CYNOTIA.Mgr.Services.Orders.Lookup;

/// <summary>
/// Default implementation of IOrderLookupService. Each tier searches every indexed field (order
/// number, client order number, barcode, external id, tracking number on the order or its
/// fulfillments and packages, ship-to name): Exact is equality, Prefix is "starts with", Fuzzy is
/// "contains". The first tier with any match wins; each order is listed once, under the first
/// field (in OrderLookupMatchField order) that matched, and at most _maxMatches orders come back.
/// </summary>
public class OrderLookupService : IOrderLookupService
{
    /// <summary>
    /// The cap applies twice: to each field's query and to the merged list.
    /// </summary>
    private const int _maxMatches = 25;

    private readonly ManagerContext _db;

    public OrderLookupService(ManagerContext db)
    {
        _db = db;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<OrderLookupResult>> LookupAsync(string term, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(term))
        {
            return Error.Validation("General.Validation", "Lookup term can't be blank.");
        }

        // The trimmed term is used by all tiers, so whitespace around the input never takes part
        // in a match.
        var trimmed = term.Trim();

        // The tiers run from strictest to loosest and stop at the first with results. A term equal
        // to one order's number therefore hides Prefix and Fuzzy matches on other orders.
        foreach (var tier in new[] { OrderLookupTier.Exact, OrderLookupTier.Prefix, OrderLookupTier.Fuzzy })
        {
            var matches = await FindAsync(tier, trimmed, cancellationToken).ConfigureAwait(false);
            if (matches.Count > 0)
            {
                return new OrderLookupResult { Tier = tier, Matches = matches };
            }
        }

        // With no match in any tier, the result carries the tier None and Matches keeps its
        // default.
        return new OrderLookupResult { Tier = OrderLookupTier.None };
    }

    private async Task<List<OrderLookupMatch>> FindAsync(OrderLookupTier tier, string term, CancellationToken cancellationToken)
    {
        // Three entries share the TrackingNumber field: the order's own shipment details, its
        // fulfillments and its shipping packages. The first lambda of each entry leads from the
        // queried row to its order. The array order decides which field an order is listed under
        // when several match.
        var queries = new (OrderLookupMatchField Field, IQueryable<LookupRow> Query)[]
        {
            (OrderLookupMatchField.OrderNumber, Query(_db.Orders, o => o, o => o.OrderNumber, tier, term)),
            (OrderLookupMatchField.ClientOrderNumber, Query(_db.Orders, o => o, o => o.ClientOrderNumber, tier, term)),
            (OrderLookupMatchField.TrackingNumber, Query(_db.Orders.OfType<FulfillableOrder>(), o => o, o => o.ShipmentDetails.TrackingNumber, tier, term)),
            (OrderLookupMatchField.TrackingNumber, Query(_db.OrderFulfillments, f => f.Order, f => f.ShipmentDetails!.TrackingNumber, tier, term)),
            (OrderLookupMatchField.TrackingNumber, Query(_db.ShippingPackages, p => p.OrderFulfillment.Order, p => p.TrackingNumber, tier, term)),
            (OrderLookupMatchField.Barcode, Query(_db.Orders, o => o, o => o.Barcode, tier, term)),
            (OrderLookupMatchField.ExternalId, Query(_db.Orders, o => o, o => o.ExternalId, tier, term)),
            (OrderLookupMatchField.ShipToName, Query(_db.Orders.OfType<FulfillableOrder>(), o => o, o => o.ShipmentDetails.ToAddress!.Addressee, tier, term)),
        };

        var matches = new List<OrderLookupMatch>();
        foreach (var (field, query) in queries)
        {
            // Each field's query is sorted by order number and capped on its own, so up to eight
            // times _maxMatches rows can be read before merging.
            var rows = await query
                .OrderBy(r => r.OrderNumber)
                .Take(_maxMatches)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // Query already filters out null values; the coalesce only satisfies the non-null
            // Value of the match.
            matches.AddRange(rows.Select(r => new OrderLookupMatch(r.OrderId, r.OrderNumber, r.OrderType, field, r.Value ?? string.Empty)));
        }

        // GroupBy in memory keeps the source order of groups and of items within them. The first
        // match per order is therefore the one from the earliest field query. For example, an
        // order matched by both number and barcode is listed once, as OrderNumber.
        return matches
            .GroupBy(m => m.OrderId)
            .Select(g => g.First())
            .Take(_maxMatches)
            .ToList();
    }

    /// <summary>
    /// Filters source on field by the tier's comparison (the term goes in as a parameter) and projects
    /// the order each row belongs to together with the matched value.
    /// </summary>
    private static IQueryable<LookupRow> Query<T>(
        IQueryable<T> source,
        Expression<Func<T, Order>> order,
        Expression<Func<T, string?>> field,
        OrderLookupTier tier,
        string term)
        where T : class
    {
        // Wrapping the term in a lambda makes its body a member access on a captured variable. EF
        // sends that to the database as a parameter rather than inlining the text.
        Expression<Func<string>> termAccess = () => term;
        // The field's own parameter is reused for the predicate and the projection, so both
        // lambdas read the same row.
        var parameter = field.Parameters[0];
        var value = field.Body;

        // Exact compiles to equality, Prefix to string.StartsWith(string), and any other tier
        // (Fuzzy) to string.Contains(string).
        Expression comparison = tier switch
        {
            OrderLookupTier.Exact => Expression.Equal(value, termAccess.Body),
            OrderLookupTier.Prefix => Expression.Call(value, typeof(string).GetMethod(nameof(string.StartsWith), [typeof(string)])!, termAccess.Body),
            _ => Expression.Call(value, typeof(string).GetMethod(nameof(string.Contains), [typeof(string)])!, termAccess.Body),
        };

        // The not-null test comes first in the AND, so rows whose field is null never reach the
        // comparison and never appear as matches.
        var predicate = Expression.Lambda<Func<T, bool>>(
            Expression.AndAlso(Expression.NotEqual(value, Expression.Constant(null, typeof(string))), comparison),
            parameter);

        // The order selector's parameter is swapped for the field's parameter. A selector such as
        // p => p.OrderFulfillment.Order then walks from the same p as the field lambda.
        var orderBody = ReplacingExpressionVisitor.Replace(order.Parameters[0], parameter, order.Body);
        // A member-init expression builds LookupRow from the order's id, number and type and the
        // matched value, in a form EF can translate into a SELECT list.
        var projection = Expression.Lambda<Func<T, LookupRow>>(
            Expression.MemberInit(
                Expression.New(typeof(LookupRow)),
                Expression.Bind(typeof(LookupRow).GetProperty(nameof(LookupRow.OrderId))!, Expression.Property(orderBody, nameof(Order.Id))),
                Expression.Bind(typeof(LookupRow).GetProperty(nameof(LookupRow.OrderNumber))!, Expression.Property(orderBody, nameof(Order.OrderNumber))),
                Expression.Bind(typeof(LookupRow).GetProperty(nameof(LookupRow.OrderType))!, Expression.Property(orderBody, nameof(Order.Type))),
                Expression.Bind(typeof(LookupRow).GetProperty(nameof(LookupRow.Value))!, value)),
            parameter);

        // No tracking: the rows are read-only projections.
        return source.AsNoTracking().Where(predicate).Select(projection);
    }

    /// <summary>
    /// The private shape each field query projects into before it is turned into an
    /// OrderLookupMatch.
    /// </summary>
    private sealed class LookupRow
    {
        public Guid OrderId { get; set; }
        public string OrderNumber { get; set; } = string.Empty;
        public OrderType OrderType { get; set; }
        public string? Value { get; set; }
    }
}
