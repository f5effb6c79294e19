/*
 * Adds nothing itself; create requests get their fields from the shared add-or-update base.
 */
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Create.Models;

public class CreateFulfillableConsolidationBase : AddOrUpdateFulfillableConsolidationBase
{
}
