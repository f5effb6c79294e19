/*
 * Holds the ErrorOr errors that both template services return, of the NotFound, Validation and
 * Conflict kinds. NameRequired and DuplicateName carry the generic General codes, the same codes
 * the tag and trigger services use for their own errors.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.ShippingPackageTemplates.Models;

/// <summary>
/// Errors of the shipping package template services, built anew on each access.
/// </summary>
public static class ShippingPackageTemplateErrors
{
    public static Error NotFound => Error.NotFound(
        "ShippingPackageTemplate.NotFound",
        "Shipping package template not found.");

    public static Error NameRequired => Error.Validation(
        "General.Validation",
        "Name can't be blank.");

    public static Error DuplicateName => Error.Conflict(
        "General.Conflict",
        "A Shipping Package Template with the same name already exists.");

    public static Error NegativeDimensions => Error.Validation(
        "ShippingPackageTemplate.NegativeDimensions",
        "Length, width, height and package weight can't be negative.");
}
