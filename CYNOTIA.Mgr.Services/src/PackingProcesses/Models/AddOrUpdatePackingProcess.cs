/*
 * Holds the JSON body for creating or updating a packing process. Name starts empty, so an omitted
 * name reaches the service's blank-name check. Id is read only on update.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.PackingProcesses.Models;

public class AddOrUpdatePackingProcess
{
    public AddOrUpdatePackingProcess()
    {
        Name = string.Empty;
    }

    [JsonPropertyName("id")]
    public Guid? Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("singlePackagePerFulfillment")]
    public bool SinglePackagePerFulfillment { get; set; }
}
