/*
 * Replaces the SQL Server view dbo.PoHeadersView with one row per PO header, carrying header
 * fields plus quantity totals rolled up from details, receipts and putaways. Up drops and
 * recreates the view so that it also exposes the header's client id and name. Down drops it and
 * recreates the same view without those two columns. Both methods send one raw script, and the GO
 * line splits it so that CREATE VIEW is the first statement in its own batch, as SQL Server
 * requires.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations;

[DbContext(typeof(ManagerContext))]
[Migration("20240321222522_PopulateClientInPoSqlView")]
public partial class PopulateClientInPoSqlView : Migration
{
    /// <summary>
    /// Uses a left join to Clients, so headers with no ClientId, or with a ClientId that matches no
    /// client, still appear, with ClientId and ClientName as null.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Aggregation runs inside out. Putaways are summed per receipt before the receipt join, so
        // a receipt with three putaways still adds its ReceivedQuantity once. Receipts are then
        // summed per detail, counting status 1 as approved and status 2 as rejected. Detail totals
        // are multiplied by CaseQuantity only when UOM is 1 and CaseQuantity is positive: 5
        // expected with CaseQuantity 12 gives 60, and with CaseQuantity 0 it gives 5. The inner
        // join drops detail lines whose item is missing. COALESCE turns the totals of headers with
        // no details or receipts into 0.
        migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS dbo.PoHeadersView
            GO

            CREATE VIEW [dbo].[PoHeadersView]
            AS
            SELECT h.Id
                ,h.PoNumber
                ,h.BolNumber
                ,h.Status
                ,h.VendorName
                ,h.HostId
                ,COALESCE(det.TotalExpected,0) AS TotalExpected
                ,COALESCE(det.TotalReceived,0) AS TotalReceived
                ,COALESCE(det.TotalApproved,0) AS TotalApproved
                ,COALESCE(det.TotalRejected,0) AS TotalRejected
                ,COALESCE(det.TotalPutaway,0) AS TotalPutaway
                ,h.CreateDateTime
                ,h.ExpectedDateTime
                ,h.PoType
                ,h.CustomField1
                ,h.CustomField2
                ,h.CustomField3
                ,h.CustomField4
                ,h.CustomField5
	            ,c.Id AS ClientId
	            ,c.ClientName
            FROM dbo.PoHeaders h
            LEFT JOIN (
                SELECT d.PoHeaderId
                    ,SUM(d.ExpectedQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalExpected
                    ,SUM(rec.ReceivedQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalReceived
                    ,SUM(rec.ApprovedQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalApproved
                    ,SUM(rec.RejectedQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalRejected
                    ,SUM(rec.PutawayQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalPutaway
                FROM dbo.PoDetails d
                    INNER JOIN dbo.ItemMasters m ON d.ItemMasterId = m.Id
                    LEFT JOIN (
                        SELECT r.PoDetailId
                            ,Sum(r.ReceivedQuantity) as ReceivedQuantity
                            ,SUM(CASE WHEN r.ApprovalStatus = 1 THEN r.ReceivedQuantity ELSE 0 END) as ApprovedQuantity
                            ,Sum(CASE WHEN r.ApprovalStatus = 2 THEN r.ReceivedQuantity ELSE 0 END) as RejectedQuantity
                            ,Sum(p.PutawayQuantity) as PutawayQuantity
                        FROM dbo.PoDetailReceipts r
                            LEFT JOIN (
                                SELECT PoDetailReceiptId, Sum(Quantity) as PutawayQuantity
                                FROM dbo.Putaways
                                GROUP BY PoDetailReceiptId
                            ) p ON r.Id = p.PoDetailReceiptId
                        GROUP BY PoDetailId
                    ) rec ON d.Id = rec.PoDetailId
                GROUP BY d.PoHeaderId
            ) det ON h.Id = det.PoHeaderId
            LEFT JOIN dbo.Clients AS c ON h.ClientId = c.Id
            ");
    }

    /// <summary>
    /// Restores the view as it was before Up, so any query reading ClientId or ClientName from it
    /// fails after a rollback.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
       // Uses the same drop-then-create order and the same nested totals as Up, but has no join to
       // Clients. That leaves the client columns out, and it does not add or remove any header
       // rows.
       migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS dbo.PoHeadersView
            GO

            CREATE VIEW [dbo].[PoHeadersView]
            AS
            SELECT h.Id
                ,h.PoNumber
                ,h.BolNumber
                ,h.Status
                ,h.VendorName
                ,h.HostId
                ,COALESCE(det.TotalExpected,0) AS TotalExpected
                ,COALESCE(det.TotalReceived,0) AS TotalReceived
                ,COALESCE(det.TotalApproved,0) AS TotalApproved
                ,COALESCE(det.TotalRejected,0) AS TotalRejected
                ,COALESCE(det.TotalPutaway,0) AS TotalPutaway
                ,h.CreateDateTime
                ,h.ExpectedDateTime
                ,h.PoType
                ,h.CustomField1
                ,h.CustomField2
                ,h.CustomField3
                ,h.CustomField4
                ,h.CustomField5
            FROM dbo.PoHeaders h
                LEFT JOIN (
                    SELECT d.PoHeaderId
                        ,SUM(d.ExpectedQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalExpected
                        ,SUM(rec.ReceivedQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalReceived
                        ,SUM(rec.ApprovedQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalApproved
                        ,SUM(rec.RejectedQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalRejected
                        ,SUM(rec.PutawayQuantity * CASE WHEN d.UOM = 1 AND m.CaseQuantity > 0 THEN m.CaseQuantity ELSE 1 END) AS TotalPutaway
                    FROM dbo.PoDetails d
                        INNER JOIN dbo.ItemMasters m ON d.ItemMasterId = m.Id
                        LEFT JOIN (
                            SELECT r.PoDetailId
                                ,Sum(r.ReceivedQuantity) as ReceivedQuantity
                                ,SUM(CASE WHEN r.ApprovalStatus = 1 THEN r.ReceivedQuantity ELSE 0 END) as ApprovedQuantity
                                ,Sum(CASE WHEN r.ApprovalStatus = 2 THEN r.ReceivedQuantity ELSE 0 END) as RejectedQuantity
                                ,Sum(p.PutawayQuantity) as PutawayQuantity
                            FROM dbo.PoDetailReceipts r
                                LEFT JOIN (
                                    SELECT PoDetailReceiptId, Sum(Quantity) as PutawayQuantity
                                    FROM dbo.Putaways
                                    GROUP BY PoDetailReceiptId
                                ) p ON r.Id = p.PoDetailReceiptId
                            GROUP BY PoDetailId
                        ) rec ON d.Id = rec.PoDetailId
                    GROUP BY d.PoHeaderId
                ) det ON h.Id = det.PoHeaderId
            ");
   }
}
