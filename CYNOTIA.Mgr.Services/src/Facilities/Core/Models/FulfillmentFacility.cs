namespace CYNOTIA.Mgr.Services.Facilities.Core.Models;

/// <summary>
/// Represents a facility assigned to a user.
/// </summary>
public class FulfillmentFacility
{
	/// <summary>
	/// Both strings start empty so a default-constructed instance never carries null text.
	/// </summary>
	public FulfillmentFacility()
	{
		Name = string.Empty;
		Description = string.Empty;
	}

	/// <summary>
	/// Gets or sets the facility identifier.
	/// </summary>
	public Guid Id { get; set; }

	/// <summary>
	/// Gets or sets the facility name.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Gets or sets the facility description.
	/// </summary>
	public string Description { get; set; }
}
