/*
 * Record of one print job sent during packing.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Packing.Models;

public class PackingPrintMessage
{
    /// <summary>
    /// The string fields are nullable, but the constructor starts them at empty so a new message
    /// never holds null.
    /// </summary>
    public PackingPrintMessage()
    {
        ReferenceNumber = string.Empty;
        DocumentName = string.Empty;
        PrintStatus = string.Empty;
        CreatedDateTime = string.Empty;
    }

    public int Id { get; set; }

    /// <summary>
    /// Only this property has a JSON name attribute; the others use the serializer's default
    /// naming.
    /// </summary>
    [JsonPropertyName("printJobId")]
    public Guid PrintJobId { get; set; }

    public string? ReferenceNumber { get; set; }

    public string? DocumentName { get; set; }

    public string? PrintStatus { get; set; }

    /// <summary>
    /// Kept as a string, so any date format is whatever the source supplied.
    /// </summary>
    public string? CreatedDateTime { get; set; }
}
