/*
 * The client, reason code, tag and external link services are checked on a FoundationHost. Each
 * test seeds its own rows, walks the successful path, and then checks refusals by error code.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.ExternalLinks;
using CYNOTIA.Mgr.Services.ExternalLinks.Models;
using CYNOTIA.Mgr.Services.ReasonCodes;
using CYNOTIA.Mgr.Services.Tags;
using CYNOTIA.Mgr.Services.Tags.Models;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.Foundation;

// J14: clients, reason codes, tags and external links through their services.
public class MasterDataTests
{
    [Fact]
    public async Task Clients_are_found_by_id_and_name_and_prefix_their_numbers()
    {
        using var host = new FoundationHost();
        // The client is written straight to the context because the client service is only used
        // here for lookups and number prefixing.
        host.Db.Clients.Add(new Client { ClientName = "Acme", Prefix = "AC" });
        await host.Db.SaveChangesAsync();
        var clients = host.Get<IClientService>();

        var acme = (await clients.GetClientAsync("Acme")).Value;
        Assert.Equal("Acme", (await clients.GetClientAsync(acme.Id)).Value.ClientName);
        // Numbers are prefixed as Prefix, a dash, then the number: "AC" and "SO1" give "AC-SO1".
        Assert.Equal(("AC-SO1", "AC-SKU"), (clients.GetClientOrderNumber(acme, "SO1"), clients.GetClientItemNumber(acme, "SKU")));
        ErrorAssert.Fails(await clients.GetClientAsync(" "), "General.Validation");
        ErrorAssert.Fails(await clients.GetClientAsync("Other"), "General.NotFound");
    }

    [Fact]
    public async Task Reason_codes_are_unique_per_type_and_updated_and_deleted()
    {
        using var host = new FoundationHost();
        var codes = host.Get<IReasonCodeService>();
        var id = (await codes.CreateAsync(new ReasonCode { Code = "DMG", CodeType = ReasonCodeType.Pull })).Value;
        // The same code under a different CodeType is accepted, so codes are unique per type.
        Assert.False((await codes.CreateAsync(new ReasonCode { Code = "DMG", CodeType = ReasonCodeType.Put })).IsError);

        ErrorAssert.Fails(await codes.CreateAsync(new ReasonCode { Code = "DMG", CodeType = ReasonCodeType.Pull }), "General.Conflict");
        // Moving the first row to DMG/Put collides with the Put row created above.
        ErrorAssert.Fails(await codes.UpdateAsync(new ReasonCode { Id = id, Code = "DMG", CodeType = ReasonCodeType.Put }), "General.Conflict");
        Assert.False((await codes.UpdateAsync(new ReasonCode { Id = id, Code = "LOST", CodeType = ReasonCodeType.Pull, Description = "Lost" })).IsError);
        // UpdatedBy is "SYSTEM" because UpdateAsync takes no author. ValueTuple.Create is used
        // because C# expression trees cannot contain tuple literals.
        Assert.Equal(("LOST", "SYSTEM"), host.Fresh().ReasonCodes.Where(r => r.Id == id).Select(r => ValueTuple.Create(r.Code, r.UpdatedBy)).Single());
        Assert.False((await codes.DeleteAsync(id)).IsError);
        ErrorAssert.Fails(await codes.DeleteAsync(id), "General.NotFound");
    }

    [Fact]
    public async Task Tags_are_created_assigned_set_and_unassigned_on_an_order()
    {
        using var host = new FoundationHost();
        var order = new SalesOrder { OrderNumber = "SO-1", ClientOrderNumber = "", Notes = "", ExternalId = "", ExternalSystem = "", Barcode = "", CustomField1 = "", CustomField2 = "", CustomField3 = "", CustomField4 = "" };
        host.Db.Orders.Add(order);
        await host.Db.SaveChangesAsync();
        var tags = host.Get<ITagService>();

        // The value is padded on purpose, and assigning by "rush" below works, so the stored value
        // is trimmed.
        var rush = (await tags.CreateAsync(new AddOrUpdateTag { Value = " rush " })).Value;
        Assert.False((await tags.AssignByValueAsync("rush", order.Id, TaggableEntityType.Order)).IsError);
        // The tag is already assigned by value, so assigning it again by id is a Conflict.
        ErrorAssert.Fails(await tags.AssignAsync(rush, order.Id, TaggableEntityType.Order), "General.Conflict");
        // "RUSH" matches the existing rush tag regardless of case, and the repeated "gift" is
        // saved once. That leaves exactly gift and rush on the order.
        Assert.False((await tags.SetEntityTagsAsync(order.Id, TaggableEntityType.Order, ["gift", "RUSH", "gift"])).IsError);
        Assert.Equal(["gift", "rush"], host.Fresh().OrderTags.Where(t => t.OrderId == order.Id).Select(t => t.Tag.Value).Order());

        Assert.False((await tags.UnassignAsync(rush, order.Id, TaggableEntityType.Order)).IsError);
        // The link is already gone, so a second unassign reports NotFound.
        ErrorAssert.Fails(await tags.UnassignAsync(rush, order.Id, TaggableEntityType.Order), "General.NotFound");
        Assert.False((await tags.UpdateAsync(rush, new AddOrUpdateTag { Value = "urgent" })).IsError);
        Assert.False((await tags.DeleteAsync(rush)).IsError);
        // The renamed tag was deleted, and only gift, created by SetEntityTagsAsync, remains.
        Assert.Equal(["gift"], host.Fresh().Tags.Select(t => t.Value));
    }

    [Fact]
    public async Task Tag_rules_blank_duplicate_and_unknown_tags_or_entities()
    {
        using var host = new FoundationHost();
        var tags = host.Get<ITagService>();
        var id = (await tags.CreateAsync(new AddOrUpdateTag { Value = "a" })).Value;
        await tags.CreateAsync(new AddOrUpdateTag { Value = "b" });

        ErrorAssert.Fails(await tags.CreateAsync(new AddOrUpdateTag { Value = " " }), "General.Validation");
        ErrorAssert.Fails(await tags.CreateAsync(new AddOrUpdateTag { Value = "a" }), "General.Conflict");
        // Renaming a to b collides with the existing b.
        ErrorAssert.Fails(await tags.UpdateAsync(id, new AddOrUpdateTag { Value = "b" }), "General.Conflict");
        ErrorAssert.Fails(await tags.AssignByValueAsync("zzz", Guid.NewGuid(), TaggableEntityType.Order), "General.NotFound");
        ErrorAssert.Fails(await tags.AssignAsync(id, Guid.NewGuid(), TaggableEntityType.PickTicket), "General.NotFound");
        // Entity type 3 is refused as Validation, not NotFound, although the id is also unknown.
        ErrorAssert.Fails(await tags.SetEntityTagsAsync(Guid.NewGuid(), (TaggableEntityType)3, ["a"]), "General.Validation");
    }

    [Fact]
    public async Task External_links_are_created_listed_updated_and_deleted_with_their_rules()
    {
        using var host = new FoundationHost();
        var links = host.Get<IExternalLinkService>();
        var id = (await links.CreateAsync(new AddOrUpdateExternalLink { Title = "Wiki", Url = "https://wiki.example/" })).Value;
        Assert.False((await links.UpdateAsync(new AddOrUpdateExternalLink { Id = id, Title = "Docs", Url = "https://docs.example/", Category = "Help" })).IsError);
        Assert.Equal(("Docs", "Help"), (await links.GetAllExternalLinksAsync()).Select(l => (l.Title, l.Category)).Single());

        ErrorAssert.Fails(await links.CreateAsync(new AddOrUpdateExternalLink { Title = " ", Url = "https://x/" }), "General.Validation");
        // A string that is not a URL is refused as Validation.
        ErrorAssert.Fails(await links.CreateAsync(new AddOrUpdateExternalLink { Title = "X", Url = "not a url" }), "General.Validation");
        // An update without an Id is refused as Validation.
        ErrorAssert.Fails(await links.UpdateAsync(new AddOrUpdateExternalLink { Title = "X", Url = "https://x/" }), "General.Validation");
        Assert.False((await links.DeleteAsync(id)).IsError);
        // The link was already deleted, so a second delete reports NotFound.
        ErrorAssert.Fails(await links.DeleteAsync(id), "General.NotFound");
    }
}
