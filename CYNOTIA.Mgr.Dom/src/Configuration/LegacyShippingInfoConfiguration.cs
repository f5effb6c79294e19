/*
 * Sets length limits and decimal precision for ShippingInfo columns and declares its reference to
 * an integration status.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

[Obsolete]
internal class LegacyShippingInfoConfiguration : IEntityTypeConfiguration<ShippingInfo>
{
    public void Configure(EntityTypeBuilder<ShippingInfo> builder)
    {
        // Limits range from 60 to 280 characters. Text over its limit, such as a gift message
        // longer than 280, fails when saved because this code does not cut it.
        builder.Property(x => x.AddressValidationMessage).HasMaxLength(280);
        builder.Property(x => x.ShipMethod).HasMaxLength(140);
        builder.Property(x => x.ShippingService).HasMaxLength(100);
        builder.Property(x => x.ShippingCarrier).HasMaxLength(100);
        builder.Property(x => x.SingleBoxTrackingNumber).HasMaxLength(60);
        builder.Property(x => x.GiftMessage).HasMaxLength(280);
        builder.Property(x => x.LocalPickupSpot).HasMaxLength(120);
        builder.Property(x => x.IntegrationMessage).HasMaxLength(280);
        builder.Property(x => x.ShippingSystem).HasMaxLength(60);
        builder.Property(x => x.ExternalShippingId).HasMaxLength(60);
        builder.Property(x => x.ExternalFulfillmentId).HasMaxLength(60);
        builder.Property(x => x.InternalField1).HasMaxLength(250);
        builder.Property(x => x.InternalField2).HasMaxLength(250);
        builder.Property(x => x.InternalField3).HasMaxLength(250);
        builder.Property(x => x.InternalField4).HasMaxLength(250);
        // Only the reference side is named here. The foreign key and the status side of the
        // relationship are left to conventions.
        builder.HasOne(x => x.IntegrationStatus);
        // The three totals use decimal(18,6), the same precision used for OrderDetail.LineValue
        // and the ShippingBox measures.
        builder.Property(x => x.TotalShippingCost).HasPrecision(18, 6);
        builder.Property(x => x.TotalTax).HasPrecision(18, 6);
        builder.Property(x => x.TotalValue).HasPrecision(18, 6);
    }
}
