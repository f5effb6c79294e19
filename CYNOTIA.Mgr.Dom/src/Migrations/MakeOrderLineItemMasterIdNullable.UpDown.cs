/*
 * An Entity Framework Core migration whose Up step runs raw SQL Server statements in a fixed
 * order. It drops the master foreign key on order line items and fills in missing master ids by
 * matching each line item to a master on SKU and all nine block ids. It then renames the pico
 * sleeves columns on both tables and recreates their foreign keys with singular names. Checks
 * against sys.foreign_keys let each drop or add step be skipped when the constraint is already
 * absent or present.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260605163806_MakeOrderLineItemMasterIdNullable")]
    public partial class MakeOrderLineItemMasterIdNullable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The IF EXISTS check skips the drop when no constraint of this name exists, so the
            // step does not error on a database that lacks it.
            migrationBuilder.Sql(
                @"IF EXISTS (
                      SELECT 1 FROM sys.foreign_keys
                      WHERE name = N'FK_core_fit_order_line_items_core_fit_masters_core_fit_master_id'
                  )
                      ALTER TABLE core_fit_order_line_items DROP CONSTRAINT FK_core_fit_order_line_items_core_fit_masters_core_fit_master_id;");

            // Each block condition is a null-safe equality, because a plain = is not true when
            // both sides are NULL. For example, a line item with SKU X, primary block 5 and every
            // other block id NULL matches only a master with SKU X, primary block 5 and the other
            // eight block ids NULL. Only line items with no master id are filled, and masters with
            // status DELETED are skipped. If several masters match one line item, UPDATE ... FROM
            // takes one of them in no defined order.
            migrationBuilder.Sql(
                @"UPDATE o
                  SET o.core_fit_master_id = m.id
                  FROM core_fit_order_line_items o
                  INNER JOIN core_fit_masters m
                      ON m.core_fit_sku = o.core_fit_sku
                      AND (m.primary_block_id = o.primary_block_id
                           OR (m.primary_block_id IS NULL AND o.primary_block_id IS NULL))
                      AND (m.sleeve_block_id = o.sleeve_block_id
                           OR (m.sleeve_block_id IS NULL AND o.sleeve_block_id IS NULL))
                      AND (m.collar_block_id = o.collar_block_id
                           OR (m.collar_block_id IS NULL AND o.collar_block_id IS NULL))
                      AND (m.collar_stand_block_id = o.collar_stand_block_id
                           OR (m.collar_stand_block_id IS NULL AND o.collar_stand_block_id IS NULL))
                      AND (m.cuff_block_id = o.cuff_block_id
                           OR (m.cuff_block_id IS NULL AND o.cuff_block_id IS NULL))
                      AND (m.placket_block_id = o.placket_block_id
                           OR (m.placket_block_id IS NULL AND o.placket_block_id IS NULL))
                      AND (m.pocket_block_id = o.pocket_block_id
                           OR (m.pocket_block_id IS NULL AND o.pocket_block_id IS NULL))
                      AND (m.back_placket_block_id = o.back_placket_block_id
                           OR (m.back_placket_block_id IS NULL AND o.back_placket_block_id IS NULL))
                      AND (m.pico_sleeves_block_id = o.pico_sleeves_block_id
                           OR (m.pico_sleeves_block_id IS NULL AND o.pico_sleeves_block_id IS NULL))
                  WHERE o.core_fit_master_id IS NULL
                    AND m.status != 'DELETED';");

            // Both foreign keys on the pico sleeves block column are dropped in one batch, each
            // under its own existence check. The line item constraint dropped here already has the
            // singular name that is added back below.
            migrationBuilder.Sql(
                @"IF EXISTS (
                      SELECT 1 FROM sys.foreign_keys
                      WHERE name = N'FK_core_fit_order_line_items_core_fit_pico_sleeves_blocks_pico_sleeve_block_id'
                  )
                      ALTER TABLE core_fit_order_line_items DROP CONSTRAINT FK_core_fit_order_line_items_core_fit_pico_sleeves_blocks_pico_sleeve_block_id;
                  IF EXISTS (
                      SELECT 1 FROM sys.foreign_keys
                      WHERE name = N'FK_core_fit_masters_core_fit_pico_sleeves_blocks_pico_sleeves_block_id'
                  )
                      ALTER TABLE core_fit_masters DROP CONSTRAINT FK_core_fit_masters_core_fit_pico_sleeves_blocks_pico_sleeves_block_id;");

            // With 'COLUMN', sp_rename renames the column in place and keeps its data.
            migrationBuilder.Sql(
                @"EXEC sp_rename 'core_fit_order_line_items.pico_sleeves_block_id', 'pico_sleeve_block_id', 'COLUMN';");

            migrationBuilder.Sql(
                @"EXEC sp_rename 'core_fit_masters.pico_sleeves_block_id', 'pico_sleeve_block_id', 'COLUMN';");

            // Only core_fit_masters has this path name column, so no matching rename runs on the
            // line items table.
            migrationBuilder.Sql(
                @"EXEC sp_rename 'core_fit_masters.pico_sleeves_path_name', 'pico_sleeve_block_path_name', 'COLUMN';");

            // The foreign key is rebuilt on the renamed column and points at
            // core_fit_pico_sleeves_blocks(id). By default ADD CONSTRAINT checks existing rows, so
            // it fails if any non-null id has no matching block.
            migrationBuilder.Sql(
                @"IF NOT EXISTS (
                      SELECT 1 FROM sys.foreign_keys
                      WHERE name = N'FK_core_fit_order_line_items_core_fit_pico_sleeves_blocks_pico_sleeve_block_id'
                  )
                      ALTER TABLE core_fit_order_line_items ADD CONSTRAINT FK_core_fit_order_line_items_core_fit_pico_sleeves_blocks_pico_sleeve_block_id FOREIGN KEY (pico_sleeve_block_id) REFERENCES core_fit_pico_sleeves_blocks(id);");

            // Same guarded add for core_fit_masters. Its new name uses the singular
            // pico_sleeve_block_id, while the constraint dropped earlier used the plural form.
            migrationBuilder.Sql(
                @"IF NOT EXISTS (
                      SELECT 1 FROM sys.foreign_keys
                      WHERE name = N'FK_core_fit_masters_core_fit_pico_sleeves_blocks_pico_sleeve_block_id'
                  )
                      ALTER TABLE core_fit_masters ADD CONSTRAINT FK_core_fit_masters_core_fit_pico_sleeves_blocks_pico_sleeve_block_id FOREIGN KEY (pico_sleeve_block_id) REFERENCES core_fit_pico_sleeves_blocks(id);");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
