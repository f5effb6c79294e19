/*
 * Settings type with no members, so instances carry no data.
 */
namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Create.Models;

public class CreateAssemblyConsolidationConfig
{
}
