/*
 * A catalogue of ErrorOr errors for document operations. Each is an expression-bodied property or
 * factory, so every access builds a new Error. All codes start with "Document."; lookups that find
 * nothing use Error.NotFound, and bad input uses Error.Validation.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Documents.Models;

public static class DocumentErrors
{
    public static Error NotFound => Error.NotFound("Document.NotFound", "Document not found.");
    public static Error DataNull => Error.Validation("Document.DataNull", "Document data can't be null.");
    public static Error NameRequired => Error.Validation("Document.NameRequired", "Document name can't be blank.");
    public static Error InvalidWidth => Error.Validation("Document.InvalidWidth", "Document width must be greater than zero when provided.");
    public static Error InvalidHeight => Error.Validation("Document.InvalidHeight", "Document height must be greater than zero when provided.");
    public static Error InvalidBase64 => Error.Validation("Document.InvalidBase64", "Document data must be base64-encoded bytes.");
    public static Error DataEmpty => Error.Validation("Document.DataEmpty", "Document data decoded to zero bytes.");

    /// <summary>
    /// The enum name of the declared format goes into the description. For example,
    /// PrintJobDocumentFileFormat.Pdf gives "...the declared format 'Pdf'." followed by the fixed
    /// hint.
    /// </summary>
    public static Error DataFormatMismatch(PrintJobDocumentFileFormat format) =>
        Error.Validation("Document.DataFormatMismatch",
            $"Document data does not match the declared format '{format}'. " +
            "Verify the bytes are a real file of the declared type (e.g. PNG header for Png, JPEG SOI for Jpg, %PDF- for Pdf).");

    public static Error OwnerRequired => Error.Validation("Document.OwnerRequired", "Exactly one of OrderFulfillmentId or ShippingPackageId must be specified.");

    /// <summary>
    /// The missing id is interpolated into the message, so callers must pass the id they looked up.
    /// </summary>
    public static Error OrderFulfillmentNotFound(Guid id) =>
        Error.NotFound("Document.OrderFulfillmentNotFound", $"Order fulfillment '{id}' was not found.");

    public static Error ShippingPackageNotFound(Guid id) =>
        Error.NotFound("Document.ShippingPackageNotFound", $"Shipping package '{id}' was not found.");

    public static Error IdsNull => Error.Validation("Document.IdsNull", "Document ids can't be null.");
}
