/*
 * A bundle keyed by bundle number whose components name items by string. Items has no initialiser
 * and stays null until assigned.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyBundle
{
    public string BundleNumber { get; set; }

    public string Description { get; set; }

    public List<LegacyBundleItem> Items { get; set; }

    public bool Enabled { get; set; }
}
