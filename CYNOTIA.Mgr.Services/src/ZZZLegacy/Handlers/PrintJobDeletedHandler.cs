/*
 * Deletes the legacy print message linked to a deleted print job, if one exists.
 */
using Mediator;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst.Events.PrintJobs;

using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Handlers;

public sealed class PrintJobDeletedHandler : INotificationHandler<PrintJobDeletedEvent>
{
   private readonly ManagerContext _db;

   public PrintJobDeletedHandler(ManagerContext db)
   {
      _db = db;
   }

   public async ValueTask Handle(PrintJobDeletedEvent evt, CancellationToken cancellationToken)
   {
      PrintMessage? printMessage = await _db.PrintMessages
         .FirstOrDefaultAsync(pm => pm.SourcePrintJobId == evt.PrintJobId, cancellationToken)
         .ConfigureAwait(false);

      // Only the first linked message is removed; a job with no message needs no change and saves
      // nothing.
      if (printMessage == null)
         return;

      _db.PrintMessages.Remove(printMessage);
      await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
   }
}
