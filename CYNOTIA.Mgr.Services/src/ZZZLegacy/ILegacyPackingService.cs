using ErrorOr;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     Legacy packing service using EB-AFIT algorithm.
/// </summary>
[Obsolete("Legacy packing service using EB-AFIT algorithm.")]
public interface ILegacyPackingService
{
    /// <summary>
    ///     Packs the given order details and creates packaging records.
    /// </summary>
    /// <param name="orderDetailIds">List of order detail IDs to pack</param>
    /// <returns>Packing result with created packaging records</returns>
    Task<ErrorOr<LegacyPackingResult>> PackOrderDetailsAsync(List<int> orderDetailIds);

    /// <summary>
    ///     Preview the packing operation without committing changes.
    /// </summary>
    /// <param name="orderDetailIds">List of order detail IDs to preview packing for</param>
    /// <returns>Preview of packing result</returns>
    Task<ErrorOr<LegacyPackingResult>> PreviewPackOrderDetailsAsync(List<int> orderDetailIds);

    /// <summary>
    ///     Compute optimal box allocation for order details.
    /// </summary>
    /// <param name="orderDetailIds">List of order detail IDs</param>
    /// <param name="options">Optional configuration</param>
    /// <returns>Bin allocation recommendation</returns>
    Task<ErrorOr<LegacyBinAllocation>> ComputeOptimalAllocationAsync(List<int> orderDetailIds, LegacyBinPackingOptions? options = null);

    /// <summary>
    ///     Get all candidate allocations for an order.
    /// </summary>
    /// <param name="orderDetailIds">List of order detail IDs</param>
    /// <param name="options">Optional configuration</param>
    /// <returns>List of allocations</returns>
    Task<ErrorOr<List<LegacyBinAllocation>>> ComputeAllAllocationsAsync(List<int> orderDetailIds, LegacyBinPackingOptions? options = null);

    /// <summary>
    ///     Apply a previously computed allocation to create Packaging records.
    /// </summary>
    /// <param name="orderHeaderId">Order header ID</param>
    /// <param name="allocation">Allocation specification</param>
    /// <returns>List of created packaging IDs</returns>
    Task<ErrorOr<List<int>>> ApplyAllocationAsync(int orderHeaderId, LegacyBinAllocation allocation);

    /// <summary>
    ///     Convenience method: compute optimal allocation and apply it in one call.
    /// </summary>
    /// <param name="orderDetailIds">List of order detail IDs</param>
    /// <param name="options">Optional configuration</param>
    /// <returns>Result allocation</returns>
    Task<ErrorOr<LegacyBinAllocation>> PackWithOptimalAllocationAsync(List<int> orderDetailIds, LegacyBinPackingOptions? options = null);

    /// <summary>
    ///     Get recommended box configurations.
    /// </summary>
    /// <param name="orderDetailIds">List of order detail IDs</param>
    /// <returns>List of recommended ShippingBoxConfig IDs</returns>
    Task<ErrorOr<List<int>>> RecommendBoxConfigsAsync(List<int> orderDetailIds);

    /// <summary>
    ///     Estimate total number of boxes needed.
    /// </summary>
    /// <param name="orderDetailIds">List of order detail IDs</param>
    /// <returns>Estimated box count</returns>
    Task<ErrorOr<int>> EstimateBoxCountAsync(List<int> orderDetailIds);
}
