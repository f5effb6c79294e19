using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Integrations;
using CYNOTIA.Mgr.Services.Integrations.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>J18 integrations: IIntegrationService, IIntegrationProvisioningService.</summary>
public class IntegrationServiceTests
{
    [Fact]
    public async Task An_agent_sync_creates_then_reconciles_the_integration_and_provisioning_moves_it_live()
    {
        using var host = new CallerHost();
        var integrations = host.Get<IIntegrationService>();
        var provisioning = host.Get<IIntegrationProvisioningService>();
        var id = Guid.NewGuid();
        var appId = Guid.NewGuid();

        var sync = new SyncIntegration
        {
            Id = id, Key = "shopify", DisplayName = "Shop",
            AppConnections = [new SyncIntegrationAppConnection { Id = appId, Name = "api", IsAuthorized = true }],
            Flows = [new SyncIntegrationFlow { Key = "Import", DisplayName = "Import", TriggerType = "timer", IsEnabled = true }],
        };
        Assert.False((await integrations.SyncAsync(sync)).IsError);
        Assert.Equal("Shop", (await integrations.GetIntegrationAsync(id)).Value.DisplayName);
        Assert.True((await integrations.GetAppConnectionAsync(appId)).Value.HasAuthCredentials);

        // A second sync matches flows by key ignoring case and drops what the agent no longer reports.
        sync.DisplayName = "Shop 2";
        sync.AppConnections = [];
        sync.Flows = [new SyncIntegrationFlow { Key = "import", DisplayName = "Import 2", TriggerType = "timer" }];
        Assert.False((await integrations.SyncAsync(sync)).IsError);
        Assert.Equal(ErrorType.NotFound, (await integrations.GetAppConnectionAsync(appId)).FirstError.Type);
        var flow = await host.Db.IntegrationFlows.AsNoTracking().SingleAsync();
        Assert.Equal(("Import 2", true), (flow.DisplayName, flow.IsEnabled));

        Assert.False((await provisioning.PreInsertStandardAsync("shopify", "Shopify", null, "ann")).IsError);
        Assert.False((await provisioning.SetLiveAsync("shopify", "ann")).IsError);
        Assert.False((await provisioning.SetFailedIfProvisioningAsync("shopify", "late failure", "ann")).Value);
        var integration = (await integrations.GetIntegrationAsync(id)).Value;
        Assert.Equal(IntegrationProvisioningStatus.Live, integration.ProvisioningStatus);

        // Once provisioned, the agent's display name no longer wins.
        Assert.False((await integrations.SyncAsync(sync)).IsError);
        Assert.Equal("Shopify", (await integrations.GetIntegrationAsync(id)).Value.DisplayName);

        Assert.False((await provisioning.SetDeprovisionedAsync("shopify", "ann")).IsError);
        Assert.False((await integrations.DeleteAsync(id)).IsError);
        Assert.Equal(ErrorType.NotFound, (await integrations.GetIntegrationAsync(id)).FirstError.Type);
    }

    [Fact]
    public async Task App_connections_are_created_authenticated_and_deleted_under_an_integration()
    {
        using var host = new CallerHost();
        var integrations = host.Get<IIntegrationService>();

        Assert.Equal(ErrorType.Validation, (await integrations.CreateAsync(new AddOrUpdateIntegration { Name = "" }, "ann")).FirstError.Type);
        var id = (await integrations.CreateAsync(new AddOrUpdateIntegration { Name = "erp" }, "ann")).Value;

        Assert.Equal(ErrorType.NotFound, (await integrations.CreateAppConnectionAsync(new AddOrUpdateAppConnection { Name = "api", IntegrationDefinitionId = Guid.NewGuid() }, "ann")).FirstError.Type);
        var appId = (await integrations.CreateAppConnectionAsync(new AddOrUpdateAppConnection { Name = "api", IntegrationDefinitionId = id }, "ann")).Value;

        Assert.False((await integrations.SetAppConnectionAsAuthenticatedAsync(appId, "ann")).IsError);
        Assert.True((await integrations.GetAppConnectionAsync(appId)).Value.HasAuthCredentials);
        Assert.False((await integrations.UpdateAppConnectionAsync(new UpdateAppConnection { Id = appId, BaseUrl = "https://erp" }, "ann")).IsError);
        Assert.Equal("https://erp", (await integrations.GetAppConnectionAsync(appId)).Value.BaseUrl);
        Assert.Equal(ErrorType.NotFound, (await integrations.SetAppConnectionAsUnauthenticatedAsync(Guid.NewGuid(), "ann")).FirstError.Type);

        Assert.False((await integrations.DeleteAppConnectionAsync(appId)).IsError);
        Assert.Equal(ErrorType.NotFound, (await integrations.DeleteAppConnectionAsync(appId)).FirstError.Type);
    }

    [Fact]
    public async Task Provisioning_needs_a_key_a_reason_and_a_known_integration()
    {
        using var host = new CallerHost();
        var provisioning = host.Get<IIntegrationProvisioningService>();

        Assert.Equal("IntegrationProvisioning.IntegrationKeyRequired", (await provisioning.SetLiveAsync(" ", "ann")).FirstError.Code);
        Assert.Equal("IntegrationProvisioning.NotFound", (await provisioning.SetLiveAsync("nope", "ann")).FirstError.Code);
        await provisioning.PreInsertStandardAsync("k", "K", null, "ann");
        Assert.Equal("IntegrationProvisioning.ReasonRequired", (await provisioning.SetFailedAsync("k", "", "ann")).FirstError.Code);
        Assert.True((await provisioning.SetFailedIfProvisioningAsync("k", "broken", "ann")).Value);
        Assert.Equal(IntegrationProvisioningStatus.Failed, (await host.Db.IntegrationDefinitions.AsNoTracking().SingleAsync()).ProvisioningStatus);
    }
}
