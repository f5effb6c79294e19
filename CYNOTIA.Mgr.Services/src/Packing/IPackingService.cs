using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Packing.Models;

namespace CYNOTIA.Mgr.Services.Packing;

/// <summary>
/// Service contract for the packing workflow. Failures come back as ErrorOr errors and are not
/// thrown, so callers must check IsError before they use the value.
/// </summary>
public interface IPackingService
{
    /// <summary>
    /// Returns the consolidations available for packing on this device. When scopeBatchId is given,
    /// the result is limited to that batch, and when it is omitted no batch filter applies.
    /// </summary>
    Task<ErrorOr<PackingItemsResponse>> GetPackingConsolidationsAsync(int userId, int deviceId, string data, Guid? scopeBatchId = null);
    /// <summary>
    /// Reads the lines of a single consolidation without changing them, unlike
    /// ConsolidateForPackingAsync.
    /// </summary>
    Task<ErrorOr<PackingConsolidationLinesResponse>> GetPackingConsolidationLinesAsync(GetPackingConsolidationLinesRequest data);
    /// <summary>
    /// Builds or extends a consolidation from the request and then returns its lines in the same
    /// shape as GetPackingConsolidationLinesAsync.
    /// </summary>
    Task<ErrorOr<PackingConsolidationLinesResponse>> ConsolidateForPackingAsync(ConsolidateForPackingRequest data);
    /// <summary>
    /// Returns a package for the consolidation. The lpn is optional, and a null value leaves the
    /// label to be assigned elsewhere.
    /// </summary>
    Task<ErrorOr<ShippingPackage>> GetNewShippingPackageAsync(Guid consolidationId, int deviceId, string? lpn = null);
    Task<ErrorOr<UserGroupPackingSettings>> GetPackingSettingsAsync(int userId);
    /// <summary>
    /// Returns summary data for one consolidation. Use GetAllShippingPackagesForConsolidationAsync
    /// when the packages themselves are needed.
    /// </summary>
    Task<ErrorOr<PackingConsolidation>> GetPackingConsolidationInfoAsync(Guid consolidationId);

    /// <summary>
    /// Gets all shipping packages for a packing consolidation.
    /// </summary>
    /// <param name="consolidationId">The ID of the packing consolidation.</param>
    /// <returns>A response containing a list of shipping packages or an error.</returns>
    Task<ErrorOr<PackingShippingPackagesResponse>> GetAllShippingPackagesForConsolidationAsync(Guid consolidationId);

    /// <summary>
    /// Creates a new shipping package for a packing consolidation.
    /// The consolidation must be in Open status and not hard reserved by another device.
    /// </summary>
    Task<ErrorOr<List<PackingShippingPackage>>> CreateShippingPackageAsync(Guid consolidationId, int deviceId, string? lpn = null);

    /// <summary>
    /// Assigns a template to a shipping package.
    /// </summary>
    Task<ErrorOr<List<PackingShippingPackage>>> AssignTemplateToShippingPackageAsync(
        Guid shippingPackageId, Guid? shippingPackageTemplateId);

    /// <summary>
    /// Updates custom shipping package dimensions.
    /// </summary>
    Task<ErrorOr<List<PackingShippingPackage>>> UpdateCustomShippingPackageDimsAsync(
        Guid shippingPackageId, decimal length, decimal width, decimal height);

    /// <summary>
    /// Updates shipping package weight.
    /// </summary>
    Task<ErrorOr<Success>> UpdateShippingPackageWeightAsync(Guid shippingPackageId, decimal weight);

    /// <summary>
    /// Opens a shipping package.
    /// </summary>
    Task<ErrorOr<Success>> OpenShippingPackageAsync(Guid shippingPackageId);
    
    /// <summary>
    /// Closes a shipping package.
    /// </summary>
    Task<ErrorOr<Success>> CloseShippingPackageAsync(Guid shippingPackageId, string updatedBy);
    
    /// <summary>
    /// Closes a packing shipping package.
    /// </summary>
    Task<ErrorOr<PackingShippingPackagesResponse>> CloseShippingPackageAsync(int deviceId, int userId, Guid shippingPackageId, Action<int, Guid> printToStationTrigger);

    /// <summary>
    /// Closes all open shipping packages for a consolidation.
    /// </summary>
    Task<ErrorOr<PackingShippingPackagesResponse>> CloseAllShippingPackagesAsync(
        int deviceId, int userId, Guid consolidationId, Action<int, Guid> printToStationTrigger);

    /// <summary>
    /// Auto-packs all the consolidations.
    /// </summary>
    /// <param name="consolidationIds">List of consolidation IDs to process</param>
    /// <param name="device">Device making the request</param>
    /// <param name="userId">User ID for tracking</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> AutoPackAllAsync(List<Guid> consolidationIds, Device device, int userId);

    /// <summary>
    /// Packs only the requested lines into the given package. The device and user ids tie the pack
    /// to the device that is packing and to the user who performed it.
    /// </summary>
    Task<ErrorOr<List<PackingShippingPackage>>> PackConsolidationLinesAsync(
        int deviceId, int userId, Guid shippingPackageId, List<PackConsolidationLineRequest> lines);

    /// <summary>
    /// Packs all unpacked consolidation lines into a shipping package for an entire consolidation.
    /// </summary>
    Task<ErrorOr<List<PackingShippingPackage>>> PackAllConsolidationLinesAsync(
        int deviceId, int userId, Guid shippingPackageId, List<PackConsolidationLineRequest> lines);

    /// <summary>
    /// Removes a packed item from a shipping package by deleting the HandHeldDevicePackLine.
    /// </summary>
    Task<ErrorOr<List<PackingShippingPackage>>> RemoveItemFromShippingPackageAsync(
        int deviceId, Guid shippingPackageItemId);

    /// <summary>
    /// Activates a shipping package by setting its value in DeviceSettings.
    /// </summary>
    Task<ErrorOr<PackingShippingPackagesResponse>> ActivateShippingPackageAsync(int deviceId, Guid shippingPackageId);
    
    /// <summary>
    /// Records a pick-time shortage for a packing consolidation line during the packing workflow.
    /// </summary>
    Task<ErrorOr<PackingShippingPackagesResponse>> RecordPackingProblemPickAsync(
        int deviceId,
        int userId,
        Guid consolidationLineId,
        int pickedQty,
        int quantity,
        int reasonCodeId,
        string? notes);

    /// <summary>
    /// Batch form of RecordPackingProblemPickAsync. It returns a batch result, so each entry can
    /// report on its own instead of the whole call failing together.
    /// </summary>
    Task<ErrorOr<PackingProblemPicksBatchResult>> RecordPackingProblemPicksAsync(
        int userId,
        int deviceId,
        RecordPackingProblemPicksData data);

    /// <summary>
    /// Reissues existing print jobs through reprintTrigger and returns the messages produced. An
    /// empty printJobIds input gives nothing to reprint.
    /// </summary>
    Task<ErrorOr<List<PackingPrintMessage>>> ReprintPackingPrintJobsAsync(
        int deviceId,
        IEnumerable<Guid> printJobIds,
        Action<Abst.SystemTriggers.PrintJobReprint> reprintTrigger);

    /// <summary>
    /// Returns the packages that remain afterwards, so the caller can refresh its view without
    /// making a second query.
    /// </summary>
    Task<ErrorOr<PackingShippingPackagesResponse>> DeleteShippingPackageAsync(
        int deviceId,
        Guid shippingPackageId);

    /// <summary>
    /// Releases the lines held by the consolidation so they can be consolidated again.
    /// </summary>
    Task<ErrorOr<Success>> ReleaseConsolidationLinesAsync(Guid consolidationId);
}
