/*
 * A mutable input model for creating or updating a document. All of its properties except Id and
 * Data have a matching AllowPatch pair in the document patch configuration. Name starts as an
 * empty string rather than null.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Documents.Models
{
    public class AddOrUpdateDocument
    {
        public Guid Id { get; set; }

        public DocumentKind Kind { get; set; }

        public string Name { get; set; } = string.Empty;

        public string? Description { get; set; }

        public string? RefNumber { get; set; }

        public PrintJobDocumentFileFormat DataFormat { get; set; }

        /// <summary>
        /// Data is not part of the patch configuration, so patching does not copy it onto the
        /// entity.
        /// </summary>
        public string? Data { get; set; }

        public decimal? Width { get; set; }

        public decimal? Height { get; set; }

        public string? CustomField1 { get; set; }

        public string? CustomField2 { get; set; }

        public string? CustomField3 { get; set; }

        public string? CustomField4 { get; set; }

        public string? CustomField5 { get; set; }

        /// <summary>
        /// According to the OwnerRequired error, exactly one of this id and ShippingPackageId must
        /// be set.
        /// </summary>
        public Guid? OrderFulfillmentId { get; set; }

        public Guid? ShippingPackageId { get; set; }
    }
}
