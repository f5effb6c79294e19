/*
 * Lists which fields of an incoming add-or-update document model may be copied onto a stored
 * Document entity. Each AllowPatch call pairs a source property with the entity property of the
 * same name, and Configure registers all the pairs in one fluent chain on the builder it is given.
 */
using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Documents.Models;

namespace CYNOTIA.Mgr.Services.Documents.Configuration
{
    internal class DocumentPatchConfiguration : IPatchConfiguration<AddOrUpdateDocument, Document>
    {
        public void Configure(PatchConfigurationBuilder<AddOrUpdateDocument, Document> builder)
        {
            // Id and Data from the source model have no AllowPatch pair in this chain, unlike
            // every other property of AddOrUpdateDocument.
            builder
                .AllowPatch(s => s.Kind, e => e.Kind)
                .AllowPatch(s => s.Name, e => e.Name)
                .AllowPatch(s => s.Description, e => e.Description)
                .AllowPatch(s => s.RefNumber, e => e.RefNumber)
                .AllowPatch(s => s.DataFormat, e => e.DataFormat)
                .AllowPatch(s => s.Width, e => e.Width)
                .AllowPatch(s => s.Height, e => e.Height)
                .AllowPatch(s => s.CustomField1, e => e.CustomField1)
                .AllowPatch(s => s.CustomField2, e => e.CustomField2)
                .AllowPatch(s => s.CustomField3, e => e.CustomField3)
                .AllowPatch(s => s.CustomField4, e => e.CustomField4)
                .AllowPatch(s => s.CustomField5, e => e.CustomField5)
                .AllowPatch(s => s.OrderFulfillmentId, e => e.OrderFulfillmentId)
                .AllowPatch(s => s.ShippingPackageId, e => e.ShippingPackageId);
        }
    }
}
