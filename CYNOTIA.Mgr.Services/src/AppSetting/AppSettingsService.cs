using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.AppSetting
{
    /// <summary>
    /// Default implementation of IAppSettingsService. The settings are the single AppSettings row
    /// (the first by Id); reads are untracked, so a caller may change the returned object and hand
    /// it back to UpdateAsync.
    /// </summary>
    public class AppSettingsService : IAppSettingsService
    {
        /// <summary>
        /// Licensing fields: kept as stored while an update is restricted.
        /// </summary>
        private static readonly string[] _restrictedFields =
        [
            nameof(AppSettings.HasDeviceLimit),
            nameof(AppSettings.DeviceLimit),
        ];

        /// <summary>
        /// The app transition flags: kept as stored unless the caller allows them.
        /// </summary>
        private static readonly string[] _transitionFlagFields =
        [
#pragma warning disable CS0618
            nameof(AppSettings.PerformCycleCountsFrom),
            nameof(AppSettings.PerformOrderOperationsFrom),
#pragma warning restore CS0618
        ];

        private readonly ManagerContext _db;

        public AppSettingsService(ManagerContext db)
        {
            _db = db;
        }

        /// <summary>
        /// Null when no settings row is stored; callers check for that.
        /// </summary>
        public AppSettings GetSettings()
        {
            return _db.AppSettings
                .AsNoTracking()
                .OrderBy(s => s.Id)
                .FirstOrDefault()!;
        }

        /// <inheritdoc cref="GetSettings"/>
        public async Task<AppSettings> GetSettingsAsync()
        {
            return (await _db.AppSettings
                .AsNoTracking()
                .OrderBy(s => s.Id)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false))!;
        }

        /// <summary>
        /// Copies every stored column of <paramref name="data"/> onto the stored row, except the
        /// keys (Id, Uid), CreatedDateTime, the licensing fields while <paramref name="restricted"/>
        /// and the transition flags unless <paramref name="allowTransitionFlags"/>.
        /// </summary>
        public async Task<ErrorOr<Success>> UpdateAsync(
            AppSettings data,
            bool restricted = true,
            bool allowTransitionFlags = false)
        {
            if (data == null)
            {
                return Error.Validation("General.Validation", "App settings data can't be null.");
            }

            var settings = await _db.AppSettings
                .OrderBy(s => s.Id)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);

            if (settings == null)
            {
                return Error.NotFound("General.NotFound", "Could not find app settings.");
            }

            var kept = new HashSet<string>
            {
                nameof(AppSettings.Id),
                nameof(AppSettings.Uid),
                nameof(AppSettings.CreatedDateTime),
                nameof(AppSettings.UpdatedDateTime),
            };

            if (restricted)
            {
                kept.UnionWith(_restrictedFields);
            }

            if (!allowTransitionFlags)
            {
                kept.UnionWith(_transitionFlagFields);
            }

            // Only the columns the model maps are copied, so ignored members and navigations stay
            // as they are.
            foreach (var property in _db.Model.FindEntityType(typeof(AppSettings))!.GetProperties())
            {
                if (property.PropertyInfo == null || kept.Contains(property.Name))
                {
                    continue;
                }

                property.PropertyInfo.SetValue(settings, property.PropertyInfo.GetValue(data));
            }

            settings.UpdatedDateTime = DateTime.UtcNow;

            await _db.SaveChangesAsync().ConfigureAwait(false);

            return Result.Success;
        }
    }
}
