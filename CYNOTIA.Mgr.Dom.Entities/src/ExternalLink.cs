/*
 * Stores a titled URL with an optional category. Each new instance gets a version-7 Guid and an
 * empty, non-null title and URL.
 */
namespace CYNOTIA.Mgr.Dom.Entities;

public class ExternalLink : Cmn.Dom.Entities.KeyedBaseEntity
{
    public ExternalLink()
    {
        Uid = Guid.CreateVersion7();
        Title = string.Empty;
        Url = string.Empty;
    }

    public Guid Uid { get; set; }
    public string Title { get; set; }
    public string Url { get; set; }
    public string? Category { get; set; }
}
