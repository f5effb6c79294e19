/*
 * Defines the shipping package errors: one not-found and two validation errors for negative
 * dimensions or weights, each with a fixed code; every property access builds a new Error.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.ShippingPackages.Models;

public static class ShippingPackageErrors
{
    public static Error NotFound => Error.NotFound(
        "ShippingPackage.NotFound",
        "Shipping package not found.");

    public static Error NegativeDimensions => Error.Validation(
        "ShippingPackage.NegativeDimensions",
        "Length, width and height can't be negative.");

    public static Error NegativeWeight => Error.Validation(
        "ShippingPackage.NegativeWeight",
        "Net weight and tare weight can't be negative.");
}
