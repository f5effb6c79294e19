namespace CYNOTIA.Cmn.Services.LocalizationResources;

/// <summary>
/// Resource type that request models name in <see cref="DisplayNameAttribute"/> (the shipped
/// localized resources were not part of this code); the attribute's key is the display name.
/// </summary>
public class GlobalMessages
{
}
