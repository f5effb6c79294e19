namespace CYNOTIA.Cmn.DataStructures.AppleDevices.Enums;

/// <summary>
/// Members run from no support to not yet released; code comparing by underlying value relies on
/// this order.
/// </summary>
public enum AppleDeviceSupportStatus
{
	Obsolete,                   // Known device, no longer produced, unsupported by the company
	Vintage,                    // No longer in production for ~>3 years, no longer supported by the company
	DiscontinuedAndUnsupported, // No longer in production, no longer supported (<=7 Year)
	DiscontinuedAndSupported,   // No longer in production, still supported (<=7 Year)
	Current,                    // Available on the company store
	Upcoming,                   // Known but not available to the general public
}
