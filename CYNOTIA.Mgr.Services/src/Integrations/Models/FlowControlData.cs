using System;

namespace CYNOTIA.Mgr.Services.Integrations.Models;

/// <summary>
/// Data needed to pass integration failures to platform.
/// </summary>
public class FlowControlData
{
	/// <summary>
	/// Key and reason start as empty strings, so a missing value shows up as empty rather than
	/// null.
	/// </summary>
	public FlowControlData()
	{
		// An empty flow key or reason is still a valid object here; validation elsewhere has to
		// reject it.
		FlowKey = string.Empty;
		Reason = string.Empty;
	}

	/// <summary>
	/// Integration definition ID of the integration we want to control.
	/// </summary>
	public Guid IntegrationDefinitionId { get; set; }

	/// <summary>
	/// Flow key of the specific flow we want to control.
	/// </summary>
	public string FlowKey { get; set; }

	/// <summary>
	/// Arbitrary reason for why the flow failed.
	/// </summary>
	public string Reason { get; set; }
}
