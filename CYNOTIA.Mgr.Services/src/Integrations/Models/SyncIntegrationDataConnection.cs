using System;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Integrations.Models;

/// <summary>
/// Data connection dependency captured from a provisioning request.
/// </summary>
public class SyncIntegrationDataConnection
{
	/// <summary>
	/// Name starts empty so reads never see null.
	/// </summary>
	public SyncIntegrationDataConnection()
	{
		Name = string.Empty;
	}

	/// <summary>
	/// Id stays settable while Name and Type are init-only.
	/// </summary>
	public Guid Id { get; set; }

	/// <summary>
	/// Name used by the integration to reference the data connection.
	/// </summary>
	public string Name { get; init; }

	/// <summary>
	/// Indicates the category of data connection required.
	/// </summary>
	public DataConnectionType Type { get; init; }
}
