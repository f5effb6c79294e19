/*
 * Create-side request base, adding no members to the shared add-or-update base.
 */
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Create.Models;

public class CreateAssemblyConsolidationBase : AddOrUpdateAssemblyConsolidationBase
{
}
