namespace CYNOTIA.Mgr.Services.Carts.Models
{
    /// <summary>
    /// Outcome of a move to a cart. With ConfirmationRequired nothing was moved and MovedLineCount
    /// is 0; ToCartLabel is the destination cart's stored label (null when lines were taken off a
    /// cart).
    /// </summary>
    public class MoveOrderToCartResult
    {
        public MoveOrderToCartStatus Status { get; set; }
        public int MovedLineCount { get; set; }
        public string? ToCartLabel { get; set; }
    }
}
