/*
 * Builds ErrorOr errors for integration provisioning, each with a fixed code; the
 * expression-bodied members build a new Error on every access.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.Integrations.Models;

/// <summary>
/// Common error structures used for returning integration provisioning results.
/// </summary>
public static class IntegrationProvisioningErrors
{
	public static Error IntegrationKeyRequired =>
		Error.Validation(
			"IntegrationProvisioning.IntegrationKeyRequired",
			"An integration key must be provided.", null);

	public static Error ReasonRequired =>
		Error.Validation(
			"IntegrationProvisioning.ReasonRequired",
			"A failure reason must be provided.", null);

	/// <summary>
	/// The key is interpolated into the description, so a null key shows as empty quotes.
	/// </summary>
	public static Error NotFound(string integrationKey) =>
		Error.NotFound(
			"IntegrationProvisioning.NotFound",
			$"Could not find an integration with key '{integrationKey}'.");
}
