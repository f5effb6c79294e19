using System;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Integrations.Models;

/// <summary>
/// Data needed to add or update an application connection entity.
/// </summary>
public class AddOrUpdateAppConnection
{
	/// <summary>
	/// The constructor gives the required strings empty values instead of null, so a fresh instance
	/// can be read without null checks. The auth fields are not set here and stay null until
	/// assigned.
	/// </summary>
	public AddOrUpdateAppConnection()
	{
		Name = string.Empty;
		BaseUrl = string.Empty;
		// Guid.Empty reads as "not set", so callers must assign a real integration ID before
		// saving.
		IntegrationDefinitionId = Guid.Empty;
	}

	/// <summary>
	/// ID of the application connection being updated. Should be NULL if adding a new one.
	/// </summary>
	public Guid? Id { get; set; }

	/// <summary>
	/// Given name to identify the given connection for a tenant instance.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Base URL of the application the connection is for.
	/// </summary>
	public string BaseUrl { get; set; }

	/// <summary>
	/// Type of connection, dictates authentication methods and capabilities.
	/// </summary>
	public IntegrationAppConnectionType Type { get; set; }

	/// <summary>
	/// API Key to be used for authorization to the given application. (Optional)
	/// </summary>
	public string AuthApiKey { get; set; }

	/// <summary>
	/// Issuer for tokens generated for the application. (Optional)
	/// </summary>
	public string AuthIssuer { get; set; }

	/// <summary>
	/// Scope for the given tokens generated for the application. (Optional)
	/// </summary>
	public string AuthScope { get; set; }

	/// <summary>
	/// ID of the integration this application connection belongs to. A non-null value is required.
	/// </summary>
	public Guid IntegrationDefinitionId { get; set; }
}
