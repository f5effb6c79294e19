/*
 * Reverts the migration by restoring two batch grid views: PickTicketBatchesView over pick-ticket
 * batches, and BatchView over order batches. Each view gets its summary columns from an inline
 * table function, called once per batch through OUTER APPLY. Each of the two Sql calls drops its
 * view, creates or alters its function, and then creates the view again, with GO between the
 * statements. The function has to exist before CREATE VIEW runs, because the view refers to it.
 * The two scripts touch separate objects, so neither depends on the other having run.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class BatchGridsPickProgressAndBooleanFilterFields : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // fn_PickTicketBatchDetailsSummary returns one row per cart type in the batch. A batch
            // whose lines carry two cart types therefore appears twice in the view. Every seq_
            // partition includes the batch and cart type, which matches the final GROUP BY, so
            // each device, zone, facility, method, process, item and category is listed once per
            // row. Lines with pick status 2, 3 or 4 get a NULL device and zone, so those lines
            // drop out of both lists. A line with no device shows as 'Unassigned'. Active is 1
            // when any line in the group has PickActive set.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[PickTicketBatchesView]
            GO

            CREATE OR ALTER FUNCTION [dbo].[fn_PickTicketBatchDetailsSummary](@batchId AS UniqueIdentifier)
            RETURNS TABLE
            AS
            RETURN (
                WITH
                rowDetails AS (
                    SELECT
                        ptl.PickTicketId,
                        pt.BatchId,
                        ct.Name AS CartType,
                        CASE WHEN ptl.PickStatus NOT IN (2,3,4) THEN COALESCE(d.Name, 'Unassigned') ELSE NULL END AS DeviceName,
                        ROW_NUMBER() OVER (PARTITION BY pt.BatchId, ct.Name, CASE WHEN ptl.PickStatus NOT IN (2,3,4) THEN ptl.DeviceId ELSE NULL END ORDER BY COALESCE(d.Name, 'Unassigned')) AS seq_Device,
                        CASE WHEN ptl.PickStatus NOT IN (2,3,4) THEN
                                CASE WHEN zl.Name = 'UNKNOWN' THEN 'Unknown'
                                    WHEN zl.Name IS NULL THEN 'Not Allocated'
                                    WHEN zz.Name IS NULL THEN 'No Zone'
                                    ELSE zz.Name END
                                ELSE NULL END AS ZoneName,
                        CASE WHEN ptl.PickStatus NOT IN (2,3,4) THEN
                                CASE WHEN zl.Name = 'UNKNOWN' THEN '002'
                                    WHEN zl.Name IS NULL THEN '001'
                                    WHEN zz.Name IS NULL THEN '003'
                                    ELSE zz.Name END
                                ELSE NULL END AS ZoneNameSort,
                        ROW_NUMBER() OVER (PARTITION BY pt.BatchId, ct.Name, CASE WHEN ptl.PickStatus NOT IN (2,3,4) THEN
                                                                                CASE WHEN zl.Name = 'UNKNOWN' THEN 'Unknown'
                                                                                    WHEN zl.Name IS NULL THEN 'Not Allocated'
                                                                                    WHEN zz.Name IS NULL THEN 'No Zone'
                                                                                    ELSE zz.Name END
                                                                                ELSE NULL END
                                                    ORDER BY CASE WHEN zl.Name = 'UNKNOWN' THEN '002'
                                                                WHEN zl.Name IS NULL THEN '001'
                                                                WHEN zz.Name IS NULL THEN '003'
                                                                ELSE zz.Name END) AS seq_Zone,
                        CAST(ptl.PickActive AS INT) AS pickActive,
                        f.Id AS FacilityId,
                        ROW_NUMBER() OVER (
                            PARTITION BY pt.BatchId, ct.Name, f.Id
                            ORDER BY f.Id
                        ) AS seq_FacilityId,
                        f.Name AS FacilityName,
                        pp.PickMethod,
                        ROW_NUMBER() OVER (
                            PARTITION BY pt.BatchId, ct.Name, pp.PickMethod
                            ORDER BY pp.PickMethod
                        ) AS seq_PickMethod,
                        pp.Id AS PickingProcessId,
                        ROW_NUMBER() OVER (
                            PARTITION BY pt.BatchId, ct.Name, pp.Id
                            ORDER BY pp.Id
                        ) AS seq_PickingProcessId,
                        im.Category,
                        ROW_NUMBER() OVER (
                            PARTITION BY pt.BatchId, ct.Name, im.Category
                            ORDER BY im.Category
                        ) AS seq_ItemCategory,
                        im.Id AS ItemMasterId,
                        im.ItemNumber,
                        ROW_NUMBER() OVER (
                            PARTITION BY pt.BatchId, ct.Name, im.Id
                            ORDER BY im.ItemNumber
                        ) AS seq_ItemNumber,
                        im.ItemDescription
                    FROM dbo.PickTicketLines ptl
                        JOIN dbo.PickTickets pt ON ptl.PickTicketId = pt.Id
                        LEFT JOIN dbo.PickingProcesses pp ON pt.PickingProcessId = pp.Id
                        LEFT JOIN dbo.Devices d ON ptl.DeviceId = d.Id
                        LEFT JOIN dbo.Locations zl ON ptl.PickLocationId = zl.Id
                        LEFT JOIN dbo.Zones zz ON zl.ZoneId = zz.Id
                        LEFT JOIN dbo.CartTypes ct ON pt.CartTypeId = ct.Id
                        LEFT JOIN dbo.Facilities f ON pt.FacilityId = f.Id
                        LEFT JOIN dbo.ItemMasters im ON ptl.ItemMasterId = im.Id
                    WHERE pt.BatchId = @batchId
                ),

                pickTicketItemCount AS (
                    SELECT
                        BatchId,
                        PickTicketId,
                        COUNT(DISTINCT ItemMasterId) AS ItemCount,
                        CASE WHEN MIN(PickMethod) = 2 AND MAX(PickMethod) = 2 THEN 1 ELSE 0 END AS AllBulk
                    FROM rowDetails
                    GROUP BY BatchId, PickTicketId
                ),

                packOneBatch AS (
                    SELECT
                        BatchId,
                        CASE WHEN MAX(ItemCount) = 1 AND MIN(AllBulk) = 1 THEN 1 ELSE 0 END AS PackOneBatch
                    FROM pickTicketItemCount
                    GROUP BY BatchId
                )

                SELECT
                    rd.BatchId,
                    CartType,
                    COUNT(DISTINCT rd.PickTicketId) AS PickTicketCount,
                    COUNT(*) AS PickTicketLineCount,
                    STRING_AGG(CASE WHEN seq_Device = 1 THEN DeviceName END, ', ') AS DeviceName,
                    STRING_AGG(CASE WHEN seq_Zone = 1 THEN ZoneName END, ', ') WITHIN GROUP (ORDER BY ZoneNameSort) AS Zones,
                    STRING_AGG(CASE WHEN seq_FacilityId = 1 THEN FacilityName END, ', ') AS FacilityNames,
                    STRING_AGG(CASE WHEN seq_FacilityId = 1 THEN CONVERT(VARCHAR(MAX), FacilityId) END, ', ') AS FacilityIds,
                    STRING_AGG(CASE WHEN seq_PickMethod = 1 THEN CASE PickMethod
                                                                      WHEN 0 THEN 'None'
                                                                      WHEN 1 THEN 'Single'
                                                                      WHEN 2 THEN 'Bulk'
                                                                      WHEN 3 THEN 'Compartments'
                                                                  END
                                                               END, ', ') AS PickMethods,
                    STRING_AGG(CASE WHEN seq_PickingProcessId = 1 THEN CONVERT(VARCHAR(MAX), PickingProcessId) END, ', ') AS PickingProcessIds,
                    STRING_AGG(CASE WHEN seq_ItemNumber = 1 THEN CONVERT(VARCHAR(MAX), ItemNumber) END, ', ') AS ItemNumbers,
                    STRING_AGG(CASE WHEN seq_ItemCategory = 1 THEN CONVERT(VARCHAR(MAX), Category) END, ', ') AS ItemCategories,
                    CASE WHEN COUNT(DISTINCT ItemMasterId) > 1 THEN '(Multiple)' ELSE MIN(ItemDescription) END AS ItemDescriptions,
                    CASE WHEN SUM(PickActive) > 0 THEN 1 ELSE 0 END AS Active,
                    MAX(pob.PackOneBatch) AS PackOneBatch
                FROM rowDetails rd
                    JOIN packOneBatch pob ON rd.BatchId = pob.BatchId
                GROUP BY rd.BatchId, CartType
            )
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
                    WHEN 0 THEN 'Available'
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

            // fn_BatchDetailsSummary builds one row per order line of every order whose BatchId
            // matches, then groups those rows by cart type. Device and zone are NULL for lines
            // with status 2 or 3. OrderCount counts distinct orders in the group, and LineCount
            // counts all of its lines. PackedVerified is 1 only when every line's order has
            // IsPackedOrVerified set, because MIN takes the lowest value. For example, orders
            // flagged 1, 1 and 0 give 0. BatchView fills AssignedTo with the cell pick group name
            // when there is one, and otherwise with the cart type. It also maps Status and
            // BatchType codes to names, and coalesces the totals to 0 for batches with no lines.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS dbo.BatchView
            GO

            CREATE OR ALTER FUNCTION [dbo].[fn_BatchDetailsSummary](@batchId as Int)
            RETURNS TABLE
            AS
            RETURN (
                WITH rowDetails as (
                    SELECT o.OrderHeaderId
                        ,h.BatchId
                        ,ct.Name as CartType
                        ,CASE WHEN o.Status NOT IN (2,3) THEN Coalesce(d.Name,'Unassigned') ELSE NULL END as DeviceName
                        ,row_number() OVER (PARTITION BY h.BatchId, CASE WHEN o.Status NOT IN (2,3) THEN o.DeviceId ELSE NULL END ORDER BY Coalesce(d.Name,'Unassigned') ) as seq_Device
                        , CASE WHEN o.Status NOT IN (2,3) THEN
                                CASE WHEN zl.Name = 'UNKNOWN' THEN 'Unknown'
                                    WHEN zl.Name IS NULL THEN 'Not Allocated'
                                    WHEN zz.Name IS NULL THEN 'No Zone'
                                    ELSE zz.Name END
                                ELSE NULL END as ZoneName
                        ,CASE WHEN o.Status NOT IN (2,3) THEN
                                CASE WHEN zl.Name = 'UNKNOWN' THEN '002' --Unknown
                                    WHEN zl.Name IS NULL THEN '001' --Not Alloated
                                    WHEN zz.Name IS NULL THEN '003'-- No Zone
                                    ELSE zz.Name END
                                ELSE NULL END as ZoneNameSort
                        ,row_number() OVER (PARTITION BY h.BatchId,  CASE WHEN o.Status NOT IN (2,3) THEN
                                                                                CASE WHEN zl.Name = 'UNKNOWN' THEN 'Unknown'
                                                                                    WHEN zl.Name IS NULL THEN 'Not Allocated'
                                                                                    WHEN zz.Name IS NULL THEN 'No Zone'
                                                                                    ELSE zz.Name END
                                                                                ELSE NULL END
                                                    ORDER BY CASE WHEN zl.Name = 'UNKNOWN' THEN '002' --Unknown
                                                                WHEN zl.Name IS NULL THEN '001' --Not Alloated
                                                                WHEN zz.Name IS NULL THEN '003'-- No Zone
                                                                ELSE zz.Name END)
                                as seq_Zone
                        ,CAST(o.PICKACTIVE AS int) as pickActive
                        ,CAST(h.IsPackedOrVerified AS INT) as isPackedOrVerified
                    FROM dbo.OrderDetails o
                        INNER JOIN dbo.OrderHeaders h ON o.OrderHeaderId = h.Id
                        LEFT JOIN dbo.Devices d ON o.DeviceId = d.Id
                        LEFT JOIN dbo.Locations zl ON o.PickLocationId = zl.Id
                        LEFT JOIN dbo.Zones zz ON zl.ZoneId = zz.Id
                        LEFT JOIN dbo.CartTypes ct ON h.CartTypeId = ct.Id
                    WHERE h.BatchId = @batchId
                )
                SELECT BatchId
                    ,CartType
                    ,Count(DISTINCT orderHeaderId) as OrderCount
                    ,Count(*) as LineCount
                    ,STRING_AGG(CASE WHEN seq_Device = 1 THEN DeviceName END,', ') as DeviceName
                    ,STRING_AGG(CASE WHEN seq_Zone = 1 THEN ZoneName END,', ') WITHIN GROUP (ORDER BY ZoneNameSort) as Zones
                    ,CASE WHEN Sum(PickActive) > 0 THEN 1 ELSE 0 END as Active
                    ,CASE WHEN Min(IsPackedOrVerified) = 1 THEN 1 ELSE 0 END as PackedVerified
                FROM rowDetails
                GROUP BY BatchId, CartType
            )
            GO

            CREATE VIEW dbo.BatchView
            AS
            SELECT b.Id
                ,b.[Name]
                ,CASE b.Status WHEN 0 THEN 'Available'
                            WHEN 1 THEN 'InProcess'
                            WHEN 2 THEN 'Closed'
                            WHEN 3 THEN 'Hold'
                    END as [Status]
                ,b.CreateDateTime
                ,Coalesce(s.Active,0) as Active
                ,s.DeviceName as Device
                ,b.Sequence
                ,Coalesce(s.orderCount,0) as TotalOrders
                ,Coalesce(s.lineCount,0) as TotalLines
                ,Coalesce(s.PackedVerified,0) as PackedVerified
                ,c.Label as Cart
                ,COALESCE(cg.Name,s.CartType) as AssignedTo
                ,CASE WHEN s.Zones = 'Unknown' THEN 'All Unknown' ELSE s.Zones END as AllocationZones
                ,a.Name as Area
                ,CASE b.BatchType WHEN 0 THEN 'Standard'
                                WHEN 1 THEN 'PackOne'
                                when 2 THEN 'CellPick'
                            END as BatchType
                ,b.Notes
            FROM dbo.Batches b
                OUTER APPLY dbo.fn_BatchDetailsSummary(b.Id) s
                LEFT JOIN dbo.Areas a ON b.AreaId = a.Id
                LEFT JOIN dbo.Carts c ON b.CartId = c.Id
                LEFT JOIN dbo.CellPickGroups cg ON b.CellGroupId = cg.Id
            GO");
        }
    }
}
