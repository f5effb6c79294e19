/*
 * Tests copying chosen fields from a source record onto a destination record.
 * MergeRecordConfiguration states which fields may be overwritten. The tests pass field names in
 * mixed case and check what is written and what is rejected, and that a type with no configuration
 * throws instead of returning an error. Source and Destination build fresh records on each call,
 * so one test's writes never reach another.
 */
using CYNOTIA.Cmn.Services.Merging;
using CYNOTIA.Cmn.Services.Merging.Builders;
using ErrorOr;

namespace CYNOTIA.Tests.Common;

public sealed class MergeCategory
{
    public int Id { get; set; }
}

public sealed class MergeTag
{
    public string Name { get; set; } = "";
}

public sealed class MergeRecord
{
    public string Sku { get; set; } = "";
    public string? Description { get; set; }
    public decimal Cost { get; set; }
    public int? CategoryId { get; set; }
    public MergeCategory? Category { get; set; }
    public List<MergeTag> Tags { get; set; } = [];
}

// Found by the merge registry's assembly scan; Sku is deliberately not overridable.
public sealed class MergeRecordConfiguration : IMergeConfiguration<MergeRecord>
{
    /// <summary>
    /// CategoryId is given with Category; the navigation test expects only that key to be copied.
    /// </summary>
    public void Configure(MergeConfigurationBuilder<MergeRecord> builder) => builder
        .AllowOverride(x => x.Description)
        .AllowOverride(x => x.Cost)
        .AllowOverride(x => x.Category, x => x.CategoryId)
        .AllowNestedOverride(x => x.Tags, tag => tag.AllowOverride(t => t.Name));
}

// J4: merge records.
public class MergeApplierTests
{
    /// <summary>
    /// Every listed field differs between the two records, so any overwrite is visible; Source's
    /// Description is null while Destination's has text.
    /// </summary>
    private static MergeRecord Source() => new() { Sku = "SRC", Description = null, Cost = 9.5m, CategoryId = 2, Category = new() { Id = 2 } };
    private static MergeRecord Destination() => new() { Sku = "DST", Description = "kept?", Cost = 1m, CategoryId = 1, Category = new() { Id = 1 } };

    [Fact]
    public void Listed_fields_are_hard_overwritten_nulls_included()
    {
        MergeRecord destination = Destination();

        // Names match regardless of case, so "description" and "COST" hit Description and Cost.
        // Sku is not listed and stays "DST", while the source's null replaces "kept?".
        ErrorOr<Success> result = MergeApplier.Apply(Source(), destination, ["description", "COST"]);

        Assert.False(result.IsError);
        Assert.Equal(("DST", null, 9.5m), (destination.Sku, destination.Description, destination.Cost));
    }

    [Fact]
    public void Any_field_not_configured_rejects_the_whole_merge_before_writing()
    {
        MergeRecord destination = Destination();
        // Passing the same configuration to Apply and Validate lets the test compare their errors
        // directly.
        MergeConfiguration<MergeRecord> config = MergeConfiguration.For<MergeRecord>();
        List<string> fields = ["Cost", "Sku", "Tags"];

        // Sku has no entry and Tags only a nested one, so both are named in the error in the order
        // they were given.
        ErrorOr<Success> applied = MergeApplier.Apply(Source(), destination, fields, config);

        // Tags has a nested item configuration, which does not make the collection itself overridable.
        Assert.True(config.TryGetNestedConfiguration<MergeTag>("TAGS", out var tagConfig) && tagConfig!.CanOverride("name"));
        Assert.Equal("The following fields are not eligible for overwriting: Sku, Tags", applied.FirstError.Description);
        Assert.Equal(ErrorType.Validation, applied.FirstError.Type);
        // Cost is allowed, yet it still holds 1: the fields are all checked before anything is
        // written.
        Assert.Equal(1m, destination.Cost);
        // Validate on its own yields the same errors, so Apply's rejection comes from that check.
        Assert.Equal(applied.Errors, MergeApplier.Validate(fields, config).Errors);
    }

    [Fact]
    public void Navigation_override_copies_the_foreign_key_not_the_navigation()
    {
        MergeRecord destination = Destination();
        MergeCategory ownCategory = destination.Category!;

        // The result is not checked, since Category is allowed.
        MergeApplier.Apply(Source(), destination, ["Category"]);

        Assert.Equal(2, destination.CategoryId);
        // The destination keeps its own Category object even though CategoryId now holds 2, so the
        // key and the navigation disagree after the merge.
        Assert.Same(ownCategory, destination.Category);
    }

    [Fact]
    public void Type_without_configuration_throws()
        => Assert.Throws<InvalidOperationException>(() => MergeApplier.Apply(new MergeCategory(), new MergeCategory(), ["Id"]));
}
