namespace CYNOTIA.Mgr.Dom.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(ManagerContext))]
    [Migration("20250515215234_ForgotTempCodeInLastSqlViewUpdate")]
    public partial class ForgotTempCodeInLastSqlViewUpdate : Migration
    {   
    }
}
