/*
 * Common base of both update request forms; adds no members.
 */
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Update.Models;

public class UpdateAssemblyConsolidationBase : AddOrUpdateAssemblyConsolidationBase
{
}
