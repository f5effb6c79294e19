/*
 * Builds the status reply for a legacy import as a numeric code plus a message. The static
 * factories set code 0 for success, 1 for error and 2 for duplicate, and JSON uses the names
 * errorCode and message.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyImportResponse
{
    /// <summary>
    /// An instance made with new starts at code 9 and an empty message, so a reply whose code was
    /// never set differs from success.
    /// </summary>
    public LegacyImportResponse()
    {
        ErrorCode = 9;
        Message = "";
    }
    
    /// <summary>  
    /// 0: Success - The data structure was successfully processed  
    /// 1: General Error - An unexpected error occurred and the data was not processed  
    /// 2: Duplication Error - The data structure has already been received and previously processed/rejected  
    /// 9: NO CODE SET, NEEDS DEV. 
    /// </summary>
    [JsonPropertyName("errorCode")]
    public int ErrorCode { get; set; }
    
    [JsonPropertyName("message")]
    public string Message { get; set; }
    
    public static LegacyImportResponse Success()
    {
        return new LegacyImportResponse { ErrorCode = 0, Message = "Success" };
    } 
    
    public static LegacyImportResponse Success(string successMessage)
    {
        return new LegacyImportResponse { ErrorCode = 0, Message = successMessage };
    }
    
    /// <summary>
    /// Formats with string.Format, so for example Success("Imported {0} lines", 3) gives the
    /// message Imported 3 lines.
    /// </summary>
    public static LegacyImportResponse Success(string format, params object[] args)
    {
       var returnMessage = string.Format(format, args);
        return new LegacyImportResponse { ErrorCode = 0, Message = returnMessage };
    }
    
    /// <summary>
    /// No formatting happens here, so braces in the message are kept as written.
    /// </summary>
    public static LegacyImportResponse Error(string errorMessage)
    {
        return new LegacyImportResponse { ErrorCode = 1, Message = errorMessage };
    }
    /// <summary>
    /// With exactly one argument after the format, overload resolution picks this form over the
    /// params one; both give code 1 with the formatted message.
    /// </summary>
    public static LegacyImportResponse Error(string format, object arg0)
    {
       var returnMessage = string.Format(format, arg0);
        return new LegacyImportResponse { ErrorCode = 1, Message = returnMessage };
    }
    public static LegacyImportResponse Error(string format , params object[] args)
    {
       var returnMessage = string.Format(format, args);
        return new LegacyImportResponse { ErrorCode = 1, Message = returnMessage };
    }
    
    public static LegacyImportResponse Duplicate(string errorMessage)
    {
        return new LegacyImportResponse { ErrorCode = 2, Message = errorMessage };
    }
    public static LegacyImportResponse Duplicate(string format, object arg0)
    {
       var returnMessage = string.Format(format, arg0);
        return new LegacyImportResponse { ErrorCode = 2, Message = returnMessage };
    }
    public static LegacyImportResponse Duplicate(string format , params object[] args)
    {
       var returnMessage = string.Format(format, args);
        return new LegacyImportResponse { ErrorCode = 2, Message = returnMessage };
    }


}
