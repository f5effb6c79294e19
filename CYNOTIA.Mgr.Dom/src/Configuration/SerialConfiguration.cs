/*
 * Declares Serial.Uid an alternate key, so each serial's Uid must be unique and foreign keys can
 * point to it.
 */
using CYNOTIA.Mgr.Dom.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace CYNOTIA.Mgr.Dom.Configuration
{
    internal class SerialConfiguration : IEntityTypeConfiguration<Serial>
    {
        public void Configure(EntityTypeBuilder<Serial> builder)
        {
            builder.HasAlternateKey(x => x.Uid);

        }
    }
}
