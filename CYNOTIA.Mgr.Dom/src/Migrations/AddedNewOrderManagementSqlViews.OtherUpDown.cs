/*
 * Defines a migration whose Up creates or replaces a SQL Server receivables view over dbo.Invoice,
 * deriving each invoice's due date, days past due, open balance and aging bins, and whose Down
 * removes that view. Both steps run raw SQL through migrationBuilder.Sql.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260409225408_AddedNewOrderManagementSqlViews")]
    public partial class AddedNewOrderManagementSqlViews : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // CREATE OR ALTER lets this run whether or not the view already exists. The due date
            // is InvoiceDate plus TermDays, with NULL terms counted as zero, and DaysPaidLate
            // counts from it to today, going negative before it. For example, 30-day terms on an
            // invoice dated 45 days ago give 15 days late, so AmountDue lands in CurrentBin. The
            // bins split at 30, 60 and 90 days and never overlap.
            migrationBuilder.Sql(@"
CREATE OR ALTER VIEW [dbo].[CYNOTIA_vReceivables]
AS
SELECT

	-- primary keys
	InvoiceID [ID],
	InvoiceID, -- FK to Invoice

	-- foreign keys
	CreditMemoForInvoiceID, -- FK to Invoice -> The original invoice this credit memo is for
	SalesOrderID, -- FK to SalesOrder
	CustomerID, -- FK to Customer

	-- dates
	InvoiceDate,
	OrderDate,

	-- numerics
	TermDays,
	InvoiceSum, -- total valuation of the invoice
	SalesOrderSum,
	InvoiceAmountPaid, --acquired from CYNOTIA_vInvoiceAggregation
	InvoiceAmountPaidWon, --acquired from CYNOTIA_vInvoiceAggregation
	InvoiceAmountPaidWDT, --acquired from CYNOTIA_vInvoiceAggregation

	-- calculated fields
	InvoicePayDate = DATEADD([DAY], CAST(ISNULL(TermDays, 0) AS INT), InvoiceDate),
	DaysPaidLate = DATEDIFF([DAY], DATEADD([DAY], CAST(ISNULL(TermDays, 0) AS INT), InvoiceDate), GETDATE()),
	AmountDue = InvoiceSum - InvoiceAmountPaid,

    -- data bins
	CurrentBin = CASE WHEN DATEDIFF([DAY], DATEADD([DAY], CAST(ISNULL(TermDays, 0) AS INT), InvoiceDate), GETDATE()) <= 30 THEN InvoiceSum - InvoiceAmountPaid ELSE 0 END,
	ThirtyBin = CASE WHEN DATEDIFF([DAY], DATEADD([DAY], CAST(ISNULL(TermDays, 0) AS INT), InvoiceDate), GETDATE()) > 30 AND DATEDIFF([DAY], DATEADD([DAY], CAST(ISNULL(TermDays, 0) AS INT), InvoiceDate), GETDATE()) <= 60 THEN InvoiceSum - InvoiceAmountPaid ELSE 0 END,
	SixtyBin = CASE WHEN DATEDIFF([DAY], DATEADD([DAY], CAST(ISNULL(TermDays, 0) AS INT), InvoiceDate), GETDATE()) > 60 AND DATEDIFF([DAY], DATEADD([DAY], CAST(ISNULL(TermDays, 0) AS INT), InvoiceDate), GETDATE()) <= 90 THEN InvoiceSum - InvoiceAmountPaid ELSE 0 END,
	NinetyBin = CASE WHEN DATEDIFF([DAY], DATEADD([DAY], CAST(ISNULL(TermDays, 0) AS INT), InvoiceDate), GETDATE()) > 90 THEN InvoiceSum - InvoiceAmountPaid ELSE 0 END

FROM dbo.Invoice;
");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up by removing the view. A plain DROP VIEW raises an error if the view is
            // not present.
            migrationBuilder.Sql(@"DROP VIEW [dbo].[CYNOTIA_vReceivables];");
        }
    }
}
