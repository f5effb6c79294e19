/*
 * Input for a partial fulfillment update. PatchAsync receives it with a set of provided field
 * names, and acts on Tags only when "Tags" is in that set and the list is not null.
 */
using System;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Update.Models;

public class PatchFulfillment
{
    public int Sequence { get; set; }
    public string? Notes { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public DateTime? CustomField5 { get; set; }
    public List<string>? Tags { get; set; }
}
