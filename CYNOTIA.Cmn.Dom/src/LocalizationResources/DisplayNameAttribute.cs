namespace CYNOTIA.Cmn.Services.LocalizationResources;

/// <summary>
/// Display name of a model property given as a key into a resource type
/// (<c>[DisplayName("LineNumber", typeof(GlobalMessages))]</c>); the key is the display name.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class DisplayNameAttribute(string resourceKey, Type resourceType)
    : System.ComponentModel.DisplayNameAttribute(resourceKey)
{
    public string ResourceKey { get; } = resourceKey;
    public Type ResourceType { get; } = resourceType;
}
