/*
 * Manages replenishment tasks in ManagerContext: it reports whether a device has tasks for a user,
 * counts available tasks, lists every task with its related entities, creates a task or merges a
 * request into an item's existing task, and moves many tasks to one location in bulk.
 * IsAssignedTaskAsync and GetInfoForAvailableTasksAsync check the user in the same way. The user
 * must exist and belong to a user group. When that group restricts replen pick by area, the task
 * query is narrowed to the user's area ids, and an empty area list ends the call before any task
 * query runs. The task queries are built from predicate expressions, and each runs as a single
 * database query.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.Users;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Service for replenishment tasks.
/// </summary>
[Obsolete("Use ReplenishmentService for the new (Facility-based, FulfillableConsolidationLine-driven) replenishment flow.")]
public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
   private readonly ManagerContext _db;
   private readonly IAppSettingsService _appSettingsService;
   private readonly IUserService _userService;
   private readonly ILegacyOrderDetailService _orderDetailService;
   private readonly ILegacyLocationService _locationService;
   private readonly IInventoryService _inventoryService;

   /// <summary>
   /// Initializes a new instance of the <see cref="LegacyReplenishmentService"/> class.
   /// </summary>
   /// <param name="db">Manager database context.</param>
   /// <param name="appSettingsService">Application settings service.</param>
   /// <param name="userService">User service.</param>
   /// <param name="orderDetailService">Order detail service.</param>
   /// <param name="locationService">Location service.</param>
   /// <param name="inventoryService">Inventory service.</param>
   public LegacyReplenishmentService(
      ManagerContext db,
      IAppSettingsService appSettingsService,
      IUserService userService,
      ILegacyOrderDetailService orderDetailService,
      ILegacyLocationService locationService,
      IInventoryService inventoryService)
   {
      _db = db;
      _appSettingsService = appSettingsService;
      _userService = userService;
      _orderDetailService = orderDetailService;
      _locationService = locationService;
      _inventoryService = inventoryService;
   }

   /// <docs tag="replenishment_srv_is_assigned" />
   /// <inheritdoc />   
   public async Task<bool> IsAssignedTaskAsync(int userId, int deviceId)
   {
      var user = await _userService.GetUserByIdAsync(userId);
      if (user is null)
      {
         // A missing user or a user without a group gives false rather than an error, unlike
         // GetInfoForAvailableTasksAsync, so callers can't tell "no tasks" apart from "no such
         // user".
         return false;
      }

      if (user.UserGroup is null)
      {
         return false;
      }

      // The query stays deferred, so the area filter added below joins the device filter in the
      // single query that AnyAsync sends.
      var tasksQuery = _db.ReplenishmentTasks
         .Where(TasksAreAssignedTo(deviceId));

      if (user.UserGroup!.ReplenPickSettings.RestrictReplenPickByArea)
      {
         var assignableAreaIds = await _userService.GetUserAreaIdsAsync(user.Id);
         if (assignableAreaIds.Count() > 0)
         {
            tasksQuery = tasksQuery.Where(TasksInAreas(assignableAreaIds));
         }
         else
         {
            // A user limited by area but belonging to no areas can see no tasks, so the answer is
            // false without querying.
            return false;
         }
      }

      // The result is true when at least one task matches the device filter and, if areas are
      // restricted, one of the user's areas.
      return await tasksQuery.AnyAsync();
   }

   /// <docs tag="replenishment_srv_get_info_for_available" />
   /// <inheritdoc />   
   public async Task<ErrorOr<LegacyAvailableReplenTaskInfo>> GetInfoForAvailableTasksAsync(int userId)
   {
      var user = await _userService.GetUserByIdAsync(userId);
      if (user is null)
      {
         return Error.NotFound("General.NotFound", "Could not find user.");
      }

      if (user.UserGroup is null)
      {
         return Error.Conflict("General.Conflict", "User not assigned to a user group.");
      }

      // Only tasks matching TasksAreAvailable are counted, and the same area narrowing as in
      // IsAssignedTaskAsync follows.
      var tasksQuery = _db.ReplenishmentTasks.Where(TasksAreAvailable());
      if (user.UserGroup!.ReplenPickSettings.RestrictReplenPickByArea)
      {
         var assignableAreaIds = await _userService.GetUserAreaIdsAsync(user.Id);
         if (assignableAreaIds.Count() > 0)
         {
            tasksQuery = tasksQuery.Where(TasksInAreas(assignableAreaIds));
         }
         else
         {
            // This case is an error here, while IsAssignedTaskAsync returns false for it.
            return Error.Conflict("General.Conflict", "Replen pick is restricted by area and the user does not belong to any areas.");
         }
      }

      // Grouping on a constant folds every matching row into one group so the three counts come
      // from a single query. With no matching rows there is no group, so FirstOrDefault gives null
      // and the empty case is reported as zero counts below.
      var info = await tasksQuery
         .GroupBy(q => true)
         .Select(g => new LegacyAvailableReplenTaskInfo
         {
            TotalAvailableTasks = g.Count(),
            TotalPriorityTasks = g.Where(q => q.Priority <= 5).Count(),
            TotalLocationAssignedTasks = g.Where(q => q.LocationId != null).Count()
         })
         .FirstOrDefaultAsync();

      if (info is null)
      {
         return new LegacyAvailableReplenTaskInfo
         {
            TotalAvailableTasks = 0,
            TotalPriorityTasks = 0,
            TotalLocationAssignedTasks = 0
         };
      }

      // For example, a task with Priority 3 and a location counts in all three totals, while a
      // task with Priority 10 and no location counts only in TotalAvailableTasks.
      return info;
   }

   /// <docs tag="replenishment_srv_get_all_tasks" />
   /// <inheritdoc />   
   public async Task<IEnumerable<ReplenishmentTask>> GetAllTasksAsync()
   {
      // AsNoTracking returns detached tasks, so edits to them are not saved by this context. Each
      // task comes with its item's home location and zone, its own location and zone, and its
      // device; a missing navigation stays null.
      return await _db.ReplenishmentTasks
         .AsNoTracking()
         .Include(rt => rt.ItemMaster)
            .ThenInclude(im => im!.HomeLocation)
               .ThenInclude(l => l!.Zone)
         .Include(rt => rt.Location)
            .ThenInclude(l => l!.Zone)
         .Include(rt => rt.Device)
         .ToArrayAsync();
   }

   /// <docs tag="replenishment_srv_create_task" />
   /// <inheritdoc />   
   public async Task<ErrorOr<int>> CreateTaskAsync(LegacyReplenCreateTask data)
   {
      // IsNullOrWhiteSpace also covers null and empty, so values such as "" and "   " are both
      // rejected.
      if (string.IsNullOrEmpty(data.UpdatedBy) || string.IsNullOrWhiteSpace(data.UpdatedBy))
      {
         return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
      }

      // A zero or negative priority becomes 10, which is outside the band of Priority <= 5 that
      // GetInfoForAvailableTasksAsync counts as priority.
      if (data.Priority < 1)
      {
         data.Priority = 10;
      }

      var item = await _db.ItemMasters
         .FirstOrDefaultAsync(i => i.Id == data.ItemId);

      if (item is null)
      {
         return Error.NotFound("General.NotFound", "Could not find item.");
      }

      // This lookup matches only on item, whatever the task's status, so an item keeps at most one
      // task from this path, and a repeat request updates that task instead of adding one.
      var existingRecord = await _db.ReplenishmentTasks
         .FirstOrDefaultAsync(r => r.ItemMasterId == item.Id);
      // On the merge path the request's LocationId and DeviceId are neither validated nor applied,
      // so those checks run only for new tasks.
      if (existingRecord != null)
      {
         var createSourceAuto = (data.CreatedSource == WorkQueueTaskCreatedSource.Web);
         var createSourceManuallyCreated = (data.CreatedSource == WorkQueueTaskCreatedSource.Tablet);
         var existingIsAuto = existingRecord.CreatedSource == WorkQueueTaskCreatedSource.Web;
         var existingIsManuallyCreatedBySystem = existingRecord.CreatedSource == WorkQueueTaskCreatedSource.System;

         // Source only moves up in rank: System yields to Web, and System or Web yields to
         // Tablet. A Tablet task keeps its source whatever the new request says.
         if (createSourceAuto && existingIsManuallyCreatedBySystem)
         {
            existingRecord.CreatedSource = WorkQueueTaskCreatedSource.Web;
         }
         else if (createSourceManuallyCreated && (existingIsAuto || existingIsManuallyCreatedBySystem))
         {
            existingRecord.CreatedSource = WorkQueueTaskCreatedSource.Tablet;
         }

         // Only the need fields, the created source and the request count change here. Priority,
         // Group, Status, location, device and UpdatedBy keep their stored values.
         existingRecord.InventoryNeedCalculationType = data.TaskType;
         existingRecord.ManuallySpecifiedNeedQuantity = data.ManuallySpecifiedNeededQuantity;
         existingRecord.NeededQuantity = data.NeededQuantity;
         // RequestCount counts merged requests: a second request for the same item makes it 2, and
         // a third makes it 3.
         existingRecord.RequestCount += 1;
         await _db.SaveChangesAsync();
         return existingRecord.Id;
      }

      // A location is optional, but a given one must exist and must not be the unknown location.
      if (data.LocationId != null)
      {
         if (!await _db.Locations.AnyAsync(l => l.Id == data.LocationId))
         {
            return Error.NotFound("General.NotFound", "Could not find location.");
         }
         else if (data.LocationId == await _locationService.GetUnknownLocationIdAsync())
         {
            return Error.Conflict("General.Conflict", $"Can't perform inventory operations on the {_locationService.GetUnknownLocationName()} location.");
         }
      }

      if (data.DeviceId != null)
      {
         if (!await _db.Devices.AnyAsync(d => d.Id == data.DeviceId))
         {
            return Error.NotFound("General.NotFound", "Could not find device.");
         }
      }

      var now = DateTime.UtcNow;
      // A task with a device starts as Assigned and one without starts as Available, so only the
      // latter shows in GetInfoForAvailableTasksAsync counts.
      var status = data.DeviceId == null ? WorkQueueTaskStatus.Available : WorkQueueTaskStatus.Assigned;
      var replenTask = new ReplenishmentTask
      {
         Status = status,
         ItemMasterId = data.ItemId,
         ItemMaster = null,
         LocationId = data.LocationId,
         DeviceId = data.DeviceId,
         Priority = data.Priority,
         RequestCount = 1,
         Group = data.Group,
         CreatedDateTime = now,
         UpdatedDateTime = now,
         UpdatedBy = data.UpdatedBy,
         CreatedSource = data.CreatedSource,
         InventoryNeedCalculationType = data.TaskType,
         ManuallySpecifiedNeedQuantity = data.ManuallySpecifiedNeededQuantity,
         NeededQuantity = data.NeededQuantity
      };

      _db.ReplenishmentTasks.Add(replenTask);
      await _db.SaveChangesAsync();
      return replenTask.Id;
   }

   /// <docs tag="replenishment_srv_change_assigned" />
   /// <inheritdoc />   
   public async Task<ErrorOr<int>> ChangeAssignedLocationAsync(IEnumerable<int> taskIds, int locationId, string updatedBy)
   {
      // An empty id list is rejected before any database call.
      if (taskIds.Count() == 0)
      {
         return Error.Validation("General.Validation", "At least one task must be provided.");
      }

      // As in CreateTaskAsync, a null, empty or whitespace user is rejected.
      if (string.IsNullOrEmpty(updatedBy) || string.IsNullOrWhiteSpace(updatedBy))
      {
         return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
      }

      if (!await _db.Locations.AnyAsync(l => l.Id == locationId))
      {
         return Error.NotFound("General.NotFound", "Could not find location.");
      }
      else
      {
         // The unknown location is checked only after the location is known to exist, so a missing
         // id gives NotFound rather than Conflict.
         var unknownLocationId = await _locationService.GetUnknownLocationIdAsync();
         if (locationId == unknownLocationId)
         {
            return Error.Conflict("General.Conflict", $"Can't perform inventory operations on the {_locationService.GetUnknownLocationName()} location.");
         }
      }

      // Every updated row gets this same timestamp. The result is the number of rows changed, not
      // an id: ids [1, 2, 99] where 99 is absent give 2.
      var now = DateTime.UtcNow;
      // Runs as one set-based update that bypasses the change tracker, so tracked
      // ReplenishmentTask instances in this context keep their old values. Ids that do not exist
      // are ignored.
      return await _db.ReplenishmentTasks
         .Where(t => taskIds.Contains(t.Id))
         .ExecuteUpdateAsync(x => x
             .SetProperty(t => t.LocationId, locationId)
             .SetProperty(t => t.UpdatedBy, updatedBy)
             .SetProperty(t => t.UpdatedDateTime, now));
   }
}
