/*
 * Pairs a data connection ID with an enabled flag, false by default.
 */
using System;

namespace CYNOTIA.Mgr.Services.Integrations.Models;

public class UpdateDataConnection
{
	public Guid Id { get; set; }

	public bool IsEnabled { get; set; }
}
