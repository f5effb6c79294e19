/*
 * Declares validation of one order line or a sequence of lines, returning Success or errors. Both
 * forms are cancellable.
 */
using ErrorOr;

using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.OrderLines.Validation;

public interface IOrderLineInvariantValidator
{
    Task<ErrorOr<Success>> ValidateAsync(
        OrderLine line,
        CancellationToken cancellationToken = default);

    Task<ErrorOr<Success>> ValidateAsync(
        IEnumerable<OrderLine> lines,
        CancellationToken cancellationToken = default);
}
