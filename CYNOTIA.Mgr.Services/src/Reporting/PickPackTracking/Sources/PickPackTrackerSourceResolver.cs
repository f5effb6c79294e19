/*
 * Finds the tracker source for a world and mode, or the labor source for a world, among the
 * implementations given to the constructor, and lists the modes a world supports. Both lists are
 * copied once at construction, and each lookup scans them in order. When two sources share a key,
 * the first one in registration order wins, and a missing match becomes a NotFound error that
 * names the world and mode.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Sources;

/// <summary>
/// Indexes the registered tracker sources by (world, mode) and the labor adapters by world.
/// </summary>
public class PickPackTrackerSourceResolver : IPickPackTrackerSourceResolver
{
    private readonly IReadOnlyList<IPickPackTrackerSource> _sources;
    private readonly IReadOnlyList<IPickPackTrackerLaborSource> _laborSources;

    public PickPackTrackerSourceResolver(
        IEnumerable<IPickPackTrackerSource> sources,
        IEnumerable<IPickPackTrackerLaborSource> laborSources)
    {
        _sources = sources.ToList();
        _laborSources = laborSources.ToList();
    }

    public ErrorOr<IPickPackTrackerSource> Resolve(TabletAppType world, PickPackTrackerMode mode)
    {
        var source = _sources.FirstOrDefault(s => s.World == world && s.Mode == mode);
        if (source is null)
            return Error.NotFound("General.NotFound", $"No pick-pack tracker source for {world} / {mode}.");

        return source.ToErrorOr();
    }

    public ErrorOr<IPickPackTrackerLaborSource> ResolveLabor(TabletAppType world)
    {
        var source = _laborSources.FirstOrDefault(s => s.World == world);
        if (source is null)
            return Error.NotFound("General.NotFound", $"No pick-pack tracker labor source for {world}.");

        return source.ToErrorOr();
    }

    /// <summary>
    /// Each mode appears once, in enum order. A world with no sources gives an empty list.
    /// </summary>
    public IReadOnlyCollection<PickPackTrackerMode> AvailableModes(TabletAppType world) =>
        _sources.Where(s => s.World == world).Select(s => s.Mode).Distinct().Order().ToList();
}
