namespace CYNOTIA.Mgr.Services.ExternalLinks.Models;

/// <summary>
/// Create and update share this model; UpdateAsync finds the link by Id, which create ignores.
/// </summary>
public class AddOrUpdateExternalLink
{
    public int? Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public string? Category { get; set; }
}
