/*
 * Contract to read the AppSettings entity synchronously or asynchronously and to save it, with
 * update failures reported through ErrorOr.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.AppSetting
{
    public interface IAppSettingsService
    {
        AppSettings GetSettings();
        Task<AppSettings> GetSettingsAsync();
        Task<ErrorOr<Success>> UpdateAsync(
            AppSettings data,
            bool restricted = true,
            bool allowTransitionFlags = false);
    }
}
