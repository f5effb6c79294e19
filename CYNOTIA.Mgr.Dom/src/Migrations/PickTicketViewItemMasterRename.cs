/*
 * Recreates the PickTicketsView SQL view as an Entity Framework Core migration bound to
 * ManagerContext, so that each pick ticket reads as one row with its order, ownership, batch, tag
 * and line-summary data. Up drops any existing view and builds a new one from four chained CTEs:
 * per-line details, the ticket's zone list, per-ticket aggregates over its lines, and the ticket's
 * tags. Down removes the view and does not rebuild any earlier definition, so after a rollback no
 * PickTicketsView exists.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260522173628_PickTicketViewItemMasterRename")]
    public partial class PickTicketViewItemMasterRename : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[PickTicketsView]
            GO

            CREATE VIEW [dbo].[PickTicketsView]
            AS
            WITH rowDetails AS (
                SELECT
                    ptl.PickTicketId,
                    ptl.ItemMasterId,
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
                        PARTITION BY ptl.PickTicketId, ptl.ItemMasterId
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
                    LEFT JOIN dbo.ItemMasters m ON ptl.ItemMasterId = m.Id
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
                    CASE WHEN COUNT(DISTINCT ItemMasterId) > 1 THEN '(Multiple)' ELSE MIN(ItemDescription) END AS ItemDescriptions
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
                CASE o.[Type]
                    WHEN 0 THEN 'SalesOrder'
                    WHEN 1 THEN 'TransferOrder'
                    WHEN 2 THEN 'WorkOrder'
                END AS OrderType,
                o.Barcode,

                -- Status
                pt.Status,
                CASE pt.Status
                    WHEN 0 THEN 'Available'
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
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS lets the rollback run even when the view is already gone. After this,
            // nothing that queries PickTicketsView will work until the migration is applied again.
            migrationBuilder.Sql(@"DROP VIEW IF EXISTS [dbo].[PickTicketsView]");
        }
    }
}
