/*
 * Defines an Entity Framework Core migration, bound by its attributes to ManagerContext, that
 * replaces the SQL Server view [Mgr].[ItemMasterSqlView] using raw SQL rather than model
 * operations. Up writes a definition that ends with a LEFT JOIN to the ItemTaggings CTE, and Down
 * writes the same statement without that final join. Both statements use CREATE OR ALTER and
 * neither drops the view, so a view of that name remains after the migration is applied and after
 * it is reverted. The view flattens each ItemMaster row together with its group hierarchy,
 * cross-reference, default barcode, production status, unit of measure and product type.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260423192321_ItemMasterSqlViewAddTags")]
    public partial class ItemMasterSqlViewAddTags : Migration
    {
        /// <summary>
        /// EF Core calls Up when this migration is applied. The group joins walk two levels up the
        /// hierarchy: ItemGroup, then ItemGroupType, then ItemGroupMaster, then a second
        /// ItemGroupType and ItemGroupMaster. Each of these is a LEFT JOIN, so a missing link makes
        /// every column after it NULL. For example, an item with a NULL ItemGroupFkId still appears
        /// in the view, but all of its group columns are NULL. Some output columns repeat a source
        /// value: FeatureId equals GroupMasterId, Feature and BusinessFunction equal GroupMaster,
        /// and ProductionStatus1 is pst.Id.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The view is redefined in full because SQL Server cannot add a join to an existing
            // view. CREATE OR ALTER lets this run whether or not the view already exists. The CTE
            // groups tag rows by EntityId, so it yields at most one row per item, and the final
            // LEFT JOIN cannot add extra rows per item. Only active rows (SoftDeleteStatusId = 1)
            // whose tag type has IsMajorGroup = 0 are counted. Tag tables are named with the
            // three-part [CYNOTIA].[dbo] prefix, so the view only compiles where a database with
            // that name is reachable. The cross-reference and default-barcode joins are not
            // grouped, so an item with several active matching rows appears once per match. Items
            // with no product type get an empty name and code '0000' instead of NULL.
            migrationBuilder.Sql(@"
CREATE OR ALTER VIEW [Mgr].[ItemMasterSqlView] AS

WITH ItemTaggings AS (
    SELECT 
        tt.EntityId,
        MIN(CAST(tt.IsMajorGroup as INT)) as FirstIsMajorGroup
    FROM [CYNOTIA].[dbo].[TagToGo] tt
    INNER JOIN [CYNOTIA].[dbo].[TagType] tty ON tt.TagTypeId = tty.Id
    WHERE tt.SoftDeleteStatusId = 1
    AND tt.EntityTypeId = 50
    AND tty.IsMajorGroup = 0
    GROUP BY tt.EntityId
)
SELECT
	im.[Id] [ItemMasterId],
	im.[IsStockItem],
	im.[StatusId],
	pst.Name [ProductionStatus],
	igt2.Id [MajorGroupId],
	igt2.Name [MajorGroup],
	igt.Id [MinorGroupId],
	igt.Name [MinorGroup],
	img.Id [MajorGroupId2],
	img.Name [MajorGroup2],
	img.Code [MajorCode],
	ig.Id [MiddleGroupId],
	ig.Name [MiddleGroup],
	ig.Code [MiddleCode],
	ig.[IsMiddle],
	igm.Id [GroupMasterId],
	igm.Name [GroupMaster],
	igm.Code [GroupMasterCode],
	igm.IsManagedInStock [ManagedInStock],
	igm.NeedsAutoCapacity [NeedsAutoCapacity],
	igm.Id [FeatureId],
	igm.Name [Feature],
	igm.Name [BusinessFunction ],
	im.[ActiveStatus],
	im.[AdditionalDescription],
	im.BomTotalStockQty stockingTotalQty,
	rt.CrossReferenceType,
	rt.CrossRefStockingUOM,
	im.CrossReferenceTypeStockingUOMId,
	im.[DefaultOrderQty],
	im.[DefaultStockingLocationId],
	rt.DefaultStockingLocation,
	im.[Id],
	im.[ItemDescription],
	im.[ItemGroupFkId],
	im.[ItemMasterNo],
	id.description UnitDescription,
	cib2.Id CustomerItemPUBId,
	cib2.ExternalItemNo CustomBarcode,
	im.[OldErpItemNo],
	im.[ProductionStatusId],
	im.[ProductionStatus1Id],
	pst.Id as [ProductionStatus1],
	im.StatusId as ProductionStatusId2,
	im.LastUpdate,
	igt.Code GroupNo,
	pst.Code,
	isnull(pt.Name,'') ProductType,
	isnull(pt.Code,'0000') ProductTypeCode,
	pt.Id as ProductTypeId
FROM [dbo].[ItemMaster] im
LEFT JOIN [dbo].[ItemGroup] ig ON ig.Id = im.ItemGroupFkId
LEFT JOIN [dbo].[ItemGroupType] igt ON igt.Id = ig.ItemGroupTypeFKId
LEFT JOIN [dbo].[ItemGroupMaster] igm ON igt.ItemGroupMasterFKId = igm.Id
LEFT JOIN [dbo].[ItemGroupType] igt2 ON igt2.Id = igm.ItemGroupTypeFKId
LEFT JOIN [dbo].[ItemGroupMaster] img ON igt2.ItemGroupMasterFKId = img.Id
LEFT JOIN [dbo].[CrossReferenceType] rt ON rt.item_master_fkid = im.Id 
											AND rt.IsActive = 1 
											AND rt.SoftDeleteStatusId = 1
LEFT JOIN [dbo].[CustomerItemBarcode] cib2 ON im.Id = cib2.ErpFKId 
											AND cib2.SoftDeleteStatusId = 1 
											AND cib2.IsDefault = 1
LEFT JOIN [dbo].[ProductionStatus] pst ON pst.Id = im.ProductionStatusId
LEFT JOIN [dbo].[UnitOfMeasure] id ON id.Id = im.UnitOfMeasureFkId 
		                            AND id.SoftDeleteStatusId = 1
LEFT JOIN [dbo].[ProductType] pt ON pt.Id = [Dom].[fnGetProductType](im.Id)
                                  AND pt.SoftDeleteStatusId = 1
LEFT JOIN ItemTaggings it ON it.EntityId = im.Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // EF Core calls Down when this migration is reverted. This statement is the same as
            // Up's except that it ends after the ProductType join. The product type join calls
            // [Dom].[fnGetProductType] with each item's Id and keeps the match only when that
            // ProductType row has SoftDeleteStatusId = 1. For example, if the function returns 7
            // but ProductType 7 is soft-deleted, ProductTypeId is NULL and the isnull defaults
            // yield '' and '0000'. The unit of measure join is filtered the same way, so a
            // soft-deleted unit gives a NULL UnitDescription rather than dropping the item.
            migrationBuilder.Sql(@"

CREATE OR ALTER VIEW [Mgr].[ItemMasterSqlView] AS

WITH ItemTaggings AS (
    SELECT 
        tt.EntityId,
        MIN(CAST(tt.IsMajorGroup as INT)) as FirstIsMajorGroup
    FROM [CYNOTIA].[dbo].[TagToGo] tt
    INNER JOIN [CYNOTIA].[dbo].[TagType] tty ON tt.TagTypeId = tty.Id
    WHERE tt.SoftDeleteStatusId = 1
    AND tt.EntityTypeId = 50
    AND tty.IsMajorGroup = 0
    GROUP BY tt.EntityId
)
SELECT
	im.[Id] [ItemMasterId],
	im.[IsStockItem],
	im.[StatusId],
	pst.Name [ProductionStatus],
	igt2.Id [MajorGroupId],
	igt2.Name [MajorGroup],
	igt.Id [MinorGroupId],
	igt.Name [MinorGroup],
	img.Id [MajorGroupId2],
	img.Name [MajorGroup2],
	img.Code [MajorCode],
	ig.Id [MiddleGroupId],
	ig.Name [MiddleGroup],
	ig.Code [MiddleCode],
	ig.[IsMiddle],
	igm.Id [GroupMasterId],
	igm.Name [GroupMaster],
	igm.Code [GroupMasterCode],
	igm.IsManagedInStock [ManagedInStock],
	igm.NeedsAutoCapacity [NeedsAutoCapacity],
	igm.Id [FeatureId],
	igm.Name [Feature],
	igm.Name [BusinessFunction ],
	im.[ActiveStatus],
	im.[AdditionalDescription],
	im.BomTotalStockQty stockingTotalQty,
	rt.CrossReferenceType,
	rt.CrossRefStockingUOM,
	im.CrossReferenceTypeStockingUOMId,
	im.[DefaultOrderQty],
	im.[DefaultStockingLocationId],
	rt.DefaultStockingLocation,
	im.[Id],
	im.[ItemDescription],
	im.[ItemGroupFkId],
	im.[ItemMasterNo],
	id.description UnitDescription,
	cib2.Id CustomerItemPUBId,
	cib2.ExternalItemNo CustomBarcode,
	im.[OldErpItemNo],
	im.[ProductionStatusId],
	im.[ProductionStatus1Id],
	pst.Id as [ProductionStatus1],
	im.StatusId as ProductionStatusId2,
	im.LastUpdate,
	igt.Code GroupNo,
	pst.Code,
	isnull(pt.Name,'') ProductType,
	isnull(pt.Code,'0000') ProductTypeCode,
	pt.Id as ProductTypeId
FROM [dbo].[ItemMaster] im
LEFT JOIN [dbo].[ItemGroup] ig ON ig.Id = im.ItemGroupFkId
LEFT JOIN [dbo].[ItemGroupType] igt ON igt.Id = ig.ItemGroupTypeFKId
LEFT JOIN [dbo].[ItemGroupMaster] igm ON igt.ItemGroupMasterFKId = igm.Id
LEFT JOIN [dbo].[ItemGroupType] igt2 ON igt2.Id = igm.ItemGroupTypeFKId
LEFT JOIN [dbo].[ItemGroupMaster] img ON igt2.ItemGroupMasterFKId = img.Id
LEFT JOIN [dbo].[CrossReferenceType] rt ON rt.item_master_fkid = im.Id 
											AND rt.IsActive = 1 
											AND rt.SoftDeleteStatusId = 1
LEFT JOIN [dbo].[CustomerItemBarcode] cib2 ON im.Id = cib2.ErpFKId 
											AND cib2.SoftDeleteStatusId = 1 
											AND cib2.IsDefault = 1
LEFT JOIN [dbo].[ProductionStatus] pst ON pst.Id = im.ProductionStatusId
LEFT JOIN [dbo].[UnitOfMeasure] id ON id.Id = im.UnitOfMeasureFkId 
		                            AND id.SoftDeleteStatusId = 1
LEFT JOIN [dbo].[ProductType] pt ON pt.Id = [Dom].[fnGetProductType](im.Id)
                                  AND pt.SoftDeleteStatusId = 1");
        }
    }
}
