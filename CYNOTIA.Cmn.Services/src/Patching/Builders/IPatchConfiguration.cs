/*
 * Implementations declare which TSource properties may be patched onto TEntity.
 */
namespace CYNOTIA.Cmn.Services.Patching.Builders;

public interface IPatchConfiguration<TSource, TEntity>
    where TSource : class
    where TEntity : class
{
    void Configure(PatchConfigurationBuilder<TSource, TEntity> builder);
}
