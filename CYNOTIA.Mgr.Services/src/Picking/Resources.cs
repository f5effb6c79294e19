namespace CYNOTIA.Mgr.Services.Picking;

/// <summary>
/// The error codes and messages PickingService.GetNextPickTicketToPick.cs names through Resources;
/// the codes are the ones the picking pieces write out ("General.NotFound" ...).
/// </summary>
internal static class Resources
{
    internal static class General
    {
        internal const string Validation = "General.Validation";
        internal const string NotFound = "General.NotFound";
        internal const string Forbidden = "General.Forbidden";
    }

    internal static class Picking_PickingService
    {
        internal const string SessionMode_Required_Error = "A pick session mode is required.";
        internal const string User_Not_Found_Error = "User not found.";
        internal const string Facility_Required_Error = "User is not assigned a facility.";
        internal const string Facility_Access_Denied_Error = "User does not have access to the requested facility.";
        internal const string Pick_Ticket_Not_Found_Error = "No pick tickets found.";
        internal const string Unable_Resolve_App_Settings_Error = "Could not resolve app settings.";
    }
}
