/*
 * Implements IPrintJobBatchService over a ManagerContext. The constructor keeps the injected
 * context in a read-only field, and that field is the only state the class holds.
 */
using Dapper;
using ErrorOr;
using LinqKit;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.PrintJobs.Models;

namespace CYNOTIA.Mgr.Services.PrintJobBatches;
public class PrintJobBatchService : IPrintJobBatchService
{
    private readonly ManagerContext _db;

    public PrintJobBatchService(ManagerContext db)
    {
        _db = db;
    }
}
