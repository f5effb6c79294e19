using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260522201602_IntroducedDocumentEntityAndStrippedPrintJob")]
    public partial class IntroducedDocumentEntityAndStrippedPrintJob : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            
        }
    }
}
