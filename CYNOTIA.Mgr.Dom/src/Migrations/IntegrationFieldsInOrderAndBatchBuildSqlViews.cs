/*
 * Redefines two SQL Server views over order headers so that each exposes integration and shipping
 * fields and reads the ship-by time column. Up drops and recreates AllOrderManagerView and
 * BatchBuildView, adding the integration status id and name (reached through the shipping-info
 * row) and the shipment type, address validation and shipping service columns. The order-manager
 * view also gains the integration message and address validation message. Down drops both views
 * again and recreates them without the integration-status join or those columns, reading
 * ShipDateTime instead of ShipByDateTime. Neither view refers to the other, so the order of the
 * two Sql calls within Up or Down does not matter.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20240522164735_IntegrationFieldsInOrderAndBatchBuildSqlViews")]
    public partial class IntegrationFieldsInOrderAndBatchBuildSqlViews : Migration
    {
        /// <summary>
        /// Each script first runs DROP VIEW IF EXISTS so it works whether or not the view is
        /// already present, then recreates it. The GO line puts the drop and the CREATE VIEW in
        /// separate batches, because SQL Server requires CREATE VIEW to be the first statement in
        /// its batch. EF Core's SQL Server migrations split Sql text into batches at GO lines.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Gives one row per order header. OUTER APPLY keeps an order even when
            // fn_OrderDetailsSummary returns no row, leaving every od column NULL. That is why
            // Lines and Quantity go through Coalesce to 0, and PickActive through COALESCE before
            // the BIT cast, so such an order shows 0, 0 and false. IntegrationStatus is joined on
            // shp.IntegrationStatusId, so an order with no ShippingInfos match also gets NULL
            // IntegrationStatusId and IntegrationStatus. PutawayZone is the constant 0 in every
            // row. The aliases (Allocated, LINES, ITEM, CustomerZip and so on) are the column
            // names readers of the view see.
            migrationBuilder.Sql(@"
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
            // Lists only orders with OrderStatus 0, OrderPickMethod 0 or 2, and no BatchId, so an
            // order leaves this view as soon as a BatchId is set. RowNumber is computed over the
            // rows left after the WHERE filter. It orders by ShipByDateTime, and
            // DateTimeRecordEntered breaks ties: of two orders with the same ship-by time, the one
            // entered earlier gets the lower number. Numbers shift as orders join or leave the
            // view. PackOneEligibility is 1 only when ItemCount is 1. A count of 2 gives 0, and a
            // NULL count also gives 0 because the comparison is unknown and falls to ELSE.
            // CellPickEligibility is 1 whenever CellGroups is non-null. AssignedTo takes the
            // cell-pick group name when CellGroupId matches a group, otherwise the cart type name,
            // otherwise NULL.
            migrationBuilder.Sql(@"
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

        /// <summary>
        /// Rolls back Up with the same drop-then-create pattern, so both views end up as defined
        /// below whatever state Up left them in.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This AllOrderManagerView has no IntegrationStatus join and no integration,
            // shipment-type, address-validation, shipping-service, SalesChannel or InternalNotes
            // columns. It selects OH.ShipDateTime, and SQL Server checks column names when a view
            // is created, so OrderHeaders must have a ShipDateTime column when this runs or the
            // CREATE VIEW fails. Joins, the OUTER APPLY and the Coalesce defaults match the Up
            // version.
            migrationBuilder.Sql(@"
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
                , OH.ShipDateTime
                , OH.CustomerName
                , OH.CreateDateTime
                , OH.OrderPickMethod
                , Coalesce(od.Lines,0) as LINES
                , Coalesce(od.Quantity,0) as QUANTITY
                , Z.Name AS ZONE
                , OH.ECommerceShop
                , OH.Notes
                , od.ItemNumbers AS ITEM
                , od.ItemDescriptions AS ItemDescription
                , OH.CompletedDateTime
                , OH.CustomField1
                , OH.CustomField2
                , OH.CustomField3
                , OH.CustomField4
                , OH.CustomField5
                , shp.ShipMethod
                , OH.Barcode
                , shp.BOLNumber
                , shp.Street1 AS CustomerAddress
                , shp.City AS CustomerCity
                , shp.Country AS CustomerCountry
                , OH.CustomerNumber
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
                LEFT OUTER JOIN dbo.Clients AS CL ON CL.Id = OH.ClientId
            ");
            // Keeps the same WHERE filter, eligibility flags and AssignedTo fallback as the Up
            // script. RowNumber orders by ShipDateTime, and the view exposes oh.ShipDateTime in
            // place of ShipByDateTime. Shipment type, address validation, shipping service,
            // SalesChannel, InternalNotes and the integration status columns are absent, so any
            // query naming them against BatchBuildView fails after this rollback. Like the other
            // Down script, it needs a ShipDateTime column on OrderHeaders.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS dbo.BatchBuildView
            GO

            CREATE VIEW [dbo].[BatchBuildView]
            AS
            SELECT ROW_NUMBER() OVER(ORDER BY oh.ShipDateTime ASC, oh.DateTimeRecordEntered ASC) as RowNumber
                , oh.Id
                , oh.OrderNumber
                , od.AllocatedZones
                , oh.Sequence
                , oh.OrderStatus
                , CAST(CASE WHEN od.ItemCount = 1 THEN 1 ELSE 0 END as BIT) as PackOneEligibility
                , CAST(CASE WHEN od.CellGroups IS NOT NULL THEN 1 ELSE 0 END as BIT) as CellPickEligibility
                , od.cellGroups as CellGroups
                , od.ZoneNames as FullOrderZones
                , oh.ShipDateTime
                , oh.CreateDateTime
                , Coalesce(od.Lines,0) as TotalLines
                , Coalesce(od.Quantity,0) as TotalQuantity
                , Coalesce(od.ItemCube,0) as TotalCube
                , Coalesce(od.ItemWeight,0) as TotalWeight
                , a.Name as Area
                , oh.ECommerceShop
                , oh.Notes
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
                , oh.CustomerName
                , oh.CustomerNumber
                , shp.ShipMethod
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
                LEFT OUTER JOIN dbo.CartTypes ct ON ct.Id = oh.CartTypeId 
                LEFT OUTER JOIN dbo.CellPickGroups cg ON oh.CellGroupId = cg.Id
                LEFT OUTER JOIN dbo.Clients cl ON cl.Id = oh.ClientId
            WHERE oh.OrderStatus IN (0) AND oh.OrderPickMethod IN (0,2) AND oh.BatchId IS NULL
            ");
        }
    }
}
