/*
 * Init-only settings in which Paused is read and written under the lowercase JSON name "paused".
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Documents.Models;

public class QueuePrintConfig
{
    [JsonPropertyName("paused")]
    public bool Paused { get; init; }
}
