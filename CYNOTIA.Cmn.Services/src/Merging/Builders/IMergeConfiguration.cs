/*
 * Implementations declare which properties of T a merge may overwrite.
 */
namespace CYNOTIA.Cmn.Services.Merging.Builders;

public interface IMergeConfiguration<T> where T : class
{
    void Configure(MergeConfigurationBuilder<T> builder);
}
