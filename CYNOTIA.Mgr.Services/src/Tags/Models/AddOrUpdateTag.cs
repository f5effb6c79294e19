namespace CYNOTIA.Mgr.Services.Tags.Models;

/// <summary>
/// Create and update both take the tag's value; the value starts empty rather than null.
/// </summary>
public class AddOrUpdateTag
{
    public string Value { get; set; } = string.Empty;
}
