using System;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Integrations.Models;

/// <summary>
/// Application connection requirement captured from a provisioning request.
/// </summary>
public class SyncIntegrationAppConnection
{
	/// <summary>
	/// Name starts empty so reads never see null.
	/// </summary>
	public SyncIntegrationAppConnection()
	{
		Name = string.Empty;
	}

	/// <summary>
	/// Id stays settable while the other members are init-only, so it can be assigned after the
	/// object is built.
	/// </summary>
	public Guid Id { get; set; }

	/// <summary>
	/// Name that identifies how the integration refers to the connection.
	/// </summary>
	public string Name { get; init; }

	/// <summary>
	/// Identifies the type of connection and authentication constraints.
	/// </summary>
	public IntegrationAppConnectionType Type { get; init; }

	/// <summary>
	/// Flag indicating whether an existing connection has been authorized for use.
	/// </summary>
	public bool IsAuthorized { get; init; }
}
