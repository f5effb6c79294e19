/*
 * Tests the integration services against the test host's database: agent sync reconciles app
 * connections and flows, provisioning moves a keyed integration to Live, a repeat pre-insert on a
 * live key, and an app connection's stored base URL. Each test builds its own CallerHost and
 * checks either the returned ErrorOr values or rows read from host.Db without tracking.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Integrations;
using CYNOTIA.Mgr.Services.Integrations.Models;
using Microsoft.EntityFrameworkCore;
using static CYNOTIA.Tests.Services.Foundation.CallerHost;
using static ErrorOr.ErrorType;

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>J18 integrations: IIntegrationService, IIntegrationProvisioningService.</summary>
public class IntegrationServiceTests
{
    [Fact]
    public async Task Agent_sync_reconciles_and_provisioning_goes_live()
    {
        using var host = new CallerHost();
        var (integrations, provisioning) = (host.Get<IIntegrationService>(), host.Get<IIntegrationProvisioningService>());
        var (id, appId) = (Guid.NewGuid(), Guid.NewGuid());
        // Both syncs reuse this object, so the second one keeps the same Id and Key and only
        // changes the reported connections and flows.
        var sync = new SyncIntegration
        {
            Id = id, Key = "shop", DisplayName = "Shop",
            AppConnections = [new SyncIntegrationAppConnection { Id = appId, Name = "api", IsAuthorized = true }],
            Flows = [new SyncIntegrationFlow { Key = "Import", DisplayName = "Import", TriggerType = "timer", IsEnabled = true }],
        };
        Assert.False((await integrations.SyncAsync(sync)).IsError);
        Assert.True((await integrations.GetAppConnectionAsync(appId)).Value.HasAuthCredentials);

        // Flows match by key ignoring case, keeping IsEnabled; unreported rows go.
        (sync.AppConnections, sync.Flows) = ([], [new SyncIntegrationFlow { Key = "import", DisplayName = "Import 2", TriggerType = "timer" }]);
        Assert.False((await integrations.SyncAsync(sync)).IsError);
        // The second sync reported no app connections, so the one created by the first sync has
        // been removed.
        Assert.Equal(NotFound, Err(await integrations.GetAppConnectionAsync(appId)));
        // SingleAsync shows that the lowercase key matched the existing flow and no second row was
        // added.
        var flow = await host.Db.IntegrationFlows.AsNoTracking().SingleAsync();
        Assert.Equal(("Import 2", true), (flow.DisplayName, flow.IsEnabled));

        // The same key as the synced integration is used here, so the later lookup by the sync Id
        // sees this Live status and the Shopify name.
        await provisioning.PreInsertStandardAsync("shop", "Shopify", null, "ann");
        Assert.False((await provisioning.SetLiveAsync("shop", "ann")).IsError);
        Assert.False((await provisioning.SetFailedIfProvisioningAsync("shop", "late", "ann")).Value);
        // Once provisioned, the agent no longer sets the name.
        await integrations.SyncAsync(sync);
        var integration = (await integrations.GetIntegrationAsync(id)).Value;
        Assert.Equal((IntegrationProvisioningStatus.Live, "Shopify"), (integration.ProvisioningStatus, integration.DisplayName));

        Assert.Equal("IntegrationProvisioning.NotFound", (await provisioning.SetLiveAsync("nope", "ann")).FirstError.Code);
        // An empty failure reason is rejected even for a key that exists.
        Assert.Equal("IntegrationProvisioning.ReasonRequired", (await provisioning.SetFailedAsync("shop", "", "ann")).FirstError.Code);
        Assert.False((await integrations.DeleteAsync(id)).IsError);
        Assert.Equal(NotFound, Err(await integrations.GetIntegrationAsync(id)));
    }

    [Fact]
    public async Task Pre_insert_again_on_a_live_key_leaves_it_live()
    {
        using var host = new CallerHost();
        var provisioning = host.Get<IIntegrationProvisioningService>();
        var id = (await provisioning.PreInsertStandardAsync("shop", "Shopify", null, "ann")).Value;
        Assert.False((await provisioning.SetLiveAsync("shop", "ann")).IsError);

        // The repeat pre-insert returns the first Id, and the single-row read below confirms that
        // no duplicate row was created.
        Assert.Equal(id, (await provisioning.PreInsertStandardAsync("shop", "Shop 2", null, "bob")).Value);
        var row = await host.Db.IntegrationDefinitions.AsNoTracking().SingleAsync();
        Assert.Equal((IntegrationProvisioningStatus.Live, "Shopify"), (row.ProvisioningStatus, row.DisplayName));
    }

    [Fact]
    public async Task Created_app_connection_keeps_its_base_url()
    {
        using var host = new CallerHost();
        var integrations = host.Get<IIntegrationService>();
        var integrationId = (await integrations.CreateAsync(new AddOrUpdateIntegration { Name = "shop" }, "ann")).Value;

        var appId = (await integrations.CreateAppConnectionAsync(new AddOrUpdateAppConnection { Name = "api", BaseUrl = "https://shop.example", IntegrationDefinitionId = integrationId }, "ann")).Value;
        // Only the new Id is returned, so the stored row is loaded by that Id to check its
        // BaseUrl.
        Assert.Equal("https://shop.example", (await host.Db.IntegrationAppConnections.AsNoTracking().SingleAsync(a => a.Id == appId)).BaseUrl);
    }
}
