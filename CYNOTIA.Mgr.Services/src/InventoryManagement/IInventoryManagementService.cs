/*
 * Declares inventory queries by location, by item, for assignable-location setup and for empty
 * locations, plus commit operations for put, pull, move and bulk move. Each commit receives two
 * Action callbacks, one typed for a legacy completion event and one for a newer completion event.
 */
using ErrorOr;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.InventoryManagement.Models;

namespace CYNOTIA.Mgr.Services.InventoryManagement;

public interface IInventoryManagementService
{
    Task<ErrorOr<InventoryLocationResponse>> GetInventoriesLocationDataForUserAsync(GetInventoriesByLocationRequest data);
    Task<ErrorOr<InventoryItemResponse>> GetInventoriesItemDataAsync(GetInventoriesByItemRequest data);

    Task<ErrorOr<InventoryAssignableItemResponse>> GetInventoriesForSetAssignableLocationAsync(GetInventoriesForAssignableItemRequest data);

    Task<ErrorOr<List<EmptyLocationResponse>>> GetEmptyLocationsAsync(GetEmptyLocationsRequest data);

    /// <summary>
    /// The completion triggers are passed in as delegates, so the caller decides what happens when
    /// a commit finishes.
    /// </summary>
    Task<ErrorOr<Success>> CommitInventoryPutAsync(
        CommitInventoryPutRequest data,
        Action<PutComplete> legacyHostTrigger,
        Action<InventoryPutComplete> newHostTrigger);
    Task<ErrorOr<Success>> CommitInventoryPullAsync(
        CommitInventoryPullRequest data,
        Action<PullComplete> legacyHostTrigger,
        Action<InventoryPullComplete> newHostTrigger);
    Task<ErrorOr<Success>> CommitInventoryMoveAsync(
        CommitInventoryMoveRequest data,
        Action<MoveComplete> legacyHostTrigger,
        Action<InventoryMoveComplete> newHostTrigger);
    /// <summary>
    /// Bulk move reuses the MoveComplete and InventoryMoveComplete callback types of the single
    /// move, so the same handlers fit both move commits.
    /// </summary>
    Task<ErrorOr<Success>> CommitInventoryBulkMoveAsync(
        CommitInventoryBulkMoveRequest data,
        Action<MoveComplete> legacyHostTrigger,
        Action<InventoryMoveComplete> newHostTrigger);
}
