namespace CYNOTIA.Mgr.Services.PrintJobBatches;

/// <summary>
/// The interface PrintJobBatchService names; like the service, it declares no operations yet.
/// </summary>
public interface IPrintJobBatchService
{
}
