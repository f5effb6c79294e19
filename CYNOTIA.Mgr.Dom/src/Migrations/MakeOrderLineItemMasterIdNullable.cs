#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations {
    /// <inheritdoc />
    public partial class MakeOrderLineItemMasterIdNullable : Microsoft.EntityFrameworkCore.Migrations.Migration {
    }
}
