using System;
using System.Collections.Generic;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Integrations.Models;

/// <summary>
/// Data needed to add or update an integration entity.
/// </summary>
public class AddOrUpdateIntegration
{
	/// <summary>
	/// Name and the connection list start non-null, so callers can add connections without creating
	/// the list first.
	/// </summary>
	public AddOrUpdateIntegration()
	{
		Name = string.Empty;
		// An empty list means the integration has no application connections yet.
		AppConnections = new List<IntegrationAppConnection>();
	}

	/// <summary>
	/// ID of the integration being updated. Should be NULL if adding a new one.
	/// </summary>
	public Guid? Id { get; set; }

	/// <summary>
	/// Given name of the integration for a tenant instance.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Optional description of the integration for a tenant instance.
	/// </summary>
	public string Description { get; set; }

	/// <summary>
	/// List of application connections required for the integration to run.
	/// </summary>
	public List<IntegrationAppConnection> AppConnections { get; set; }
}
