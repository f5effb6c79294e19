/*
 * Links purchase-order headers to a facility, gives item masters facility-level minimum and
 * maximum quantities, and then rebuilds a set of SQL Server reporting views over these and related
 * tables. Up runs its steps in order. The columns, index and foreign key come first because
 * ItemMastersView, InventoriesView and PoHeadersViewNew select the new columns and could not be
 * created without them. Each view step is one raw SQL string that drops a view if it exists and
 * then creates one. The GO lines split that text into separate batches, because CREATE VIEW must
 * be the first statement in its batch.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260412155007_MoreFacilitySetup")]
    public partial class MoreFacilitySetup : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing PO headers get NULL and need no facility. PoHeadersViewNew
            // reaches the facility through a LEFT JOIN on this column, so such headers still
            // appear, with FacilityId and FacilityName left NULL.
            migrationBuilder.AddColumn<Guid>(
                name: "FacilityId",
                table: "PoHeaders",
                type: "uniqueidentifier",
                nullable: true);

            // Declared NOT NULL with a default of 0. SQL Server therefore fills every existing
            // item master row with 0 when the column is added, instead of rejecting the change.
            // ItemMastersView and InventoriesView pass the value through as stored.
            migrationBuilder.AddColumn<int>(
                name: "FacilityMaxQuantity",
                table: "ItemMasters",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Added the same way as the maximum: NOT NULL with default 0. Existing items therefore
            // start with both facility minimum and maximum at 0 until they are set.
            migrationBuilder.AddColumn<int>(
                name: "FacilityMinQuantity",
                table: "ItemMasters",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Non-unique index on the new column, built before the foreign key. It lets the
            // facility join in PoHeadersViewNew use an index. It does the same for the reference
            // check SQL Server makes when a facility row is deleted or its Id changes, which would
            // otherwise scan PoHeaders.
            migrationBuilder.CreateIndex(
                name: "IX_PoHeaders_FacilityId",
                table: "PoHeaders",
                column: "FacilityId");

            // With NoAction for delete and update, SQL Server refuses to delete a facility or
            // change its Id while any PO header still refers to it, instead of cascading or
            // clearing the reference. NULL values in FacilityId are not checked, so headers
            // without a facility remain valid.
            migrationBuilder.AddForeignKey(
                name: "FK_PoHeaders_Facilities_FacilityId",
                table: "PoHeaders",
                column: "FacilityId",
                principalTable: "Facilities",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // Builds UsersView with one row per user. Facilities and zones are each collapsed to
            // one row per user in their own CTE before joining. A user with 3 facilities and 2
            // zones therefore yields one row, not the 6 that joining both link tables directly
            // would produce. WITHIN GROUP (ORDER BY Name) lists names alphabetically, e.g.
            // "Alpha,Beta". Users with no links get counts of 0 through ISNULL and NULL name
            // lists. The user group is a LEFT JOIN, so users without a group stay in the view.
            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[UsersView]
GO

CREATE VIEW [dbo].[UsersView]
AS
WITH AggFacilities AS (
    SELECT
        uf.UserId,
        COUNT(DISTINCT uf.FacilityId) AS FacilityCount,
        STRING_AGG(CAST(f.Name AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY f.Name) AS UserFacilities
    FROM dbo.UserFacilities uf
    JOIN dbo.Facilities f ON f.Id = uf.FacilityId
    GROUP BY uf.UserId
),
AggZones AS (
    SELECT
        uz.UserId,
        COUNT(DISTINCT uz.ZoneId) AS ZoneCount,
        STRING_AGG(CAST(z.Name AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY z.Name) AS UserZones
    FROM dbo.UserZones uz
    JOIN dbo.Zones z ON z.Id = uz.ZoneId
    GROUP BY uz.UserId
)
SELECT
    u.Id,
    u.Username,
    u.Active,
    u.UserImageUrl,
	ug.Id AS UserGroupId,
    ug.Name AS UserGroupName,
    ISNULL(f.FacilityCount, 0) AS FacilityCount,
    ISNULL(z.ZoneCount, 0) AS ZoneCount,
    f.UserFacilities,
    z.UserZones
FROM dbo.Users AS u
LEFT JOIN dbo.UserGroups AS ug ON ug.Id = u.UserGroupId
LEFT JOIN AggFacilities AS f ON f.UserId = u.Id
LEFT JOIN AggZones AS z ON z.UserId = u.Id
GO");

            // Builds ItemMastersView. Each CTE reduces its source to one row per item, so the LEFT
            // JOINs cannot multiply rows. OnHand sums inventory across all locations, and HeldQty
            // is the part stored in LocType 5 locations, already included in OnHand. CommittedQty
            // sums line quantity minus picked quantity over pick ticket lines whose ticket status
            // and pick status are each 0 or 1. Example: 100 on hand, 10 held, and a line of 30
            // with 4 picked gives committed 26 and available 100 − 26 − 10 = 64. Items with no
            // rows show 0 through COALESCE.
            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[ItemMastersView]
GO

CREATE VIEW [dbo].[ItemMastersView]
AS
WITH itemAliases AS (
    SELECT
        iam.ItemMastersId,
		STRING_AGG(CAST(ia.Value AS VARCHAR(MAX)), ',') AS ItemAliases
    FROM dbo.ItemAliases ia
        INNER JOIN dbo.ItemAliasItemMaster iam ON ia.Id = iam.ItemAliasesId
    GROUP BY iam.ItemMastersId
),

cycleCountTasks AS (
    SELECT
        wqt.ItemMasterId,
        COUNT(*) AS TotalCycleCountTasks
    FROM dbo.WorkQueueTasks wqt
    WHERE wqt.Type = 0              -- CycleCount
        AND wqt.ItemMasterId IS NOT NULL
    GROUP BY wqt.ItemMasterId
),

inventorySummary AS (
    SELECT
        i.ItemMasterId,
        SUM(i.Quantity) AS OnHand,
        SUM(CASE WHEN l.LocType = 5 THEN i.Quantity ELSE 0 END) AS HeldQty,
        MAX(i.LastCycleCountDateTime) AS LastCycleCountDateTime
    FROM dbo.Inventories i
        INNER JOIN dbo.Locations l ON l.Id = i.LocationId
    GROUP BY i.ItemMasterId
),

committedQuantities AS (
    SELECT
        ptl.TargetItemMasterId AS ItemMasterId,
        SUM(ptl.Quantity - ISNULL(p.PickedQty, 0)) AS CommittedQty
    FROM dbo.PickTicketLines ptl
        INNER JOIN dbo.PickTickets pt ON pt.Id = ptl.PickTicketId
        LEFT JOIN (
            SELECT PickTicketLineId, SUM(Quantity) AS PickedQty
            FROM dbo.Picks
            GROUP BY PickTicketLineId
        ) p ON p.PickTicketLineId = ptl.Id
    WHERE pt.Status IN (0, 1)           -- Pending, InProgress
        AND ptl.PickStatus IN (0, 1)    -- NotPicked, PartiallyPicked
    GROUP BY ptl.TargetItemMasterId
)

SELECT
    -- Identity
    im.Id,
    im.ItemNumber,
    im.MasterItemNumber,
    im.ItemDescription,
    im.Category,
    im.SubCategory,
    im.Department,
    ia.ItemAliases,
    im.IsActive,

    -- Physical Properties
    im.ItemWeight,
    im.ItemCube,
    im.Length,
    im.Width,
    im.Height,
    im.CaseQuantity,
    im.ImageUrl,

    -- Requirements
    im.RequireLotNumber,
    im.RequireSerialNumber,
    im.RequireProductionDate,

    -- Stocking & Replenishment
    l.Id AS HomeLocationId,
    l.Name AS HomeLocationName,
    replenZone.Id AS ReplenishmentZoneId,
    replenZone.Name AS ReplenishmentZoneName,
    putZone.Id AS PutawayZoneId,
    putZone.Name AS PutawayZoneName,
    im.EnableRestock,
    im.ReorderPoint,
    im.PickfaceMinQuantity,
    im.PickfaceMaxQuantity,
    im.FacilityMinQuantity,
    im.FacilityMaxQuantity,
    im.CellMaxQuantity,

    -- Cost & Value
    im.UnitCost,
    im.Value AS MsrpValue,

    -- Inventory & Cycle Counts
    COALESCE(inv.OnHand, 0) AS OnHandQty,
    COALESCE(inv.HeldQty, 0) AS HeldQty,
    COALESCE(cq.CommittedQty, 0) AS CommittedQty,
    COALESCE(inv.OnHand, 0) - COALESCE(cq.CommittedQty, 0) - COALESCE(inv.HeldQty, 0) AS AvailableQty,
    COALESCE(cct.TotalCycleCountTasks, 0) AS TotalCycleCountTasks,
    inv.LastCycleCountDateTime,

    -- Custom Fields
    im.CustomField1,
    im.CustomField2,
    im.CustomField3,
    im.CustomField4

FROM dbo.ItemMasters im
    LEFT JOIN dbo.Locations l ON im.HomeLocationId = l.Id
    LEFT JOIN dbo.Zones replenZone ON replenZone.Id = im.ReplenishmentZoneId
    LEFT JOIN dbo.Zones putZone ON putZone.Id = im.PutawayZoneId
    LEFT JOIN itemAliases ia ON im.Id = ia.ItemMastersId
    LEFT JOIN cycleCountTasks cct ON cct.ItemMasterId = im.Id
    LEFT JOIN inventorySummary inv ON inv.ItemMasterId = im.Id
    LEFT JOIN committedQuantities cq ON cq.ItemMasterId = im.Id
GO");

            // Builds LocationsView with one row per location. inventorySummary computes value as
            // quantity times unit cost, with a missing cost counted as 0. For example, 5 units at
            // 2.50 plus 3 units with no cost gives 12.50. LastInventoryDateTime is the newest
            // inventory creation time at the location. allocatedQuantities sums the unpicked
            // remainder of open pick ticket lines that pick from this location, and UnallocatedQty
            // is on hand minus that, e.g. 40 − 15 = 25. Assigned cells come through the
            // CellPickCellLocation link table as a comma list in no fixed order.
            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[LocationsView]
GO

CREATE VIEW [dbo].[LocationsView]
AS
WITH locationCells AS (
    SELECT
        cl.LocationsId,
		STRING_AGG(CAST(c.Name AS VARCHAR(MAX)), ',') AS AssignedCells
    FROM dbo.CellPickCellLocation cl
        INNER JOIN dbo.CellPickCells c ON cl.PickCellsId = c.Id
    GROUP BY cl.LocationsId
),

cycleCountTasks AS (
    SELECT
        wqt.LocationId,
        COUNT(*) AS TotalCycleCountTasks
    FROM dbo.WorkQueueTasks wqt
    WHERE wqt.Type = 0              -- CycleCount
        AND wqt.LocationId IS NOT NULL
    GROUP BY wqt.LocationId
),

inventorySummary AS (
    SELECT
        i.LocationId,
        COUNT(DISTINCT i.ItemMasterId) AS UniqueItemCount,
        SUM(i.Quantity) AS TotalQtyOnHand,
        SUM(COALESCE(im.UnitCost, 0) * i.Quantity) AS TotalInventoryValue,
        MAX(i.CreateDateTime) AS LastInventoryDateTime
    FROM dbo.Inventories i
        INNER JOIN dbo.ItemMasters im ON im.Id = i.ItemMasterId
    GROUP BY i.LocationId
),

allocatedQuantities AS (
    SELECT
        ptl.PickLocationId,
        SUM(ptl.Quantity - ISNULL(p.PickedQty, 0)) AS AllocatedQty
    FROM dbo.PickTicketLines ptl
        INNER JOIN dbo.PickTickets pt ON pt.Id = ptl.PickTicketId
        LEFT JOIN (
            SELECT PickTicketLineId, SUM(Quantity) AS PickedQty
            FROM dbo.Picks
            GROUP BY PickTicketLineId
        ) p ON p.PickTicketLineId = ptl.Id
    WHERE ptl.PickLocationId IS NOT NULL
        AND pt.Status IN (0, 1)          -- Pending, InProgress
        AND ptl.PickStatus IN (0, 1)     -- NotPicked, PartiallyPicked
    GROUP BY ptl.PickLocationId
)

SELECT
    -- Identity
    l.Id,
    l.Name,
    l.DisplayName,
    l.LocType,
    l.[Group],

    -- Physical Position
    l.Aisle,
    l.Row,
    l.Bay,
    l.Tier,
    l.Slot,
    l.Size AS LocationSize,

    -- Zones & Facilities
	z.Id AS ZoneId,
    z.Name AS ZoneName,
	putZone.Id AS PutawayZoneId,
    putZone.Name AS PutawayZoneName,
    f.Id AS FacilityId,
	f.Name AS FacilityName,

    -- Sequencing & Behavior
    l.PickSequence,
    l.AllocationSequence,
    l.PutawaySequence,
    l.MultipleItems,
    l.PickLast,

    -- Cell Picks
    lc.AssignedCells,

    -- Inventory
    COALESCE(inv.UniqueItemCount, 0) AS UniqueItemCount,
    COALESCE(inv.TotalQtyOnHand, 0) AS TotalQtyOnHand,
    COALESCE(aq.AllocatedQty, 0) AS AllocatedQty,
    COALESCE(inv.TotalQtyOnHand, 0) - COALESCE(aq.AllocatedQty, 0) AS UnallocatedQty,
    COALESCE(inv.TotalInventoryValue, 0) AS TotalInventoryValue,
    inv.LastInventoryDateTime,

    -- Cycle Counts
    l.LastCycleCountDateTime,
    u.UserName AS CountedBy,
    COALESCE(cct.TotalCycleCountTasks, 0) AS TotalCycleCountTasks,

    -- Custom Fields
    l.CustomField1,
    l.CustomField2,
    l.CustomField3,
    l.CustomField4,
    l.CustomField5

FROM dbo.Locations l
    LEFT JOIN dbo.Zones z ON z.Id = l.ZoneId
    LEFT JOIN dbo.Zones putZone ON putZone.Id = l.PutawayZoneId
	LEFT JOIN dbo.Facilities f ON f.Id = l.FacilityId
    LEFT JOIN dbo.Users u ON u.Id = l.LastCycleCountUserId
    LEFT JOIN locationCells lc ON l.Id = lc.LocationsId
    LEFT JOIN cycleCountTasks cct ON cct.LocationId = l.Id
    LEFT JOIN inventorySummary inv ON inv.LocationId = l.Id
    LEFT JOIN allocatedQuantities aq ON aq.PickLocationId = l.Id
GO
");

            // Builds InventoriesView with one row per inventory record. Its item and location are
            // inner joins, so both must exist. Allocation is keyed by item and location together,
            // so it matches only stock of that item at that location. The CROSS APPLY computes
            // EffectiveCaseQty as CaseQuantity, or 1 when that is 0 or NULL, so the case division
            // never divides by zero. Example: 25 units with a case quantity of 12 gives 25 / 12.00
            // ≈ 2.08; with a case quantity of 0 it gives 25.00. LocType codes outside 0–6 label as
            // NULL. The Serials join adds one row per serial linked to the record.
            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[InventoriesView]
GO

CREATE VIEW [dbo].[InventoriesView]
AS
WITH allocatedQuantities AS (
	SELECT
		ptl.TargetItemMasterId AS ItemMasterId,
		ptl.PickLocationId,
		SUM(ptl.Quantity - ISNULL(p.PickedQty, 0)) AS AllocatedQty
	FROM dbo.PickTicketLines ptl
	INNER JOIN dbo.PickTickets pt ON pt.Id = ptl.PickTicketId
	INNER JOIN dbo.ItemMasters im ON im.Id = ptl.TargetItemMasterId
	LEFT JOIN (
		SELECT PickTicketLineId, SUM(Quantity) AS PickedQty
		FROM dbo.Picks
		GROUP BY PickTicketLineId
	) p ON p.PickTicketLineId = ptl.Id
	WHERE ptl.PickLocationId IS NOT NULL
		AND pt.Status IN (0, 1)          -- Pending, InProgress
		AND ptl.PickStatus IN (0, 1)     -- NotPicked, PartiallyPicked
	GROUP BY ptl.PickLocationId, ptl.TargetItemMasterId
)

SELECT
    -- Identity
    inv.Id,
    inv.ItemMasterId,
    im.ItemNumber,
    im.MasterItemNumber,
    im.ItemDescription,
    im.Category,
    im.SubCategory,

    -- Item Properties
    im.ItemWeight,
    im.ItemCube,
    im.CaseQuantity AS CaseQty,
    im.RequireLotNumber,
    im.RequireSerialNumber,
    im.RequireProductionDate,
    im.CustomField1,
    im.CustomField2,
    im.CustomField3,
    im.CustomField4,

    -- Item Stocking
    im.HomeLocationId,
    itemHomeLoc.Name AS HomeLocation,
    itemPutZone.Name AS ItemPutawayZone,
    im.EnableRestock AS ItemReplenishment,
    im.PickfaceMinQuantity,
    im.PickfaceMaxQuantity,
    im.FacilityMinQuantity,
    im.FacilityMaxQuantity,
    im.CellMaxQuantity,

    -- Location
    inv.LocationId,
    l.Name AS LocationName,
    l.DisplayName AS LocationDisplayName,
    l.LocType,
    CASE l.LocType
        WHEN 0 THEN 'Pick'
        WHEN 1 THEN 'Prepick'
        WHEN 2 THEN 'Ship'
        WHEN 3 THEN 'Receive'
        WHEN 4 THEN 'Reserve'
        WHEN 5 THEN 'Hold'
        WHEN 6 THEN 'Backstock'
        ELSE NULL
    END AS LocationType,
    l.Row,
    l.Bay,
    l.Tier,
    l.Slot,
    l.[Group],
    l.FacilityId,
    f.Name AS FacilityName,
    l.ZoneId,
    locZone.Name AS LocationZone,
    l.PutawayZoneId,
    locPutZone.Name AS LocationPutawayZone,
    l.PickSequence,
    l.AllocationSequence,
    l.PutawaySequence,
    l.PickLast,
    l.CycleCountStatus,

    -- Quantities & Allocation
    inv.Quantity AS Quantity,
    ROUND(CAST(inv.Quantity AS numeric(10, 2)) / cq.EffectiveCaseQty, 2) AS CaseQuantity,
    COALESCE(aq.AllocatedQty, 0) AS AllocatedQty,
    ROUND(COALESCE(aq.AllocatedQty / cq.EffectiveCaseQty, 0), 2) AS AllocatedCaseQty,

    -- Lot
    lot.LotNumber AS Lot,
    lot.ExpirationDate AS LotExpiration,

	-- Serial
	s.SerialNumber,

    -- Cost & Value
    COALESCE(im.UnitCost, 0) AS UnitCost,
    im.Value AS MsrpValue,
    COALESCE(im.UnitCost, 0) * inv.Quantity AS InventoryValue,

    -- Audit
    inv.CreateDateTime,
    inv.UserId,
    u.UserName,
    inv.UpdatedDateTime,
    inv.LastCycleCountDateTime,
    inv.LastCycleCountUserId,
    ccu.UserName AS LastCycleCountUserName

FROM dbo.Inventories inv
    INNER JOIN dbo.ItemMasters im ON im.Id = inv.ItemMasterId
    CROSS APPLY (
        SELECT CAST(COALESCE(NULLIF(im.CaseQuantity, 0), 1) AS numeric(10, 2)) AS EffectiveCaseQty
    ) cq
    INNER JOIN dbo.Locations l ON l.Id = inv.LocationId
    LEFT JOIN dbo.Users u ON u.Id = inv.UserId
    LEFT JOIN dbo.Zones itemPutZone ON itemPutZone.Id = im.PutawayZoneId
    LEFT JOIN dbo.Zones locZone ON locZone.Id = l.ZoneId
    LEFT JOIN dbo.Zones locPutZone ON locPutZone.Id = l.PutawayZoneId
    LEFT JOIN dbo.Facilities f ON f.Id = l.FacilityId
    LEFT JOIN dbo.Locations itemHomeLoc ON itemHomeLoc.Id = im.HomeLocationId
    LEFT JOIN dbo.Users ccu ON ccu.Id = inv.LastCycleCountUserId
    LEFT JOIN dbo.Lots lot ON inv.LotId = lot.Id
	LEFT JOIN dbo.Serials s ON s.InventoryId = inv.Id
    LEFT JOIN allocatedQuantities aq ON inv.ItemMasterId = aq.ItemMasterId AND inv.LocationId = aq.PickLocationId
GO");

            // Builds PoHeadersViewNew. Putaway is summed per receipt, receipts are summed per PO
            // line (ApprovalStatus 1 counts as approved, 2 as rejected), and lines are summed per
            // header. Each line's quantities are converted to units by multiplying by the item's
            // CaseQuantity when UOM is 1 and CaseQuantity is above 0, otherwise by 1. For example,
            // 5 expected cases of 12 count as 60, and 20 expected units as 20. TotalOutstanding is
            // expected minus received, and TotalAwaitingPutaway is received minus putaway; either
            // drops below zero when the second figure exceeds the first. Headers without lines,
            // client or facility are kept, showing zeros or NULLs.
            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[PoHeadersViewNew]
GO

CREATE VIEW [dbo].[PoHeadersViewNew]
AS
WITH putawaySummary AS (
    SELECT
        p.PoDetailReceiptId,
        SUM(p.Quantity) AS PutawayQuantity
    FROM dbo.Putaways p
    GROUP BY p.PoDetailReceiptId
),

receiptSummary AS (
    SELECT
        r.PoDetailId,
        SUM(r.ReceivedQuantity) AS ReceivedQuantity,
        SUM(CASE WHEN r.ApprovalStatus = 1 THEN r.ReceivedQuantity ELSE 0 END) AS ApprovedQuantity,
        SUM(CASE WHEN r.ApprovalStatus = 2 THEN r.ReceivedQuantity ELSE 0 END) AS RejectedQuantity,
        SUM(ps.PutawayQuantity) AS PutawayQuantity
    FROM dbo.PoDetailReceipts r
        LEFT JOIN putawaySummary ps ON r.Id = ps.PoDetailReceiptId
    GROUP BY r.PoDetailId
),

linesAgg AS (
    SELECT
        d.PoHeaderId,
        COUNT(DISTINCT d.Id) AS TotalLineCount,
        COUNT(DISTINCT d.ItemMasterId) AS UniqueItemCount,
        SUM(d.ExpectedQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalExpected,
        SUM(rec.ReceivedQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalReceived,
        SUM(rec.ApprovedQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalApproved,
        SUM(rec.RejectedQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalRejected,
        SUM(rec.PutawayQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalPutaway
    FROM dbo.PoDetails d
        INNER JOIN dbo.ItemMasters m ON d.ItemMasterId = m.Id
        LEFT JOIN receiptSummary rec ON d.Id = rec.PoDetailId
    GROUP BY d.PoHeaderId
)

SELECT
    -- Identity
    poh.Id,
    poh.PoNumber,
    poh.BolNumber,
    poh.PoType,
    poh.Status,
    poh.HostId,

    -- Ownership
    c.Id AS ClientId,
    c.ClientName,
    f.Id AS FacilityId,
    f.Name AS FacilityName,
    poh.VendorName,

    -- Line Counts
    COALESCE(pol.TotalLineCount, 0) AS TotalLineCount,
    COALESCE(pol.UniqueItemCount, 0) AS UniqueItemCount,

    -- Quantities
    COALESCE(pol.TotalExpected, 0) AS TotalExpected,
    COALESCE(pol.TotalReceived, 0) AS TotalReceived,
    COALESCE(pol.TotalApproved, 0) AS TotalApproved,
    COALESCE(pol.TotalRejected, 0) AS TotalRejected,
    COALESCE(pol.TotalPutaway, 0) AS TotalPutaway,
    COALESCE(pol.TotalExpected, 0) - COALESCE(pol.TotalReceived, 0) AS TotalOutstanding,
    COALESCE(pol.TotalReceived, 0) - COALESCE(pol.TotalPutaway, 0) AS TotalAwaitingPutaway,

    -- Dates
    poh.CreateDateTime,
    poh.ExpectedDateTime,

    -- Custom Fields
    poh.CustomField1,
    poh.CustomField2,
    poh.CustomField3,
    poh.CustomField4,
    poh.CustomField5

FROM dbo.PoHeaders poh
    LEFT JOIN linesAgg pol ON poh.Id = pol.PoHeaderId
    LEFT JOIN dbo.Clients c ON poh.ClientId = c.Id
    LEFT JOIN dbo.Facilities f ON poh.FacilityId = f.Id
GO");

            // Drops the view under one name and creates OrderFulfillmentsView, so CREATE VIEW
            // needs that new name to be unused. In rowDetails, each ROW_NUMBER numbers lines
            // within a fulfillment that share a device, packer, cart, item or category. rowSummary
            // passes only row 1 into each STRING_AGG; the CASE yields NULL otherwise, and
            // STRING_AGG skips NULLs. Each distinct value is therefore listed once: lines on
            // devices A, A, B give "A, B", in no guaranteed order. PickTicketCount counts distinct
            // tickets reached through the fulfillment lines, ignoring NULLs. Each shipping label
            // matched adds a row.
            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[OrderFulfillmentSummaryView]
GO

CREATE VIEW [dbo].[OrderFulfillmentsView]
AS
WITH rowDetails AS (
    SELECT
        ofl.OrderFulfillmentId,
        ofl.ItemMasterId,
        d.Name AS DeviceName,
        ROW_NUMBER() OVER (
            PARTITION BY ofl.OrderFulfillmentId, ofl.DeviceId
            ORDER BY d.Name
        ) AS seq_Device,
        ofl.PackedBy,
        ROW_NUMBER() OVER (
            PARTITION BY ofl.OrderFulfillmentId, ofl.PackedBy
            ORDER BY ofl.PackedBy
        ) AS seq_PackBy,
        m.ItemNumber,
        m.ItemDescription,
        c.Label AS CartName,
        ROW_NUMBER() OVER (
            PARTITION BY ofl.OrderFulfillmentId, ofl.ItemMasterId
            ORDER BY m.ItemNumber
        ) AS seq_Items,
        ofl.Quantity,
        ROW_NUMBER() OVER (
            PARTITION BY ofl.OrderFulfillmentId, ofl.CurrentCartId
            ORDER BY c.Label
        ) AS seq_Carts,
        m.Category,
        ROW_NUMBER() OVER (
            PARTITION BY ofl.OrderFulfillmentId, m.Category
            ORDER BY m.Category
        ) AS seq_ItemCategories
    FROM dbo.OrderFulfillmentLines ofl
        LEFT JOIN dbo.ItemMasters m ON ofl.ItemMasterId = m.Id
        LEFT JOIN dbo.Devices d ON ofl.DeviceId = d.Id
        LEFT JOIN dbo.Carts c ON ofl.CurrentCartId = c.Id
),

rowSummary AS (
    SELECT
        rd.OrderFulfillmentId,
        STRING_AGG(CASE WHEN seq_Device = 1 THEN CAST(DeviceName AS VARCHAR(MAX)) END, ', ') AS DeviceNames,
        STRING_AGG(CASE WHEN seq_PackBy = 1 THEN CAST(PackedBy AS VARCHAR(MAX)) END, ', ') AS PackedByNames,
        STRING_AGG(CASE WHEN seq_Carts = 1 THEN CAST(CartName AS VARCHAR(MAX)) END, ', ') AS CartNames,
        STRING_AGG(CASE WHEN seq_Items = 1 THEN CAST(ItemNumber AS VARCHAR(MAX)) END, ', ') AS ItemNumbers,
        STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CAST(Category AS VARCHAR(MAX)) END, ', ') AS ItemCategories,
        CASE WHEN COUNT(DISTINCT ItemMasterId) > 1 THEN '(Multiple)' ELSE MIN(ItemDescription) END AS ItemDescriptions,
        SUM(Quantity) AS Quantity,
        COUNT(*) AS Lines
    FROM rowDetails rd
    GROUP BY rd.OrderFulfillmentId
),

pickTickets AS (
    SELECT ofs.Id AS OrderFulfillmentId, pt.Id AS PickTicketId, pt.BatchId
    FROM dbo.OrderFulfillments ofs
        LEFT JOIN dbo.OrderFulfillmentLines ofl ON ofl.OrderFulfillmentId = ofs.Id
        LEFT JOIN dbo.PickTicketLines ptl ON ofl.PickTicketLineId = ptl.Id
        LEFT JOIN dbo.PickTickets pt ON ptl.PickTicketId = pt.Id
),

pickTicketCounts AS (
    SELECT
        pt.OrderFulfillmentId,
        COUNT(DISTINCT pt.PickTicketId) AS PickTicketCount
    FROM pickTickets pt
    GROUP BY pt.OrderFulfillmentId
),

orderFulfillmentBatch AS (
    SELECT DISTINCT pt.OrderFulfillmentId, b.Id AS BatchId
    FROM pickTickets pt
        LEFT JOIN dbo.PickTicketBatches b ON pt.BatchId = b.Id
),

batchNames AS (
    SELECT
        ofb.OrderFulfillmentId,
        STRING_AGG(CAST(ptb.Name AS VARCHAR(MAX)), ', ') AS BatchNames
    FROM orderFulfillmentBatch ofb
        JOIN dbo.PickTicketBatches ptb ON ofb.BatchId = ptb.Id
    GROUP BY ofb.OrderFulfillmentId
),

printJobCounts AS (
    SELECT pj.OrderFulfillmentId, COUNT(*) AS PrintJobCount
    FROM dbo.PrintJobs pj
    GROUP BY pj.OrderFulfillmentId
),

packageCounts AS (
    SELECT sp.OrderFulfillmentId, COUNT(*) AS PackageCount
    FROM dbo.ShippingPackages sp
    GROUP BY sp.OrderFulfillmentId
),

orderFulfillmentTags AS (
    SELECT
        oft.OrderFulfillmentId,
        STRING_AGG(CAST(t.Value AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY t.Value) AS Tags
    FROM dbo.OrderFulfillmentTags oft
        INNER JOIN dbo.Tags t ON t.Id = oft.TagId
    GROUP BY oft.OrderFulfillmentId
)

SELECT
    -- Identity
    ofs.Id AS OrderFulfillmentId,
    ofs.OrderFulfillmentNumber,
    ofs.Sequence,
    o.Id AS OrderId,
    o.OrderNumber,

    -- Status
    ofs.Status,
    CASE ofs.Status
        WHEN 0 THEN 'Pending'
        WHEN 1 THEN 'InProgress'
        WHEN 2 THEN 'Complete'
        WHEN 3 THEN 'OnHold'
    END AS OrderFulfillmentStatus,

    -- Line Summary
    COALESCE(rs.Lines, 0) AS Lines,
    COALESCE(rs.Quantity, 0) AS Quantity,
    rs.ItemNumbers,
    rs.ItemDescriptions,
    rs.ItemCategories,

    -- Picking & Packing
    rs.DeviceNames,
    rs.PackedByNames,
    rs.CartNames,
    COALESCE(ptc.PickTicketCount, 0) AS PickTicketCount,
    bn.BatchNames,
    COALESCE(pjc.PrintJobCount, 0) AS PrintJobCount,
    COALESCE(pkc.PackageCount, 0) AS PackageCount,

    -- Shipping
    sd.ShipmentType,
    sd.ShipMethod,
    sd.ShippingService,
    sd.ShippingCarrier,
    sd.ShipmentStatus,
    sd.BOLNumber,
    sd.ProNumber,
    sd.TotalShippingCost,
    sd.ShippedUtc,
    sl.TrackingNumber,
    sl.Status AS LabelStatus,

    -- Ship-To Address
    sa.Addressee AS ToName,
    sa.Phone AS ToPhone,
    sa.Street1 AS ToAddress,
    sa.City AS ToCity,
    sa.State AS ToState,
    sa.PostalCode AS ToZip,
    sa.Country AS ToCountry,

    -- Tags
    oftg.Tags,

    -- Notes
    ofs.Notes,

    -- Audit
    ofs.CreatedDateTime,
    ofs.UpdatedDateTime,
    ofs.UpdatedBy,
    ofs.InProgressUtc,
    ofs.CompletedUtc,

    -- Custom Fields
    ofs.CustomField1,
    ofs.CustomField2,
    ofs.CustomField3,
    ofs.CustomField4,
    ofs.CustomField5

FROM dbo.Orders o
    JOIN dbo.OrderFulfillments ofs ON o.Id = ofs.OrderId
    LEFT JOIN rowSummary rs ON ofs.Id = rs.OrderFulfillmentId
    LEFT JOIN batchNames bn ON ofs.Id = bn.OrderFulfillmentId
    LEFT JOIN pickTicketCounts ptc ON ofs.Id = ptc.OrderFulfillmentId
    LEFT JOIN printJobCounts pjc ON pjc.OrderFulfillmentId = ofs.Id
    LEFT JOIN packageCounts pkc ON pkc.OrderFulfillmentId = ofs.Id
    LEFT JOIN dbo.ShipmentDetails sd ON ofs.ShipmentDetailsId = sd.Id
    LEFT JOIN dbo.ShippingAddresses sa ON sd.ToAddressId = sa.Id
    LEFT JOIN dbo.ShippingLabels sl ON sd.Id = sl.ShipmentDetailsId
    LEFT JOIN orderFulfillmentTags oftg ON ofs.Id = oftg.OrderFulfillmentId
GO
");

            // Builds OrderFulfillmentLinesView with one row per fulfillment line. The fulfillment
            // and the order are required through inner joins, and every other lookup is optional.
            // PackQuantity sums pack records per line first, so packs of 2 and 3 show 5 and a line
            // with no packs shows 0. PackStatus codes 0 to 4 get text labels, and any other code
            // gives NULL. Fulfillment custom fields are renamed with an OrderFulfillment prefix so
            // they stay distinct from line fields. The dropped view name differs from the created
            // one.
            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[OrderFulfillmentLineView]
GO

CREATE VIEW [dbo].[OrderFulfillmentLinesView]
AS
WITH PackQuantity AS (
    SELECT p.OrderFulfillmentLineId, SUM(p.Quantity) AS Quantity
    FROM dbo.Packs p
    GROUP BY p.OrderFulfillmentLineId
)

SELECT
    -- Identity
    ofl.Id AS OrderFulfillmentLineId,
    ofl.LineNumber,
    ofs.Id AS OrderFulfillmentId,
    ofs.OrderFulfillmentNumber,
    o.Id AS OrderId,
    o.OrderNumber,

    -- Item
    im.ItemNumber,
    im.ItemDescription,
    im.HomeLocationId,
    l.Name AS HomeLocationName,

    -- Status & Quantities
    ofl.PackStatus,
    CASE ofl.PackStatus
        WHEN 0 THEN 'NotPacked'
        WHEN 1 THEN 'PartiallyPacked'
        WHEN 2 THEN 'PackedWithShortPacks'
        WHEN 3 THEN 'Packed'
        WHEN 4 THEN 'Skipped'
    END AS FulfillmentLineStatus,
    ofl.Quantity,
    COALESCE(pq.Quantity, 0) AS PackQuantity,

    -- Packing
    ofl.PackActive,
    ofl.PackedBy,
    ofl.PackingStartedUtc,
    ofl.PackingCompletedUtc,
    ofl.HasOverflow,
    d.Name AS DeviceName,
    c.Id AS CurrentCartId,
    c.Label AS CurrentCart,

    -- Pick Ticket Reference
    ptl.Id AS PickTicketLineId,
    ptl.LineNumber AS PickTicketLineNumber,

    -- Lot, Serial & Bundle
    ls.Id AS LotId,
    ls.LotNumber,
    s.Id AS SerialId,
    s.SerialNumber,
    k.Id AS BundleId,
    k.KitNumber AS BundleNumber,
    k.KitDescription AS BundleDescription,

    -- Notes
    ofl.Notes,

    -- Audit
    ofl.CreatedDateTime,
    ofl.UpdatedDateTime,
    ofl.UpdatedBy,

    -- Fulfillment Custom Fields
    ofs.CustomField1 AS OrderFulfillmentCustomField1,
    ofs.CustomField2 AS OrderFulfillmentCustomField2,
    ofs.CustomField3 AS OrderFulfillmentCustomField3,
    ofs.CustomField4 AS OrderFulfillmentCustomField4,
    ofs.CustomField5 AS OrderFulfillmentCustomField5

FROM dbo.OrderFulfillmentLines ofl
    JOIN dbo.OrderFulfillments ofs ON ofl.OrderFulfillmentId = ofs.Id
    JOIN dbo.Orders o ON ofs.OrderId = o.Id
    LEFT JOIN dbo.ItemMasters im ON ofl.ItemMasterId = im.Id
    LEFT JOIN dbo.Locations l ON im.HomeLocationId = l.Id
    LEFT JOIN dbo.Devices d ON ofl.DeviceId = d.Id
    LEFT JOIN dbo.PickTicketLines ptl ON ofl.PickTicketLineId = ptl.Id
    LEFT JOIN dbo.Kits k ON ofl.BundleId = k.Id
    LEFT JOIN PackQuantity pq ON ofl.Id = pq.OrderFulfillmentLineId
    LEFT JOIN dbo.Carts c ON ofl.CurrentCartId = c.Id
    LEFT JOIN dbo.Lots ls ON ofl.LotId = ls.Id
    LEFT JOIN dbo.Serials s ON ofl.SerialId = s.Id
GO");

            // Builds OrderLinesView. Each CTE groups by PickTicketLines.OrderLineId, so figures
            // cover every pick ticket line created for an order line. Example: an order line split
            // into two pick ticket lines with picks of 4 and 6 shows PickTicketLineCount 2 and
            // PickQuantity 10. Assembly and fulfillment counts count link rows, so one pick ticket
            // line with two fulfillment lines adds 2. Order lines with no pick ticket lines show 0
            // through COALESCE. Status codes 0–3 get labels, and others give NULL. The item, home
            // location, client, lot, serial and bundle lookups are all optional.
            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[OrderLineSummaryView]
GO

CREATE VIEW [dbo].[OrderLinesView]
AS
WITH orderAssemblyLines AS (
    SELECT ptl.OrderLineId, COUNT(*) AS OrderAssemblyLineCount
    FROM dbo.PickTicketLines ptl
        JOIN dbo.OrderAssemblyLines oal ON ptl.Id = oal.PickTicketLineId
    GROUP BY ptl.OrderLineId
),

orderFulfillmentLineCount AS (
    SELECT ptl.OrderLineId, COUNT(*) AS OrderFulfillmentLineCount
    FROM dbo.PickTicketLines ptl
        JOIN dbo.OrderFulfillmentLines ofl ON ptl.Id = ofl.PickTicketLineId
    GROUP BY ptl.OrderLineId
),

pickedLineQuantity AS (
    SELECT ptl.OrderLineId, SUM(p.Quantity) AS PickQuantity
    FROM dbo.PickTicketLines ptl
        JOIN dbo.Picks p ON ptl.Id = p.PickTicketLineId
    GROUP BY ptl.OrderLineId
),

pickTicketLineCount AS (
    SELECT ptl.OrderLineId, COUNT(*) AS PickTicketLineCount
    FROM dbo.PickTicketLines ptl
    GROUP BY ptl.OrderLineId
)

SELECT
    -- Identity
    ol.Id AS OrderLineId,
    ol.LineNumber,
    o.Id AS OrderId,
    o.OrderNumber,
    o.Status AS OrderStatusCode,
    CASE o.Status
        WHEN 0 THEN 'Pending'
        WHEN 1 THEN 'InProgress'
        WHEN 2 THEN 'Complete'
        WHEN 3 THEN 'OnHold'
    END AS OrderStatus,
    c.ClientName,

    -- Item
    im.ItemNumber,
    im.ItemDescription,
    loc.Id AS HomeLocationId,
    loc.Name AS HomeLocation,

    -- Status & Quantities
    ol.PickStatus,
    ol.Quantity,
    COALESCE(plq.PickQuantity, 0) AS PickQuantity,

    -- Lot, Serial & Bundle
    l.Id AS LotId,
    l.LotNumber,
    s.Id AS SerialId,
    s.SerialNumber,
    k.Id AS BundleId,
    k.KitNumber AS BundleNumber,

    -- Related Line Counts
    COALESCE(ptlc.PickTicketLineCount, 0) AS PickTicketLineCount,
    COALESCE(oal.OrderAssemblyLineCount, 0) AS OrderAssemblyLineCount,
    COALESCE(oflc.OrderFulfillmentLineCount, 0) AS OrderFulfillmentLineCount,

    -- Notes
    ol.Notes,

    -- Audit
    ol.CreatedDateTime,
    ol.UpdatedDateTime,
    ol.UpdatedBy,
    ol.PickingStartedDateTime,
    ol.PickingCompletedDateTime,

    -- Order Custom Fields
    o.CustomField1,
    o.CustomField2,
    o.CustomField3,
    o.CustomField4,
    o.CustomField5

FROM dbo.OrderLines ol
    JOIN dbo.Orders o ON ol.OrderId = o.Id
    LEFT JOIN dbo.ItemMasters im ON ol.TargetItemMasterId = im.Id
    LEFT JOIN dbo.Locations loc ON im.HomeLocationId = loc.Id
    LEFT JOIN dbo.Clients c ON o.ClientId = c.Id
    LEFT JOIN dbo.Lots l ON ol.LotId = l.Id
    LEFT JOIN dbo.Serials s ON ol.SerialId = s.Id
    LEFT JOIN dbo.Kits k ON ol.BundleId = k.Id
    LEFT JOIN orderAssemblyLines oal ON ol.Id = oal.OrderLineId
    LEFT JOIN orderFulfillmentLineCount oflc ON ol.Id = oflc.OrderLineId
    LEFT JOIN pickedLineQuantity plq ON ol.Id = plq.OrderLineId
    LEFT JOIN pickTicketLineCount ptlc ON ol.Id = ptlc.OrderLineId
GO
");

            // Lists pending, unbatched pick tickets of pending type 0 orders whose order process
            // has pick method 0 or 2, or which have no process. Bundle, cell-group and
            // full-order-zone eligibility name a kit, group or zone only when its count of
            // NotPicked matching lines equals the ticket's total line count. Example: three
            // unpicked lines whose items are all in kit K list K; if one line is already picked,
            // only 2 of 3 match and K is left out. PackOneEligibility is 1 only for a single
            // distinct item under pick method 2. Negative pick sequences count as 0, so −5, 10, 40
            // give PickSequence 0 and magnitude 40.
            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[PickTicketBatchBuildView]
GO

CREATE VIEW [dbo].[PickTicketBatchBuildView]
AS
WITH pickTickets AS (
    SELECT
        pt.Id,
        pt.OrderId,
        pt.PickingProcessId
    FROM dbo.PickTickets pt
    WHERE pt.Status IN (0)          -- Pending
        AND pt.BatchId IS NULL
),

rowDetails AS (
    SELECT
        ptl.PickTicketId,
        ptl.PickStatus,
        ptl.TargetItemMasterId AS ItemMasterId,
        m.ItemNumber,
        ROW_NUMBER() OVER (
            PARTITION BY ptl.PickTicketId, ptl.TargetItemMasterId
            ORDER BY m.ItemNumber
        ) AS seq_Items,
        m.Category AS ItemCategory,
        ROW_NUMBER() OVER (
            PARTITION BY ptl.PickTicketId, m.Category
            ORDER BY m.Category
        ) AS seq_ItemCategories,
        m.ItemDescription,
        l.DisplayName AS LocationName,
        CASE WHEN l.PickSequence < 0 THEN 0 ELSE l.PickSequence END AS PickSequences,

        CASE
            WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN
                CASE
                    WHEN l.Name = 'UNKNOWN' THEN 'Unknown'
                    WHEN l.Name IS NULL THEN 'Not Allocated'
                    WHEN z.Name IS NULL THEN 'No Zone'
                    ELSE z.Name
                END
            ELSE NULL
        END AS ZoneName,

        CASE
            WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN
                CASE
                    WHEN l.Name = 'UNKNOWN' THEN '002'
                    WHEN l.Name IS NULL THEN '001'
                    WHEN z.Name IS NULL THEN '003'
                    ELSE z.Name
                END
            ELSE NULL
        END AS ZoneNameSort,

        ROW_NUMBER() OVER (
            PARTITION BY
                ptl.PickTicketId,
                CASE
                    WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN
                        CASE
                            WHEN l.Name = 'UNKNOWN' THEN 'Unknown'
                            WHEN l.Name IS NULL THEN 'Not Allocated'
                            WHEN z.Name IS NULL THEN 'No Zone'
                            ELSE z.Name
                        END
                    ELSE NULL
                END
            ORDER BY
                CASE
                    WHEN l.Name = 'UNKNOWN' THEN '002'
                    WHEN l.Name IS NULL THEN '001'
                    WHEN z.Name IS NULL THEN '003'
                    ELSE z.Name
                END
        ) AS seq_Zones,

        ptl.Quantity,
        ptl.Quantity * COALESCE(m.ItemCube, 0) AS ItemCube,
        ptl.Quantity * COALESCE(m.ItemWeight, 0) AS ItemWeight
    FROM dbo.PickTicketLines ptl
        JOIN pickTickets pt ON ptl.PickTicketId = pt.Id
        LEFT JOIN dbo.PickingProcesses pp ON pt.PickingProcessId = pp.Id
        LEFT JOIN dbo.ItemMasters m ON ptl.TargetItemMasterId = m.Id
        LEFT JOIN dbo.Locations l ON ptl.PickLocationId = l.Id
        LEFT JOIN dbo.Zones z ON l.ZoneId = z.Id
),

cellItems AS (
    SELECT DISTINCT
        spg.Name AS GroupName,
        i.ItemMasterId
    FROM dbo.CellPickCells sp
        INNER JOIN dbo.CellPickGroups spg ON spg.Id = sp.GroupId
        INNER JOIN dbo.CellPickCellLocation spl ON sp.Id = spl.PickCellsId
        INNER JOIN dbo.Inventories i ON spl.LocationsId = i.LocationId
),

zoneItems AS (
    SELECT DISTINCT
        z.Name AS ZoneName,
        i.ItemMasterId
    FROM dbo.Zones z
        INNER JOIN dbo.Locations l ON z.Id = l.ZoneId
        INNER JOIN dbo.Inventories i ON l.Id = i.LocationId
    WHERE z.FullOrderZone = 1
),

bundleMatch AS (
    SELECT
        d.PickTicketId,
        kh.KitNumber AS BundleNumber,
        COUNT(*) AS LineCount
    FROM rowDetails d
        INNER JOIN dbo.KitItems ki ON d.ItemMasterId = ki.ItemMasterId
        INNER JOIN dbo.Kits kh ON ki.KitHeaderId = kh.Id
    WHERE d.PickStatus = 0          -- NotPicked
    GROUP BY d.PickTicketId, kh.KitNumber
),

cellMatch AS (
    SELECT
        d.PickTicketId,
        ci.GroupName AS CellGroup,
        COUNT(*) AS LineCount
    FROM rowDetails d
        INNER JOIN cellItems ci ON d.ItemMasterId = ci.ItemMasterId
    WHERE d.PickStatus = 0          -- NotPicked
    GROUP BY d.PickTicketId, ci.GroupName
),

zoneMatch AS (
    SELECT
        d.PickTicketId,
        zi.ZoneName,
        COUNT(*) AS LineCount
    FROM rowDetails d
        INNER JOIN zoneItems zi ON d.ItemMasterId = zi.ItemMasterId
    WHERE d.PickStatus = 0          -- NotPicked
    GROUP BY d.PickTicketId, zi.ZoneName
),

rowSummary AS (
    SELECT
        PickTicketId,
        STRING_AGG(CASE WHEN seq_Items = 1 THEN CAST(ItemNumber AS VARCHAR(MAX)) END, ', ') AS ItemNumbers,
        MIN(ItemDescription) AS ItemDescriptions,
        STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CAST(ItemCategory AS VARCHAR(MAX)) END, ', ') AS ItemCategories,
        STRING_AGG(CAST(LocationName AS VARCHAR(MAX)), ', ') AS Locations,
        MIN(PickSequences) AS PickSequence,
        MAX(PickSequences) - MIN(PickSequences) AS PickSequenceMagnitude,
        STRING_AGG(CASE WHEN seq_Zones = 1 THEN CAST(ZoneName AS VARCHAR(MAX)) END, ', ') WITHIN GROUP (ORDER BY ZoneNameSort) AS AllocatedZones,
        SUM(Quantity) AS Quantity,
        SUM(ItemCube) AS ItemCube,
        SUM(ItemWeight) AS ItemWeight,
        COUNT(*) AS LineCount,
        COUNT(DISTINCT ItemMasterId) AS ItemCount
    FROM rowDetails
    GROUP BY PickTicketId
),

bundleEligibility AS (
    SELECT
        h.PickTicketId,
        STRING_AGG(CAST(m.BundleNumber AS VARCHAR(MAX)), ',') AS BundleNumbers
    FROM rowSummary h
        INNER JOIN bundleMatch m ON h.PickTicketId = m.PickTicketId
            AND h.LineCount = m.LineCount
    GROUP BY h.PickTicketId
),

cellEligibility AS (
    SELECT
        h.PickTicketId,
        STRING_AGG(CAST(m.CellGroup AS VARCHAR(MAX)), ',') AS CellGroups
    FROM rowSummary h
        INNER JOIN cellMatch m ON h.PickTicketId = m.PickTicketId
            AND h.LineCount = m.LineCount
    GROUP BY h.PickTicketId
),

zoneEligibility AS (
    SELECT
        h.PickTicketId,
        STRING_AGG(CAST(m.ZoneName AS VARCHAR(MAX)), ',') AS ZoneNames
    FROM rowSummary h
        INNER JOIN zoneMatch m ON h.PickTicketId = m.PickTicketId
            AND h.LineCount = m.LineCount
    GROUP BY h.PickTicketId
),

pickTicketLineSummary AS (
    SELECT
        s.PickTicketId,
        s.ItemNumbers,
        CASE WHEN s.ItemCount = 1 THEN s.ItemDescriptions ELSE '(Multiple)' END AS ItemDescriptions,
        s.ItemCategories,
        CASE WHEN s.ItemCount = 1 THEN s.Locations ELSE '(Multiple)' END AS PickLocations,
        s.PickSequence,
        s.PickSequenceMagnitude,
        CASE WHEN s.AllocatedZones = 'UNKNOWN' THEN 'All Unknown' ELSE s.AllocatedZones END AS AllocatedZones,
        s.Quantity,
        s.ItemCube,
        s.ItemWeight,
        s.LineCount AS Lines,
        s.ItemCount,
        c.CellGroups,
        z.ZoneNames,
        b.BundleNumbers
    FROM rowSummary s
        LEFT JOIN bundleEligibility b ON s.PickTicketId = b.PickTicketId
        LEFT JOIN cellEligibility c ON s.PickTicketId = c.PickTicketId
        LEFT JOIN zoneEligibility z ON s.PickTicketId = z.PickTicketId
),

pickTicketTags AS (
    SELECT
        ptt.PickTicketId,
        STRING_AGG(CAST(t.Value AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY t.Value) AS Tags
    FROM dbo.PickTicketTags ptt
        INNER JOIN dbo.Tags t ON t.Id = ptt.TagId
    GROUP BY ptt.PickTicketId
)

SELECT
    -- Sorting
    ROW_NUMBER() OVER (ORDER BY o.ShipByUtc ASC, o.PlacedUtc ASC) AS RowNumber,

    -- Identity
    pt.Id AS PickTicketId,
    pt.PickTicketNumber,
    pt.Sequence,
    o.Id AS OrderId,
    o.OrderNumber,

    -- Status
    pt.Status,
    CASE pt.Status
        WHEN 0 THEN 'Pending'
        WHEN 1 THEN 'InProgress'
        WHEN 2 THEN 'Complete'
        WHEN 3 THEN 'OnHold'
    END AS PickTicketStatus,

    -- Ownership
    cl.Id AS ClientId,
    cl.ClientName AS Client,
    f.Id AS FacilityId,
    f.Name AS FacilityName,

    -- Picking Process
    pp.Name AS PickingProcessName,
    pp.PickMethod,
    ct.Id AS AssignedCartTypeId,
    ct.Name AS AssignedCartType,

    -- Eligibility
    CAST(CASE WHEN pls.ItemCount = 1 AND pp.PickMethod = 2 THEN 1 ELSE 0 END AS BIT) AS PackOneEligibility,
    CAST(CASE WHEN pls.CellGroups IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS CellPickEligibility,
    pls.CellGroups,
    pls.ZoneNames AS FullOrderZones,
    pls.BundleNumbers,

    -- Line Summary
    COALESCE(pls.Lines, 0) AS TotalLines,
    pls.ItemCount,
    COALESCE(pls.Quantity, 0) AS TotalQuantity,
    COALESCE(pls.ItemCube, 0) AS TotalCube,
    COALESCE(pls.ItemWeight, 0) AS TotalWeight,
    pls.ItemNumbers,
    pls.ItemDescriptions,
    pls.ItemCategories,
    pls.PickLocations,
    pls.AllocatedZones,
    pls.PickSequence,
    pls.PickSequenceMagnitude,

    -- Shipping
    sd.ShipmentType,
    sd.ShipMethod,
    sd.ShippingService,
    sd.ShippingCarrier,
    sd.BOLNumber,
    sd.ProNumber,
    sa.Addressee AS ToAddressee,
    sa.Phone AS ToPhone,
    sa.Street1 AS ToAddress,
    sa.City AS ToCity,
    sa.State AS ToState,
    sa.PostalCode AS ToZip,
    sa.Country AS ToCountry,
    sa.ValidationStatus AS AddressValidationStatus,

    -- Order Info
    o.ExternalSystem,
    o.SalesChannel,
    o.Brand,
    o.ShipByUtc AS ShipByDateTime,
    o.PlacedUtc AS CreateDateTime,
    o.Notes AS OrderNotes,

    -- Tags
    pttg.Tags,

    -- Audit
    pt.CreatedDateTime,
    pt.UpdatedDateTime,
    pt.UpdatedBy,
    pt.Notes AS PickTicketNotes,

    -- Custom Fields
    pt.CustomField1,
    pt.CustomField2,
    pt.CustomField3,
    pt.CustomField4,
    pt.CustomField5

FROM dbo.PickTickets pt
    INNER JOIN dbo.Orders o ON pt.OrderId = o.Id
    LEFT JOIN dbo.OrderProcesses op ON o.OrderProcessId = op.Id
    LEFT JOIN pickTicketLineSummary pls ON pls.PickTicketId = pt.Id
    LEFT JOIN dbo.ShipmentDetails sd ON sd.Id = o.ShipmentDetailsId
    LEFT JOIN dbo.ShippingAddresses sa ON sa.Id = sd.ToAddressId
    LEFT JOIN dbo.CartTypes ct ON ct.Id = pt.CartTypeId
    LEFT JOIN dbo.Clients cl ON cl.Id = o.ClientId
    LEFT JOIN dbo.Facilities f ON pt.FacilityId = f.Id
    LEFT JOIN dbo.PickingProcesses pp ON pt.PickingProcessId = pp.Id
    LEFT JOIN pickTicketTags pttg ON pt.Id = pttg.PickTicketId
WHERE o.Type = 0                    -- SalesOrder
    AND o.Status IN (0)             -- Pending
    AND pt.Status IN (0)            -- Pending
    AND (op.PickMethod IN (0, 2) OR o.OrderProcessId IS NULL) -- None / Bulk
    AND pt.BatchId IS NULL
GO
");

            // Builds PickTicketBatchesView with one row per batch. OUTER APPLY keeps batches for
            // which dbo.fn_PickTicketBatchDetailsSummary returns no row, leaving its columns NULL.
            // COALESCE then shows Active as 0 and both totals as 0. A Zones value equal to
            // 'Unknown' is shown as 'All Unknown'. Batch status codes 0–3 get labels, and others
            // give NULL. The cart is an optional join on the batch's CartId. The view is created
            // under a name different from the one dropped.
            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[PickTicketBatchView]
GO

CREATE VIEW [dbo].[PickTicketBatchesView]
AS
SELECT
    -- Identity
    b.Id AS BatchId,
    b.[Name],
    b.Sequence,

    -- Status
    b.Status,
    CASE b.Status
        WHEN 0 THEN 'Pending'
        WHEN 1 THEN 'InProgress'
        WHEN 2 THEN 'Complete'
        WHEN 3 THEN 'OnHold'
    END AS BatchStatus,
    COALESCE(s.Active, 0) AS Active,

    -- Ownership
    s.FacilityIds,
    s.FacilityNames,

    -- Picking
    s.PickingProcessIds,
    s.PickMethods,
    s.DeviceName AS Device,
    c.Label AS Cart,
    s.CartType AS AssignedCartType,
    s.PackOneBatch,

    -- Counts
    COALESCE(s.PickTicketCount, 0) AS TotalPickTickets,
    COALESCE(s.PickTicketLineCount, 0) AS TotalLines,

    -- Line Summary
    s.ItemNumbers,
    s.ItemDescriptions,
    s.ItemCategories,
    CASE WHEN s.Zones = 'Unknown' THEN 'All Unknown' ELSE s.Zones END AS AllocationZones,

    -- Notes
    b.Notes,

    -- Audit
    b.CreatedDateTime

FROM dbo.PickTicketBatches b
    OUTER APPLY dbo.fn_PickTicketBatchDetailsSummary(b.Id) s
    LEFT JOIN dbo.Carts c ON b.CartId = c.Id
GO");

            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[PickTicketLineView]
GO

CREATE VIEW [dbo].[PickTicketLinesView]
AS
WITH assignedFulfillments AS (
    SELECT
        ptl.Id AS PickTicketLineId,
        ofl.LineNumber,
        ROW_NUMBER() OVER (
            PARTITION BY ptl.Id, ofl.OrderFulfillmentId
            ORDER BY ofs.OrderFulfillmentNumber
        ) AS seq_Fulfillment
    FROM dbo.PickTicketLines ptl
        LEFT JOIN dbo.OrderFulfillmentLines ofl ON ptl.Id = ofl.PickTicketLineId
        LEFT JOIN dbo.OrderFulfillments ofs ON ofl.OrderFulfillmentId = ofs.Id
),

fulfillmentsSummary AS (
    SELECT
        af.PickTicketLineId,
        STRING_AGG(CASE WHEN seq_Fulfillment = 1 THEN CAST(LineNumber AS VARCHAR(MAX)) END, ', ') AS AssignedFulfillments
    FROM assignedFulfillments af
    GROUP BY af.PickTicketLineId
),

orderFulfillmentLineCounts AS (
    SELECT ofl.PickTicketLineId, COUNT(*) AS OrderFulfillmentLineCount
    FROM dbo.OrderFulfillmentLines ofl
    GROUP BY ofl.PickTicketLineId
),

orderAssemblyLineCounts AS (
    SELECT oal.PickTicketLineId, COUNT(*) AS OrderAssemblyLineCount
    FROM dbo.OrderAssemblyLines oal
    GROUP BY oal.PickTicketLineId
),

pickSums AS (
    SELECT p.PickTicketLineId, SUM(p.Quantity) AS PickSum
    FROM dbo.Picks p
    GROUP BY p.PickTicketLineId
)

SELECT
    -- Identity
    ptl.Id AS PickTicketLineId,
    ptl.LineNumber,
    pt.PickTicketNumber,
    o.Id AS OrderId,

    -- Item
    im.ItemNumber,
    im.ItemDescription,

    -- Pick Location
    l.Id AS PickLocationId,
    l.Name AS PickLocationName,
    l.DisplayName AS PickLocationDisplayName,
    l.PickSequence,
    z.Name AS ZoneName,

    -- Status & Quantities
    ptl.PickStatus,
    ptl.PickActive,
    ptl.Quantity,
    COALESCE(ps.PickSum, 0) AS PickSum,
    ptl.HasOverflow,

    -- Picking Details
    ptl.PickedBy,
    ptl.PickingStartedUtc,
    ptl.PickingCompletedUtc,
    ptl.LastAllocationUtc,

    -- Batch & Cart
    ptb.Id AS BatchId,
    ptb.Name AS BatchName,
    c.Id AS CartId,
    c.Label AS CartLabel,
    ct.Name AS CartType,
    cc.CompartmentName,

    -- Lot, Serial & Bundle
    ls.Id AS LotId,
    ls.LotNumber,
    s.Id AS SerialId,
    s.SerialNumber,
    k.Id AS BundleId,
    k.KitNumber AS BundleNumber,
    k.KitDescription AS BundleDescription,

    -- Related Line Counts
    COALESCE(oflc.OrderFulfillmentLineCount, 0) AS OrderFulfillmentLineCount,
    COALESCE(oalc.OrderAssemblyLineCount, 0) AS OrderAssemblyLineCount,
    fs.AssignedFulfillments,

    -- Notes
    ptl.Notes

FROM dbo.PickTicketLines ptl
    JOIN dbo.PickTickets pt ON ptl.PickTicketId = pt.Id
    JOIN dbo.Orders o ON pt.OrderId = o.Id
    LEFT JOIN dbo.ItemMasters im ON ptl.TargetItemMasterId = im.Id
    LEFT JOIN dbo.Locations l ON ptl.PickLocationId = l.Id
    LEFT JOIN dbo.Zones z ON l.ZoneId = z.Id
    LEFT JOIN dbo.PickTicketBatches ptb ON ptb.Id = pt.BatchId
    LEFT JOIN dbo.Carts c ON ptl.CurrentCartId = c.Id
    LEFT JOIN dbo.CartTypes ct ON ct.Id = pt.CartTypeId
    LEFT JOIN dbo.CartCompartments cc ON cc.Id = pt.CartCompartmentId
    LEFT JOIN dbo.Serials s ON ptl.SerialId = s.Id
    LEFT JOIN dbo.Lots ls ON ptl.LotId = ls.Id
    LEFT JOIN dbo.Kits k ON ptl.BundleId = k.Id
    LEFT JOIN fulfillmentsSummary fs ON ptl.Id = fs.PickTicketLineId
    LEFT JOIN orderFulfillmentLineCounts oflc ON oflc.PickTicketLineId = ptl.Id
    LEFT JOIN orderAssemblyLineCounts oalc ON oalc.PickTicketLineId = ptl.Id
    LEFT JOIN pickSums ps ON ps.PickTicketLineId = ptl.Id
GO");

            // Builds PickTicketsView for tickets of any status. Lines not in PickStatus 2, 3 or 4
            // get a zone label: 'Unknown' for a location named 'UNKNOWN', 'Not Allocated' with no
            // location, 'No Zone' for a location without a zone, else the zone name. Other lines
            // give NULL and are left out of the list. Sort keys '001', '002', '003' order Not
            // Allocated, Unknown, No Zone among themselves. The ordered zone list is built in its
            // own CTE and joined in. PickActive is cast to int and summed, so one active line
            // marks the whole ticket active.
            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[PickTicketSummaryView]
GO

CREATE VIEW [dbo].[PickTicketsView]
AS
WITH rowDetails AS (
    SELECT
        ptl.PickTicketId,
        ptl.TargetItemMasterId,
        d.Name AS DeviceName,
        ROW_NUMBER() OVER (
            PARTITION BY ptl.PickTicketId, ptl.DeviceId
            ORDER BY d.Name
        ) AS seq_Device,
        c.Label AS CartName,
        ROW_NUMBER() OVER (
            PARTITION BY ptl.PickTicketId, ptl.CurrentCartId
            ORDER BY c.Label
        ) AS seq_Cart,
        m.Category AS ItemCategory,
        ROW_NUMBER() OVER (
            PARTITION BY ptl.PickTicketId, m.Category
            ORDER BY m.Category
        ) AS seq_ItemCategories,
        m.ItemNumber,
        m.ItemDescription,
        ROW_NUMBER() OVER (
            PARTITION BY ptl.PickTicketId, ptl.TargetItemMasterId
            ORDER BY m.ItemNumber
        ) AS seq_Items,
        CASE
            WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN
                CASE
                    WHEN l.Name = 'UNKNOWN' THEN 'Unknown'
                    WHEN l.Name IS NULL THEN 'Not Allocated'
                    WHEN z.Name IS NULL THEN 'No Zone'
                    ELSE z.Name
                END
            ELSE NULL
        END AS ZoneName,
        CASE
            WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN
                CASE
                    WHEN l.Name = 'UNKNOWN' THEN '002'
                    WHEN l.Name IS NULL THEN '001'
                    WHEN z.Name IS NULL THEN '003'
                    ELSE z.Name
                END
            ELSE NULL
        END AS ZoneNameSort,
        ROW_NUMBER() OVER (
            PARTITION BY
                ptl.PickTicketId,
                CASE
                    WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN
                        CASE
                            WHEN l.Name = 'UNKNOWN' THEN 'Unknown'
                            WHEN l.Name IS NULL THEN 'Not Allocated'
                            WHEN z.Name IS NULL THEN 'No Zone'
                            ELSE z.Name
                        END
                    ELSE NULL
                END
            ORDER BY
                CASE
                    WHEN l.Name = 'UNKNOWN' THEN '002'
                    WHEN l.Name IS NULL THEN '001'
                    WHEN z.Name IS NULL THEN '003'
                    ELSE z.Name
                END
        ) AS seq_Zones,
        CAST(ptl.PickActive AS INT) AS PickActive,
        ptl.Quantity
    FROM dbo.PickTicketLines ptl
        LEFT JOIN dbo.ItemMasters m ON ptl.TargetItemMasterId = m.Id
        LEFT JOIN dbo.Devices d ON ptl.DeviceId = d.Id
        LEFT JOIN dbo.Carts c ON ptl.CurrentCartId = c.Id
        LEFT JOIN dbo.Locations l ON ptl.PickLocationId = l.Id
        LEFT JOIN dbo.Zones z ON l.ZoneId = z.Id
),

allocatedZone AS (
    SELECT
        PickTicketId,
        STRING_AGG(CASE WHEN seq_Zones = 1 THEN CAST(ZoneName AS VARCHAR(MAX)) END, ', ')
            WITHIN GROUP (ORDER BY ZoneNameSort) AS AllocatedZones
    FROM rowDetails
    GROUP BY PickTicketId
),

rowSummary AS (
    SELECT
        rd.PickTicketId,
        STRING_AGG(CASE WHEN seq_Device = 1 THEN CAST(DeviceName AS VARCHAR(MAX)) END, ', ') AS DeviceNames,
        STRING_AGG(CASE WHEN seq_Cart = 1 THEN CAST(CartName AS VARCHAR(MAX)) END, ', ') AS CartNames,
        STRING_AGG(CASE WHEN seq_Items = 1 THEN CAST(ItemNumber AS VARCHAR(MAX)) END, ', ') AS ItemNumbers,
        STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CAST(ItemCategory AS VARCHAR(MAX)) END, ', ') AS ItemCategories,
        CASE WHEN az.AllocatedZones = 'UNKNOWN' THEN 'All Unknown' ELSE az.AllocatedZones END AS AllocatedZones,
        CASE WHEN SUM(PickActive) >= 1 THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS PickActive,
        SUM(Quantity) AS Quantity,
        COUNT(*) AS Lines,
        CASE WHEN COUNT(DISTINCT TargetItemMasterId) > 1 THEN '(Multiple)' ELSE MIN(ItemDescription) END AS ItemDescriptions
    FROM rowDetails rd
        JOIN allocatedZone az ON rd.PickTicketId = az.PickTicketId
    GROUP BY rd.PickTicketId, az.AllocatedZones
),

pickTicketTags AS (
    SELECT
        ptt.PickTicketId,
        STRING_AGG(CAST(t.Value AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY t.Value) AS Tags
    FROM dbo.PickTicketTags ptt
        INNER JOIN dbo.Tags t ON t.Id = ptt.TagId
    GROUP BY ptt.PickTicketId
)

SELECT
    -- Identity
    pt.Id,
    pt.PickTicketNumber,
    pt.Sequence,
    o.Id AS OrderId,
    o.OrderNumber,
    o.Barcode,

    -- Status
    pt.Status,
    CASE pt.Status
        WHEN 0 THEN 'Pending'
        WHEN 1 THEN 'InProgress'
        WHEN 2 THEN 'Complete'
        WHEN 3 THEN 'OnHold'
    END AS PickTicketStatus,
    CAST(COALESCE(rs.PickActive, 0) AS BIT) AS PickActive,
    pt.ShortageResidue,

    -- Ownership
    cl.Id AS ClientId,
    cl.ClientName AS Client,
    f.Id AS FacilityId,
    f.Name AS FacilityName,

    -- Picking Process
    pp.Name AS PickingProcessName,
    pp.PickMethod,

    -- Batch & Cart
    pt.BatchId,
    ptb.Name AS BatchName,
    ct.Name AS CartType,
    cc.CompartmentName,

    -- Line Summary
    COALESCE(rs.Lines, 0) AS Lines,
    COALESCE(rs.Quantity, 0) AS Quantity,
    rs.ItemNumbers,
    rs.ItemDescriptions,
    rs.ItemCategories,
    rs.AllocatedZones,
    rs.DeviceNames,
    rs.CartNames,

    -- Tags
    pttg.Tags,

    -- Notes
    pt.Notes,

    -- Audit
    pt.CreatedDateTime,
    pt.InProgressUtc,
    pt.CompletedUtc,
    pt.UpdatedDateTime,
    pt.UpdatedBy,

    -- Custom Fields
    pt.CustomField1,
    pt.CustomField2,
    pt.CustomField3,
    pt.CustomField4,
    pt.CustomField5

FROM dbo.PickTickets pt
    JOIN dbo.Orders o ON pt.OrderId = o.Id
    LEFT JOIN dbo.PickingProcesses pp ON pt.PickingProcessId = pp.Id
    LEFT JOIN dbo.Facilities f ON pt.FacilityId = f.Id
    LEFT JOIN rowSummary rs ON rs.PickTicketId = pt.Id
    LEFT JOIN dbo.PickTicketBatches ptb ON ptb.Id = pt.BatchId
    LEFT JOIN dbo.CartTypes ct ON ct.Id = pt.CartTypeId
    LEFT JOIN dbo.CartCompartments cc ON cc.Id = pt.CartCompartmentId
    LEFT JOIN dbo.Clients cl ON cl.Id = o.ClientId
    LEFT JOIN pickTicketTags pttg ON pt.Id = pttg.PickTicketId
GO");

            // Builds SalesOrdersView with one row per order of Type 0. lineSummary counts order
            // lines and distinct items. Cube and weight are per-unit values times line quantity,
            // with missing values counted as 0: 4 units of 0.5 cube plus 2 of 1.0 gives 4.0. Item
            // numbers and categories are listed once each through the ROW_NUMBER = 1 filter.
            // ItemDescriptions becomes "(Multiple)" when more than one distinct item is present.
            // Orders without lines get 0 totals and NULL lists. Tags are sorted alphabetically.
            migrationBuilder.Sql(@"
DROP VIEW IF EXISTS [dbo].[SalesOrderView]
GO

CREATE VIEW [dbo].[SalesOrdersView]
AS
WITH rowDetails AS (
    SELECT
        ol.OrderId,
        ol.TargetItemMasterId AS ItemMasterId,
        m.ItemNumber,
        m.ItemDescription,
        m.Category AS ItemCategory,
        ROW_NUMBER() OVER (
            PARTITION BY ol.OrderId, ol.TargetItemMasterId
            ORDER BY m.ItemNumber
        ) AS seq_Items,
        ROW_NUMBER() OVER (
            PARTITION BY ol.OrderId, m.Category
            ORDER BY m.Category
        ) AS seq_ItemCategories,
        ol.Quantity,
        ol.Quantity * COALESCE(m.ItemCube, 0) AS ItemCube,
        ol.Quantity * COALESCE(m.ItemWeight, 0) AS ItemWeight
    FROM dbo.OrderLines ol
        LEFT JOIN dbo.ItemMasters m ON ol.TargetItemMasterId = m.Id
),

lineSummary AS (
    SELECT
        OrderId,
        COUNT(*) AS TotalLines,
        COUNT(DISTINCT ItemMasterId) AS ItemCount,
        SUM(Quantity) AS TotalQuantity,
        SUM(ItemCube) AS TotalCube,
        SUM(ItemWeight) AS TotalWeight,
        STRING_AGG(CASE WHEN seq_Items = 1 THEN CAST(ItemNumber AS VARCHAR(MAX)) END, ', ') AS ItemNumbers,
        CASE WHEN COUNT(DISTINCT ItemMasterId) > 1 THEN '(Multiple)' ELSE MIN(ItemDescription) END AS ItemDescriptions,
        STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CAST(ItemCategory AS VARCHAR(MAX)) END, ', ') AS ItemCategories
    FROM rowDetails
    GROUP BY OrderId
),

orderTags AS (
    SELECT
        ot.OrderId,
        STRING_AGG(CAST(t.Value AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY t.Value) AS Tags
    FROM dbo.OrderTags ot
        INNER JOIN dbo.Tags t ON t.Id = ot.TagId
    GROUP BY ot.OrderId
)

SELECT
    -- Identity
    o.Id AS OrderId,
    o.OrderNumber,
    o.Sequence,
    o.Barcode,
    o.ClientOrderNumber,

    -- Status
    o.Status,
    CASE o.Status
        WHEN 0 THEN 'Pending'
        WHEN 1 THEN 'InProgress'
        WHEN 2 THEN 'Complete'
        WHEN 3 THEN 'OnHold'
    END AS OrderStatus,

    -- Ownership
    cl.ClientName AS Client,
    o.ExternalSystem,
    o.SalesChannel,
    o.Brand,

    -- Order Process
    op.Id AS OrderProcessId,
    op.Name AS OrderProcessName,

    -- Line Summary
    COALESCE(ls.TotalLines, 0) AS TotalLines,
    COALESCE(ls.ItemCount, 0) AS ItemCount,
    COALESCE(ls.TotalQuantity, 0) AS TotalQuantity,
    COALESCE(ls.TotalCube, 0) AS TotalCube,
    COALESCE(ls.TotalWeight, 0) AS TotalWeight,
    ls.ItemNumbers,
    ls.ItemDescriptions,
    ls.ItemCategories,

    -- Shipping
    sd.ShipmentType,
    sd.ShipMethod,
    sd.ShippingService,
    sd.ShippingCarrier,
    sd.BOLNumber,
    sd.ProNumber,

    -- Ship-To Address
    sa.Addressee AS ToName,
    sa.Phone AS ToPhone,
    sa.Street1 AS ToAddress,
    sa.City AS ToCity,
    sa.State AS ToState,
    sa.PostalCode AS ToZip,
    sa.Country AS ToCountry,
    sa.ValidationStatus,
    sa.ValidationMessage,

    -- Tags
    otg.Tags,

    -- Notes
    o.Notes,

    -- Audit
    o.PlacedUtc,
    o.ShipByUtc,
    o.CompletedUtc,
    o.CreatedDateTime,
    o.UpdatedDateTime,
    o.UpdatedBy,

    -- Custom Fields
    o.CustomField1,
    o.CustomField2,
    o.CustomField3,
    o.CustomField4,
    o.CustomField5

FROM dbo.Orders o
    LEFT JOIN lineSummary ls ON o.Id = ls.OrderId
    LEFT JOIN dbo.OrderProcesses op ON o.OrderProcessId = op.Id
    LEFT JOIN dbo.ShipmentDetails sd ON o.ShipmentDetailsId = sd.Id
    LEFT JOIN dbo.ShippingAddresses sa ON sd.ToAddressId = sa.Id
    LEFT JOIN dbo.Clients cl ON cl.Id = o.ClientId
    LEFT JOIN orderTags otg ON o.Id = otg.OrderId
WHERE o.Type = 0                    -- SalesOrder
GO");
        }
    }
}
