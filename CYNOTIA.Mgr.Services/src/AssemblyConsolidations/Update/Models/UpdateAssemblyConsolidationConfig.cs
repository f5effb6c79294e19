/*
 * Carries update options to the service; it declares no members.
 */
namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Update.Models;

public class UpdateAssemblyConsolidationConfig
{
}
