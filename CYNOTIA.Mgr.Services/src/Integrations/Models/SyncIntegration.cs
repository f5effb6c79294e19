using System;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Integrations.Models;

/// <summary>
/// Data contract describing an integration that will be synced to the tenant.
/// </summary>
public class SyncIntegration
{
	/// <summary>
	/// Collections start as empty arrays, so a sync with no connections or flows can still be
	/// enumerated without null checks.
	/// </summary>
	public SyncIntegration()
	{
		Key = string.Empty;
		DisplayName = string.Empty;
		// Array.Empty returns one shared empty instance, so the constructor allocates no new
		// arrays.
		AppConnections = Array.Empty<SyncIntegrationAppConnection>();
		DataConnections = Array.Empty<SyncIntegrationDataConnection>();
		Flows = Array.Empty<SyncIntegrationFlow>();
	}

	/// <summary>
	/// Unique identifier for the integration definition.
	/// This MUST be unique and persistent for all updates or previous integrations in a tenant would not be updated.
	/// </summary>
	public Guid Id { get; set; }

	/// <summary>
	/// Arbitrary key that uniquely identifies the integration across installations and updates.
	/// </summary>
	public string Key { get; set; }

	/// <summary>
	/// Display name of the integration shown within the tenant UI.
	/// </summary>
	public string DisplayName { get; set; }

	/// <summary>
	/// Bio or short summary of what the integration purports to do.
	/// </summary>
	public string? Description { get; set; }

	/// <summary>
	/// Collection of external application connections required for the integration.
	/// </summary>
	public IEnumerable<SyncIntegrationAppConnection> AppConnections { get; set; }

	/// <summary>
	/// Collection of data connection dependencies that must be provided by the tenant.
	/// </summary>
	public IEnumerable<SyncIntegrationDataConnection> DataConnections { get; set; }

	/// <summary>
	/// Collection of orchestrated workflows that comprise the integration.
	/// </summary>
	public IEnumerable<SyncIntegrationFlow> Flows { get; set; }
}
