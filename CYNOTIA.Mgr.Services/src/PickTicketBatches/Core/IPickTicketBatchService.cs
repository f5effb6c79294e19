using ErrorOr;
using CYNOTIA.Mgr.Services.PickTicketBatches.Core.Models;

namespace CYNOTIA.Mgr.Services.PickTicketBatches.Core;

/// <summary>
/// Core service for pick ticket batch management.
/// Handles updates, status recalculation, assignments, and deletion.
/// </summary>
public interface IPickTicketBatchService
{
    #region Update Operations

    /// <summary>
    /// Updates only the pick ticket batch's name.
    /// </summary>
    /// <param name="data">The update data.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> UpdateAsync(UpdatePickTicketBatch data);

    /// <summary>
    /// Recalculates and updates the PickTicketBatchStatusId based on all pick tickets in the batch.
    /// </summary>
    /// <param name="batchId">The pick ticket batch ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> RecalculateBatchStatusAsync(Guid batchId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Recalculates and updates the PickTicketBatchStatusId for multiple batches.
    /// </summary>
    /// <param name="batchIds">Collection of pick ticket batch IDs.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> RecalculateBatchStatusesAsync(IEnumerable<Guid> batchIds, CancellationToken cancellationToken = default);

    #endregion

    #region Query Operations

    /// <summary>
    /// Gets open batch compartments with hard reservations.
    /// </summary>
    /// <returns>Collection of open batch compartments.</returns>
    Task<IEnumerable<OpenPickTicketBatchCompartment>> GetOpenBatchCompartmentsAsync();

    #endregion

    #region Assignment Operations

    /// <summary>
    /// Adds pick tickets to an existing batch.
    /// </summary>
    /// <param name="batchId">The existing batch ID.</param>
    /// <param name="pickTicketIds">IDs of pick tickets to add to the batch.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> AddPickTicketsToBatchAsync(
        Guid batchId,
        IEnumerable<Guid> pickTicketIds);

    /// <summary>
    /// Puts all pick tickets in the batch on hold by updating their status.
    /// </summary>
    /// <param name="batchId">The batch ID.</param>
    /// <param name="updatedBy">The user making the change.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> HoldPickTicketsAsync(Guid batchId, string updatedBy);

    /// <summary>
    /// Releases all pick tickets in the batch from on-hold by updating their status.
    /// </summary>
    /// <param name="batchId">The batch ID.</param>
    /// <param name="updatedBy">The user making the change.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> ReleasePickTicketsAsync(Guid batchId, string updatedBy);

    /// <summary>
    /// Assigns all pick tickets in the batch to a specific device.
    /// </summary>
    /// <param name="batchId">The batch ID.</param>
    /// <param name="deviceId">The device ID to assign to.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> AssignPickTicketsToDeviceAsync(Guid batchId, int deviceId);

    /// <summary>
    /// Resets all picks for all pick tickets in the batch.
    /// </summary>
    /// <param name="batchId">The batch ID.</param>
    /// <param name="updatedBy">The user making the change.</param>
    /// <param name="resetPacks">Whether to also reset packed quantities.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> ResetPicksAsync(
        Guid batchId,
        string updatedBy,
        bool resetPacks = false);

    /// <summary>
    /// Removes the device assignment from all pick tickets in the batch.
    /// </summary>
    /// <param name="batchId">The batch ID.</param>
    /// <param name="updatedBy">The user making the change.</param>
    /// <param name="removeFromPacking">Whether to also remove from packing consolidations.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> RemoveFromDeviceAsync(
        Guid batchId,
        string updatedBy,
        bool removeFromPacking = false);

    /// <summary>
    /// Removes the cart assignment from all pick tickets in the batch.
    /// </summary>
    /// <param name="batchId">The batch ID.</param>
    /// <param name="updatedBy">The user making the change.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> RemoveFromCartAsync(
        Guid batchId,
        string updatedBy);

    #endregion

    #region Deletion Operations

    /// <summary>
    /// Deletes a pick ticket batch and handles all related records.
    /// </summary>
    /// <param name="batchId">The pick ticket batch ID to delete.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> DeleteAsync(Guid batchId);

    /// <summary>
    /// Deletes a pick ticket batch by name and handles all related records.
    /// </summary>
    /// <param name="batchName">The pick ticket batch name to delete.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> DeleteAsync(string batchName);

    #endregion
}
