using CYNOTIA.Cmn.Dom.Entities.ValueObjects;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     A customer-specific ad-hoc charge line. Typically backed by a predefined <see cref="ManualChargeTemplate" />
///     giving the line a pinnable human-friendly name ("Restocking fee", "Priority shipping premium", etc.).
///     Carries its own magnitude in <see cref="AmountDelta" /> independent of the underlying <see cref="Product" />'s
///     Price field.
/// </summary>
public class CustomOrderLine : OrderLine
{
    public CustomOrderLine()
    {
        Description = string.Empty;
        // OrderLineKind is set to Custom so the line is recognised as this subtype.
        OrderLineKind = OrderLineKind.Custom;
    }

    public string Description { get; set; }

    /// <summary>Per-unit amount, stored as the target company's default currency.</summary>
    public Money AmountDelta { get; set; }
}
