namespace CYNOTIA.Mgr.Services.Carts.Models
{
    /// <summary>
    /// What a clear took off the cart: pick ticket and consolidation lines (order lines) and PO
    /// receipts. A clear that leaves one kind alone reports 0 for it.
    /// </summary>
    public class ClearCartResult
    {
        public string CartLabel { get; set; } = string.Empty;
        public int ClearedOrderLineCount { get; set; }
        public int ClearedPoReceiptCount { get; set; }
    }
}
