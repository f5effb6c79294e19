/*
 * Rebuilds two SQL Server views, AllOrderManagerView and BatchBuildView, so that their integration
 * status columns come from a join on dbo.IntegrationStatuses. Up and Down each run one raw SQL
 * block per view. Each block drops the view if it exists and then creates it again, so either
 * direction works whether or not the view is already there. Down repeats the Up definitions
 * exactly, except that both views join dbo.IntegrationStatus. EF Core runs Up when the database
 * moves forward past this migration and Down when it is reverted below it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20240531155839_IntegrationStatusFixForSqlViews")]
    public partial class IntegrationStatusFixForSqlViews : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The GO line splits this text into two batches, which EF Core's SQL Server provider
            // runs one after the other; CREATE VIEW must be the first statement in its batch, so
            // removing GO makes the create fail. OUTER APPLY keeps orders for which
            // fn_OrderDetailsSummary returns no row. The COALESCE calls then turn a missing Lines
            // or Quantity into 0 and a missing PickActive into a false bit. IntegrationStatusId
            // and IntegrationStatus are reached only through ShippingInfos, so an order with no
            // matching ShippingInfoId gets null in both, as well as in every shp column.
            // PutawayZone is the constant 0 on every row.
            migrationBuilder.Sql(
                @"
            DROP VIEW IF EXISTS dbo.AllOrderManagerView
            GO

            CREATE VIEW [dbo].[AllOrderManagerView]
            AS
            SELECT OH.Id
                , OH.OrderNumber
                , od.AllocatedZones AS Allocated
                , OH.Sequence
                , OH.OrderStatus
                , OH.IsPackedOrVerified
                , od.DeviceName
                , od.CartName
                , CAST(COALESCE(od.PickActive,0) AS BIT) AS PickActive
                , OH.ShipByDateTime
                , OH.CustomerName
	            , OH.CustomerNumber
                , OH.CreateDateTime
                , OH.OrderPickMethod
                , Coalesce(od.Lines,0) as LINES
                , Coalesce(od.Quantity,0) as QUANTITY
                , Z.Name AS ZONE
                , OH.Notes
	            , OH.InternalNotes
	            , OH.Barcode
	            , OH.SalesChannel
	            , OH.ECommerceShop
                , od.ItemNumbers AS ITEM
                , od.ItemDescriptions AS ItemDescription
                , OH.CompletedDateTime
                , OH.CustomField1
                , OH.CustomField2
                , OH.CustomField3
                , OH.CustomField4
                , OH.CustomField5
	            , intstat.Id AS IntegrationStatusId
	            , intstat.Name AS IntegrationStatus
	            , shp.IntegrationMessage
	            , shp.ShipmentType
	            , shp.AddressValidationStatus
	            , shp.AddressValidationMessage
                , shp.ShipMethod
	            , shp.ShippingService
                , shp.BOLNumber
                , shp.Street1 AS CustomerAddress
                , shp.City AS CustomerCity
                , shp.Country AS CustomerCountry
                , shp.State AS CustomerState
                , shp.PostalCode AS CustomerZip
                , shp.ProNumber
                , shp.ShippingCarrier
                , A.Name AS Area
                , 0 AS PutawayZone
                , BH.Name AS BatchName
                , OH.BatchId
                , CT.Name AS CartType
                , CC.CompartmentName
                , CL.Id AS ClientId
                , CL.ClientName AS Client
            FROM dbo.OrderHeaders AS OH 
                OUTER APPLY dbo.fn_OrderDetailsSummary(OH.Id) od
                LEFT OUTER JOIN dbo.Areas AS A ON A.Id = OH.AreaId 
                LEFT OUTER JOIN dbo.Zones AS Z ON Z.Id = OH.ZoneId 
                LEFT OUTER JOIN dbo.Batches AS BH ON BH.Id = OH.BatchId 
                LEFT OUTER JOIN dbo.CartTypes AS CT ON CT.Id = OH.CartTypeId 
                LEFT OUTER JOIN dbo.CartCompartments AS CC ON CC.Id = OH.CartCompartmentId 
                LEFT OUTER JOIN dbo.ShippingInfos AS shp ON shp.Id = OH.ShippingInfoId
	            LEFT OUTER JOIN dbo.IntegrationStatuses AS intstat ON intstat.Id = shp.IntegrationStatusId
                LEFT OUTER JOIN dbo.Clients AS CL ON CL.Id = OH.ClientId
            ");

            // Lists orders that are not yet batched. Only rows with OrderStatus 0, OrderPickMethod
            // 0 or 2 and a null BatchId pass the WHERE clause. RowNumber is assigned after that
            // filter, ordered by ShipByDateTime and then DateTimeRecordEntered. For example, the
            // filtered order with the earliest ship-by time gets 1, and if two orders share that
            // time, the one entered first gets the lower number. PackOneEligibility is 1 only when
            // ItemCount is exactly 1, so a null ItemCount yields 0. CellPickEligibility is 1
            // whenever CellGroups is not null. AssignedTo prefers the cell pick group name: an
            // order with both a cell group and a cart type shows the group name, and one with only
            // a cart type shows the cart type name.
            migrationBuilder.Sql(
                @"
            DROP VIEW IF EXISTS dbo.BatchBuildView
            GO

            CREATE VIEW [dbo].[BatchBuildView]
            AS
            SELECT ROW_NUMBER() OVER(ORDER BY oh.ShipByDateTime ASC, oh.DateTimeRecordEntered ASC) as RowNumber
                , oh.Id
                , oh.OrderNumber
                , od.AllocatedZones
                , oh.Sequence
                , oh.OrderStatus
                , CAST(CASE WHEN od.ItemCount = 1 THEN 1 ELSE 0 END as BIT) as PackOneEligibility
                , CAST(CASE WHEN od.CellGroups IS NOT NULL THEN 1 ELSE 0 END as BIT) as CellPickEligibility
                , od.cellGroups as CellGroups
                , od.ZoneNames as FullOrderZones
                , oh.ShipByDateTime
                , oh.CreateDateTime
                , Coalesce(od.Lines,0) as TotalLines
                , Coalesce(od.Quantity,0) as TotalQuantity
                , Coalesce(od.ItemCube,0) as TotalCube
                , Coalesce(od.ItemWeight,0) as TotalWeight
                , a.Name as Area
                , oh.Notes
	            , oh.InternalNotes
	            , oh.SalesChannel
	            , oh.ECommerceShop
                , od.BundleNumbers
                , od.ItemCategories
                , od.ItemNumbers
                , od.ItemDescriptions
                , od.PickLocations
                , od.PickSequence
                , od.PickSequenceMagnitude
                , oh.CustomField1
                , oh.CustomField2
                , oh.CustomField3
                , oh.CustomField4
                , oh.CustomField5
	            , intstat.Id AS IntegrationStatusId
	            , intstat.Name AS IntegrationStatus
                , oh.CustomerName
                , oh.CustomerNumber
	            , shp.ShipmentType
	            , shp.AddressValidationStatus
                , shp.ShipMethod
	            , shp.ShippingService
                , shp.BOLNumber
                , shp.Street1 as CustomerAddress
                , shp.City as CustomerCity
                , shp.Country as CustomerCountry
                , shp.State as CustomerState
                , shp.PostalCode as CustomerZip
                , shp.ProNumber
                , shp.ShippingCarrier
                , cl.Id as ClientId
                , cl.ClientName as Client
                , COALESCE(cg.Name,ct.Name) as AssignedTo
            FROM dbo.OrderHeaders oh 
                OUTER APPLY dbo.fn_OrderDetailsSummary_batch(oh.Id) od
                LEFT OUTER JOIN dbo.Areas a ON a.Id = oh.AreaId 
                LEFT OUTER JOIN dbo.Zones z ON z.Id = oh.ZoneId 
                LEFT OUTER JOIN dbo.ShippingInfos shp ON shp.Id = oh.ShippingInfoId
	            LEFT OUTER JOIN dbo.IntegrationStatuses AS intstat ON intstat.Id = shp.IntegrationStatusId
                LEFT OUTER JOIN dbo.CartTypes ct ON ct.Id = oh.CartTypeId 
                LEFT OUTER JOIN dbo.CellPickGroups cg ON oh.CellGroupId = cg.Id
                LEFT OUTER JOIN dbo.Clients cl ON cl.Id = oh.ClientId
            WHERE oh.OrderStatus IN (0) AND oh.OrderPickMethod IN (0,2) AND oh.BatchId IS NULL
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restores the earlier AllOrderManagerView. It matches the Up definition column for
            // column, but takes IntegrationStatusId and IntegrationStatus from
            // dbo.IntegrationStatus, still keyed on shp.IntegrationStatusId. SQL Server resolves
            // the tables a view names when the view is created, so this block succeeds only on a
            // database where dbo.IntegrationStatus exists. The GO separator is needed here for the
            // same reason as in Up: the DROP and the CREATE VIEW must run in separate batches.
            migrationBuilder.Sql(
                @"
            DROP VIEW IF EXISTS dbo.AllOrderManagerView
            GO

            CREATE VIEW [dbo].[AllOrderManagerView]
            AS
            SELECT OH.Id
                , OH.OrderNumber
                , od.AllocatedZones AS Allocated
                , OH.Sequence
                , OH.OrderStatus
                , OH.IsPackedOrVerified
                , od.DeviceName
                , od.CartName
                , CAST(COALESCE(od.PickActive,0) AS BIT) AS PickActive
                , OH.ShipByDateTime
                , OH.CustomerName
	            , OH.CustomerNumber
                , OH.CreateDateTime
                , OH.OrderPickMethod
                , Coalesce(od.Lines,0) as LINES
                , Coalesce(od.Quantity,0) as QUANTITY
                , Z.Name AS ZONE
                , OH.Notes
	            , OH.InternalNotes
	            , OH.Barcode
	            , OH.SalesChannel
	            , OH.ECommerceShop
                , od.ItemNumbers AS ITEM
                , od.ItemDescriptions AS ItemDescription
                , OH.CompletedDateTime
                , OH.CustomField1
                , OH.CustomField2
                , OH.CustomField3
                , OH.CustomField4
                , OH.CustomField5
	            , intstat.Id AS IntegrationStatusId
	            , intstat.Name AS IntegrationStatus
	            , shp.IntegrationMessage
	            , shp.ShipmentType
	            , shp.AddressValidationStatus
	            , shp.AddressValidationMessage
                , shp.ShipMethod
	            , shp.ShippingService
                , shp.BOLNumber
                , shp.Street1 AS CustomerAddress
                , shp.City AS CustomerCity
                , shp.Country AS CustomerCountry
                , shp.State AS CustomerState
                , shp.PostalCode AS CustomerZip
                , shp.ProNumber
                , shp.ShippingCarrier
                , A.Name AS Area
                , 0 AS PutawayZone
                , BH.Name AS BatchName
                , OH.BatchId
                , CT.Name AS CartType
                , CC.CompartmentName
                , CL.Id AS ClientId
                , CL.ClientName AS Client
            FROM dbo.OrderHeaders AS OH 
                OUTER APPLY dbo.fn_OrderDetailsSummary(OH.Id) od
                LEFT OUTER JOIN dbo.Areas AS A ON A.Id = OH.AreaId 
                LEFT OUTER JOIN dbo.Zones AS Z ON Z.Id = OH.ZoneId 
                LEFT OUTER JOIN dbo.Batches AS BH ON BH.Id = OH.BatchId 
                LEFT OUTER JOIN dbo.CartTypes AS CT ON CT.Id = OH.CartTypeId 
                LEFT OUTER JOIN dbo.CartCompartments AS CC ON CC.Id = OH.CartCompartmentId 
                LEFT OUTER JOIN dbo.ShippingInfos AS shp ON shp.Id = OH.ShippingInfoId
	            LEFT OUTER JOIN dbo.IntegrationStatus AS intstat ON intstat.Id = shp.IntegrationStatusId
                LEFT OUTER JOIN dbo.Clients AS CL ON CL.Id = OH.ClientId
            ");

            // Restores the earlier BatchBuildView. It differs from the Up version only in joining
            // dbo.IntegrationStatus for the two status columns. The filter on unbatched orders,
            // the RowNumber ordering, the eligibility flags and the AssignedTo fallback all behave
            // exactly as in Up. A rollback therefore changes only where the status name and id are
            // read from, not which orders appear or in what order. As with the other views, the
            // CREATE needs every table it names to exist at the moment it runs.
            migrationBuilder.Sql(
                @"
            DROP VIEW IF EXISTS dbo.BatchBuildView
            GO

            CREATE VIEW [dbo].[BatchBuildView]
            AS
            SELECT ROW_NUMBER() OVER(ORDER BY oh.ShipByDateTime ASC, oh.DateTimeRecordEntered ASC) as RowNumber
                , oh.Id
                , oh.OrderNumber
                , od.AllocatedZones
                , oh.Sequence
                , oh.OrderStatus
                , CAST(CASE WHEN od.ItemCount = 1 THEN 1 ELSE 0 END as BIT) as PackOneEligibility
                , CAST(CASE WHEN od.CellGroups IS NOT NULL THEN 1 ELSE 0 END as BIT) as CellPickEligibility
                , od.cellGroups as CellGroups
                , od.ZoneNames as FullOrderZones
                , oh.ShipByDateTime
                , oh.CreateDateTime
                , Coalesce(od.Lines,0) as TotalLines
                , Coalesce(od.Quantity,0) as TotalQuantity
                , Coalesce(od.ItemCube,0) as TotalCube
                , Coalesce(od.ItemWeight,0) as TotalWeight
                , a.Name as Area
                , oh.Notes
	            , oh.InternalNotes
	            , oh.SalesChannel
	            , oh.ECommerceShop
                , od.BundleNumbers
                , od.ItemCategories
                , od.ItemNumbers
                , od.ItemDescriptions
                , od.PickLocations
                , od.PickSequence
                , od.PickSequenceMagnitude
                , oh.CustomField1
                , oh.CustomField2
                , oh.CustomField3
                , oh.CustomField4
                , oh.CustomField5
	            , intstat.Id AS IntegrationStatusId
	            , intstat.Name AS IntegrationStatus
                , oh.CustomerName
                , oh.CustomerNumber
	            , shp.ShipmentType
	            , shp.AddressValidationStatus
                , shp.ShipMethod
	            , shp.ShippingService
                , shp.BOLNumber
                , shp.Street1 as CustomerAddress
                , shp.City as CustomerCity
                , shp.Country as CustomerCountry
                , shp.State as CustomerState
                , shp.PostalCode as CustomerZip
                , shp.ProNumber
                , shp.ShippingCarrier
                , cl.Id as ClientId
                , cl.ClientName as Client
                , COALESCE(cg.Name,ct.Name) as AssignedTo
            FROM dbo.OrderHeaders oh 
                OUTER APPLY dbo.fn_OrderDetailsSummary_batch(oh.Id) od
                LEFT OUTER JOIN dbo.Areas a ON a.Id = oh.AreaId 
                LEFT OUTER JOIN dbo.Zones z ON z.Id = oh.ZoneId 
                LEFT OUTER JOIN dbo.ShippingInfos shp ON shp.Id = oh.ShippingInfoId
	            LEFT OUTER JOIN dbo.IntegrationStatus AS intstat ON intstat.Id = shp.IntegrationStatusId
                LEFT OUTER JOIN dbo.CartTypes ct ON ct.Id = oh.CartTypeId 
                LEFT OUTER JOIN dbo.CellPickGroups cg ON oh.CellGroupId = cg.Id
                LEFT OUTER JOIN dbo.Clients cl ON cl.Id = oh.ClientId
            WHERE oh.OrderStatus IN (0) AND oh.OrderPickMethod IN (0,2) AND oh.BatchId IS NULL
            ");
        }
    }
}
