/*
 * Tests patching a stored target from a request object. PatchTargetConfiguration pairs each
 * request property with a target property. Apply gets the names of the fields the caller provided
 * and writes only those that are both provided and mapped. The tests expect true when something
 * was written, false when nothing was, and a validation error that leaves the target untouched
 * when a provided value cannot be stored.
 */
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Cmn.Services.Patching.Builders;
using ErrorOr;

namespace CYNOTIA.Tests.Common;

public sealed class PatchRequest
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public int? Qty { get; set; }
    public string? Note { get; set; }
    /// <summary>
    /// Typed as object so any value can be sent; the target's Code is an int, which the wrong-type
    /// test relies on.
    /// </summary>
    public object? Code { get; set; }
}

public sealed class PatchTarget
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public int Qty { get; set; }
    public string? Note { get; set; }
    public int Code { get; set; }
}

// Found by the patch registry's assembly scan; Id is deliberately not patchable.
public sealed class PatchTargetConfiguration : IPatchConfiguration<PatchRequest, PatchTarget>
{
    public void Configure(PatchConfigurationBuilder<PatchRequest, PatchTarget> builder) => builder
        .AllowPatch(s => s.Name, e => e.Name)
        .AllowPatch(s => s.Qty, e => e.Qty)
        .AllowPatch(s => s.Note, e => e.Note)
        .AllowPatch(s => s.Code, e => e.Code);
}

// J3: patch a stored entity from a request.
public class PatchApplierTests
{
    /// <summary>
    /// Each field has a distinct value, so any unwanted write shows up in the asserts.
    /// </summary>
    private static PatchTarget Stored() => new() { Id = 7, Name = "Old", Qty = 3, Note = "keep", Code = 11 };

    [Fact]
    public void Only_provided_mapped_fields_are_written()
    {
        PatchTarget entity = Stored();
        var request = new PatchRequest { Id = 99, Name = "New", Qty = 9, Note = "not provided" };

        // "name" matches Name despite case. Id is provided but unmapped, so it is skipped, not
        // rejected. Qty and Note are not named, so 9 and "not provided" are never written.
        ErrorOr<bool> result = PatchApplier.Apply(request, entity, ["name", "Id"]);

        Assert.True(result.Value);
        Assert.Equal((7, "New", 3, "keep"), (entity.Id, entity.Name, entity.Qty, entity.Note));
        // A call naming only unmapped or unknown fields returns false rather than an error.
        Assert.False(PatchApplier.Apply(request, entity, ["Id", "Unknown"]).Value);
    }

    [Fact]
    public void Provided_null_clears_the_stored_value()
    {
        PatchTarget entity = Stored();

        // Naming Note marks its null as provided, so null is written; left out of the list, "keep"
        // would remain.
        ErrorOr<bool> result = PatchApplier.Apply(new PatchRequest { Note = null }, entity, ["Note"]);

        Assert.True(result.Value);
        Assert.Null(entity.Note);
    }

    [Fact]
    public void Provided_null_for_a_non_nullable_value_is_a_validation_error()
    {
        PatchTarget entity = Stored();

        // The int? Qty maps onto an int, so a provided null cannot be stored and Qty stays 3.
        ErrorOr<bool> result = PatchApplier.Apply(new PatchRequest { Qty = null }, entity, ["Qty"]);

        Assert.True(result.IsError);
        Assert.Equal(3, entity.Qty);
    }

    [Fact]
    public void Value_of_the_wrong_type_is_a_validation_error_naming_the_expected_type()
    {
        PatchTarget entity = Stored();

        // "A1" is a string where an Int32 is expected. The message quotes the field as the caller
        // wrote it, "code".
        ErrorOr<bool> result = PatchApplier.Apply(new PatchRequest { Code = "A1" }, entity, ["code"]);

        Assert.True(result.IsError);
        Assert.Equal((ErrorType.Validation, "General.Validation"), (result.FirstError.Type, result.FirstError.Code));
        Assert.Equal("Field 'code' expects value type Int32. Instead, got 'A1'.", result.FirstError.Description);
        Assert.Equal(11, entity.Code);
    }

    [Fact]
    public void Pair_without_configuration_throws()
        => Assert.Throws<InvalidOperationException>(() => PatchApplier.Apply(new PatchRequest(), new PatchRequest(), ["Name"]));

    [Fact]
    public void Builder_accepts_only_property_access()
        => Assert.Throws<ArgumentException>(() =>
            new PatchConfigurationBuilder<PatchRequest, PatchTarget>().AllowPatch(s => s.Name!.Trim(), e => e.Name));
}
