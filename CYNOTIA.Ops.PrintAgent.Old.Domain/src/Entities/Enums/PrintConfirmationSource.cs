/*
 * Lists where evidence that a line printed came from; NotAvailable is the zero value.
 */
namespace CYNOTIA.Ops.PrintAgent.Old.Domain.Entities.Enums
{
    public enum PrintConfirmationSource
    {
        NotAvailable,

        Submitted,

        SpoolerReported,

        Inferred,

        OperatorConfirmed,
    }
}
