/*
 * Empty class with no members, so instances carry no settings.
 */
namespace CYNOTIA.Mgr.Services.Items.Create.Models;

public class CreateItemConfig
{
}
