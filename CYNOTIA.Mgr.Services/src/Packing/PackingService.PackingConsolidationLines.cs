/*
 * Builds the list of consolidation lines that the calling user group can pack, plus the column
 * settings and notes needed to show or export them. Fulfillable lines are loaded, filtered by
 * order status, a split-order rule, warehouse and seller access and the last P3 request result,
 * then mapped to PackingConsolidationLine. SpecialFilters separates early-terminated lines from
 * the rest. The remaining lines are optionally consolidated, passed through
 * HandleOrdersForExpiredSchedules and converted back. The shared comments field is refilled on
 * each call and handed to the response.
 */
using ErrorOr;
using Mediator;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

using CYNOTIA.Cmn.Dom.Entities.Orders;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Extensions;
using CYNOTIA.Mgr.Dom.Extensions;
using CYNOTIA.Mgr.Services.Messages.Consolidation;
using CYNOTIA.Mgr.Services.Packing.Models;

using static CYNOTIA.Mgr.Dom.Entities.PackedItem;
using static CYNOTIA.Mgr.Dom.Entities.PackedOrderLine;
using static CYNOTIA.Mgr.Dom.Entities.ShippingPackage;

namespace CYNOTIA.Mgr.Services.Packing;

public partial class PackingService : IPackingService
{
  public async Task<ErrorOr<PackingConsolidationLinesResponse>> PackingConsolidationLinesAsync(GetPackingConsolidationLinesRequest data)
  {
    try
    {
      var consolidationLines = await FindFulfillableConsolidationLinesAsync().ConfigureAwait(false);

      var csvColumnsConfigJson = await manager.ConfigValues.GetAsync("PackingService_PackingConsolidationLinesAsync_ColumnsConfigurationCSV", AppSettings.ConfigurationKeys.Generic).ConfigureAwait(false);

      // A failed lookup or a null deserialization result both fall back to
      // ConsolidationColumnConfiguration.Default.
      var defaultColumnConfiguration = csvColumnsConfigJson.IsError
        ? ConsolidationColumnConfiguration.Default
        : ConsolidationColumnConfiguration.Deserialize(csvColumnsConfigJson.Value) ?? ConsolidationColumnConfiguration.Default;

      // comments is instance state, so it is cleared first to keep earlier calls' header notes out
      // of this response.
      comments.Clear();
      comments.Add("Header: " + defaultColumnConfiguration.DefaultHeader);
      comments.Add("HeaderTrackID: " + defaultColumnConfiguration.TrackingNumberHeader);
      comments.Add("FirstColumn: " + defaultColumnConfiguration.ConsolidationIdentifierColumn.Key);

      var orderStatusFilter = new string[] { "Submitted", "Hold", "Group", "Split", "Waiting" };

      // The filter picks the cell at [allowSplitOrders.ToInt(), TopDimensionIsActive.ToInt()] and
      // keeps a line only when that cell is "Y". For example, cell [1,1] is "Y" and cell [1,2] is
      // "N". Column 0 holds "*" in every row, which never equals "Y".
      var allPackableStatusesDimensionIsActiveAllowsSplittingOrders = new string[3, 4] {
        { "*", "Y", "Y", "Y" },
        { "*", "Y", "N", "*" },
        { "*", "N", "Y", "*" } };

      var userGroupDataResponse = await manager.UserGroupPackingSettings.GetAsync("PackingService::PackingConsolidationLinesAsync").ConfigureAwait(false);
      if (userGroupDataResponse.IsError) return userGroupDataResponse.Errors;
      var userGroupData = userGroupDataResponse.Value;

      // An empty or null seller list becomes { -1 }. The seller check is only applied when
      // ForceSpecificSeller is true.
      var sellerIDFilter = userGroupData.AccessableSellers != null && userGroupData.AccessableSellers.Length > 0
        ? userGroupData.AccessableSellers
        : new long[] { -1 };

      // An empty or null warehouse list becomes { -1 }. The warehouse check always applies, so
      // only lines whose WarehouseID is -1 can pass it.
      var allowedWarehouseIDs = userGroupData.AccessableWarehouses != null && userGroupData.AccessableWarehouses.Length > 0
        ? userGroupData.AccessableWarehouses
        : new long[] { -1 };

      var appSettingsTask = await manager.AppSettings.GetAsync("PackingService::PackingConsolidationLinesAsync").ConfigureAwait(false);
      var appSettings = appSettingsTask ?? new AppSettings();
      var allowSplitOrders = appSettings.AllowSplitOrders;

      // The last condition lets a null LastP3RequestSuccess through and drops only lines where it
      // is explicitly false.
      var source = consolidationLines
        .Where(cl =>
               orderStatusFilter.Contains(cl.Status)
            && allPackableStatusesDimensionIsActiveAllowsSplittingOrders[allowSplitOrders.ToInt(), cl.TopDimensionIsActive.ToInt()] == "Y"
            && allowedWarehouseIDs.Contains(cl.WarehouseID)
            && (userGroupData.ForceSpecificSeller == false || sellerIDFilter.Contains(cl.SellerID))
            && cl.LastP3RequestSuccess != false)
            .Select(o => new PackingConsolidationLine
            {
              StatusInt = PackingConsolidationLine.StatusIntFromString(o.Status),
              SellerID = o.SellerID,
              SellerName = o.SellerName,
              WarehouseName = o.WarehouseName,
              ConsolidationIdentifier = o.ConsolidationBarcode(defaultColumnConfiguration.ConsolidationIdentifierColumn.Key),
              ConsolidationID = o.ConsolidationID,
              OrderID = o.OrderID,
              SubmitDate = o.SubmitDate,
              OrderNo = o.OrderNo,
              Line = o.ExternLineNo ?? "",
              ItemNumber = o.ItemNumber,
              Desc1 = o.Description_1 ?? "",
              Desc2 = o.Description_2 ?? "",
              PackQty = o.ConsolidationQty,
              PackedQty = o.QuantityPacked,
              ShippedQty = o.QuantityShipped,
              CustName = o.CustomerName,
              CarrierID = o.CarrierID,
              CarrierName = o.CarrierName,
              ServiceID = o.ServiceID,
              ServiceName = o.ServiceName,
              SkuCount = o.DistinctSkuCount,
              TotalItemQty = o.TotalItemQty
            })
            .ToList();

      List<PackingConsolidationLine> linesToProcess = new List<PackingConsolidationLine>();
      List<PackingConsolidationLine> earlyTerminatedLines = new List<PackingConsolidationLine>();

      // Early-terminated lines skip consolidation and schedule handling and are returned exactly
      // as SpecialFilters produced them.
      var linesTuple = SpecialFilters(data, source);

      earlyTerminatedLines.AddRange(linesTuple.earlyTerminatedLines);

      if (data.DoConsolidate) linesToProcess = ConsolidateLines(linesTuple.processedLines);
      else linesToProcess = linesTuple.processedLines;

      // Settings are read again at this point, and a null result falls back to a new AppSettings,
      // as in the first read.
      var result = await manager.AppSettings.GetAsync("PackingService::PackingConsolidationLinesAsync").ConfigureAwait(false);
      var appSettingsResult = result ?? new AppSettings();

      var processedLines = await HandleOrdersForExpiredSchedules(linesToProcess, userGroupData, data.TaskId, appSettingsResult).ConfigureAwait(false);

      linesToProcess.Clear();
      // linesToProcess is replaced by the converted output of the schedule handling, so the
      // response carries only lines that survived that step.
      linesToProcess = [.. ConvertProcessedLines(processedLines)];

      string processType = "";

      // When neither Base nor DropShip is set, processType stays an empty string.
      if (data.Base && data.DropShip) processType = "Both";
      else if (data.Base) processType = "Base";
      else if (data.DropShip) processType = "DropShip";

      return new PackingConsolidationLinesResponse(linesToProcess, earlyTerminatedLines, defaultColumnConfiguration, this.comments, processType);
    }
    catch (Exception exc)
    {
      // Any exception thrown above is turned into a Failure with an empty code and the exception
      // message. A user-group lookup error is returned earlier with its own errors.
      return Error.Failure("", exc.Message);
    }
  }
}
