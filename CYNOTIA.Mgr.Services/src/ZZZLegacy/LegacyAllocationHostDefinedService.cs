/*
 * Implements the legacy allocation contract as a pass-through: each allocation override here
 * returns the given order line ids unchanged, and each unallocate override returns without effect.
 * The constructor only forwards its dependencies to the base class.
 */
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.ZZZLegacy;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete]
public class LegacyAllocationHostDefinedService : LegacyAllocationServiceBase, ILegacyAllocationService
{
	public LegacyAllocationHostDefinedService(ILogger<LegacyAllocationServiceBase> logger, ManagerContext db
		, IAppSettingsService appSettingsService, ILegacyLocationService locationService) 
		: base(logger, db, appSettingsService, locationService)
	{
	}

	public override IEnumerable<int> AllocateOrderLines(IEnumerable<int> lineIds)
	{
		return lineIds;
	}

	public override async Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds)
	{
		return await Task.FromResult(lineIds);
	}

	/// <summary>
	/// The location ids are ignored, so the result matches the overload without them.
	/// </summary>
	public override async Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds)
	{
		return await Task.FromResult(lineIds);
	}

	public override void UnallocateBatch(int batchId)
	{
	}

	/// <summary>
	/// The awaited task is already complete, so this finishes synchronously and leaves the batch
	/// untouched.
	/// </summary>
	public override async Task UnallocateBatchAsync(int batchId)
	{
		await Task.FromResult(batchId);
	}

	public override void UnallocateOrder(int orderHeaderId)
	{
	}

	public override async Task UnallocateOrderAsync(int orderHeaderId)
	{
		await Task.FromResult(orderHeaderId);
	}
}
