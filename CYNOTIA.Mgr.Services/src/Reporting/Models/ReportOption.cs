namespace CYNOTIA.Mgr.Services.Reporting.Models;

/// <summary>One choice in a report parameter list.</summary>
public record ReportOption(int Value, string Label);
