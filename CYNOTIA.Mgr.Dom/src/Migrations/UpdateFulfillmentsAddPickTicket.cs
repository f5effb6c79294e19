/*
 * Replaces the SQL Server view PickTicketsView through raw SQL. The view returns one row per pick
 * ticket with its order, client, facility, picking process, batch, cart and tag data, plus a
 * summary built from its pick ticket lines. Up and Down each drop the view and recreate it in
 * full, so whichever method ran last decides the definition the database holds. Each script puts
 * GO between the drop and the create because SQL Server requires CREATE VIEW to start its own
 * batch.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Text.Json;
using CYNOTIA.Mgr.Dom;

namespace CYNOTIA.Mgr.Dom.Migrations;

/// <summary>
/// Adds the OrderType column to the PickTicketsView.
/// </summary>
/// <inheritdoc />
[DbContext(typeof(ManagerContext))]
[Migration("20260423194041_UpdateFulfillmentsAddPickTicket")]
public partial class UpdateFulfillmentsAddPickTicket : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // In rowDetails each ROW_NUMBER gives 1 to one line per ticket for each distinct device,
        // cart, category, item or zone. The STRING_AGG calls keep only those rows and skip the
        // NULLs that CASE yields for the rest, so each value is listed once. Lines with PickStatus
        // 2, 3 or 4 get a NULL zone and drop out of AllocatedZones. For example, lines in zone A,
        // zone A and no location give 'Not Allocated, A' when '001' sorts before 'A'. A Type other
        // than 0, 1 or 2 leaves OrderType NULL.
        migrationBuilder.Sql(
            """

            DROP VIEW IF EXISTS [dbo].[PickTicketsView]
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
                CASE o.Type
                    WHEN 0 THEN 'SalesOrder'
                    WHEN 1 THEN 'TransferOrder'
                    WHEN 2 THEN 'WorkOrder'
                END AS OrderType,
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
            GO
"""
        );
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.Sql(
            """

            DROP VIEW IF EXISTS [dbo].[PickTicketsView]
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
            GO
"""
        );
    }
}
