namespace CYNOTIA.Mgr.Dom.Entities.Enums;

/// <summary>
/// Provisioning is zero, so a newly created record starts as provisioning.
/// </summary>
public enum IntegrationProvisioningStatus
{
    /// <summary>User initiated. Subscribing to events, loading queue.</summary>
    Provisioning,

    /// <summary>Provisioning complete - Kafka running.</summary>
    Live,

    /// <summary>Kafka failed or manual intervention required.</summary>
    Failed,

    /// <summary>Provisioned app has been removed - all Kafka subscriptions have been deleted.</summary>
    Deprovisioned
}
