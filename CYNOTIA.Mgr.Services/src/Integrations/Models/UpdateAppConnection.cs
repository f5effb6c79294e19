/*
 * Pairs an app connection ID with a base URL, which starts empty.
 */
using System;

namespace CYNOTIA.Mgr.Services.Integrations.Models;

public class UpdateAppConnection
{
	public UpdateAppConnection()
	{
		BaseUrl = string.Empty;
	}

	public Guid Id { get; set; }

	public string BaseUrl { get; set; }
}
