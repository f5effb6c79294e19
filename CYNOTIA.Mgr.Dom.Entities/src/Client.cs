/*
 * A client with a generated version 7 Uid, a name and a prefix. The name and prefix both start as
 * empty strings.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class Client : KeyedBaseEntity
{
    public Client()
    {
        Uid = Guid.CreateVersion7();
        ClientName = string.Empty;
        Prefix = string.Empty;
    }

    public Guid Uid { get; set; }
    public string ClientName { get; set; }
    public string Prefix { get; set; }
}
