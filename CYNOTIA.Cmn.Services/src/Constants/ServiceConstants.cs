namespace CYNOTIA.Cmn.Services.Constants;

/// <summary>
/// Shared constants across all services.
/// </summary>
public static class ServiceConstants
{
    /// <summary>
    /// Standard service (STD) code used in request numbering and other service operations.
    /// </summary>
    public const string StandardService = "STD";
}
