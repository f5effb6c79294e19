namespace CYNOTIA.Mgr.Services.Integrations.Models;

/// <summary>
/// Represents an individual flow that will be provisioned for a tenant.
/// </summary>
public class SyncIntegrationFlow
{
	/// <summary>
	/// The strings start empty so an object-initializer build can leave them out without producing
	/// nulls.
	/// </summary>
	public SyncIntegrationFlow()
	{
		Key = string.Empty;
		DisplayName = string.Empty;
		// TriggerType is a free string, so no set of allowed values is enforced here.
		TriggerType = string.Empty;
	}

	/// <summary>
	/// Arbitrary key that uniquely identifies the flow across integration updates.
	/// </summary>
	public string Key { get; init; }

	/// <summary>
	/// Display name of the flow shown within the tenant UI.
	/// </summary>
	public string DisplayName { get; init; }

	/// <summary>
	/// Bio or short summary of what the flow purports to do.
	/// </summary>
	public string? Description { get; init; }

	/// <summary>
	/// Identifies the mechanism that triggers the flow (interval, file query, etc.).
	/// </summary>
	public string TriggerType { get; init; }

	/// <summary>
	/// Indicates whether the flow should be enable in automated triggers or processing. (DEFAULT: FALSE)
	/// </summary>
	public bool IsEnabled { get; init; }
}
