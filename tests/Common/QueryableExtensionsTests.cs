/*
 * Tests IQueryable extensions that filter, sort and page according to filter, sort and paging
 * descriptors. Most cases run over five in-memory rows through LINQ to Objects. One case runs the
 * same calls through EF Core on SQLite, to show that they translate to SQL and that string
 * matching then follows the database. Filter applies only the filtering; the descriptor test
 * chains filter, then sort, then page, in that order.
 */
using CYNOTIA.Cmn.Extensions;
using CYNOTIA.Cmn.Extensions.Models;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Common;

// J2: QueryableExtensions driven by a DataSourceQueryDescriptor.
public class QueryableExtensionsTests
{
    public enum Kind { Box, Pallet }

    public sealed class Row
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public int Qty { get; set; }
        public int? Bin { get; set; }
        public Kind Kind { get; set; }
        public Guid Key { get; set; }
        public DateTime Received { get; set; }
    }

    /// <summary>
    /// Only row 3 is given this key, so the Key filter matches that row alone.
    /// </summary>
    private const string Key3 = "5b7e1f4c-2d9a-4c1e-9f00-000000000003";

    /// <summary>
    /// Rebuilt on each call. The rows cover the edge cases: row 2's name is upper case, row 4's
    /// name is null, row 2 has no bin, rows 1 and 4 share bin 10, and rows 1 and 3 share quantity
    /// 5.
    /// </summary>
    private static List<Row> Rows() =>
    [
        new() { Id = 1, Name = "Small Box", Qty = 5, Bin = 10, Kind = Kind.Box, Received = new(2024, 1, 1) },
        new() { Id = 2, Name = "LARGE BOX", Qty = 12, Bin = null, Kind = Kind.Box, Received = new(2024, 2, 1) },
        new() { Id = 3, Name = "Pallet", Qty = 5, Bin = 20, Kind = Kind.Pallet, Key = Guid.Parse(Key3), Received = new(2024, 3, 1) },
        new() { Id = 4, Name = null, Qty = 0, Bin = 10, Kind = Kind.Pallet, Received = new(2024, 4, 1) },
        new() { Id = 5, Name = "Box lid", Qty = 3, Bin = 30, Kind = Kind.Box, Received = new(2024, 5, 1) },
    ];

    private static FilterDescriptor Leaf(string field, string op, string? value) =>
        new() { Field = field, Operator = op, Value = value };

    private static int[] Ids(IQueryable<Row> query) => query.Select(r => r.Id).ToArray();

    /// <summary>
    /// The null-forgiving operator lets a null filter through; the "no filter" case expects every
    /// row back.
    /// </summary>
    private static int[] Filter(FilterDescriptor? filter) => Ids(Rows().AsQueryable().ApplyFiltering(filter!));

    [Fact]
    public void Descriptor_filters_sorts_and_pages_a_list()
    {
        // Trace: "contains BOX", ignoring case, keeps rows 1, 2 and 5. Qty of 3 or more keeps all
        // three (5, 12, 3). Sorting by qty descending gives 2, 1, 5, and skipping one then taking
        // one leaves row 1.
        var descriptor = new DataSourceQueryDescriptor
        {
            Filter = new() { Logic = "and", Filters = [Leaf("name", "contains", "BOX"), Leaf("Qty", "gte", "3")] },
            Sort = [new() { Field = "qty", Dir = "desc" }],
            Skip = 1,
            Take = 1,
        };

        IQueryable<Row> page = Rows().AsQueryable()
            .ApplyFiltering(descriptor.Filter)
            .ApplySorting(descriptor.Sort)
            .ApplyPaging(descriptor.Skip, descriptor.Take);

        Assert.Equal([1], Ids(page));
    }

    /// <summary>
    /// Examples: "startswith BOX" finds only "Box lid". "doesnotstartwith box" keeps 1, 2 and 3 but
    /// not the null-named row 4. An unknown operator gives the same result as eq, row 3.
    /// </summary>
    [Theory]
    [InlineData("eq", "pallet", new[] { 3 })]
    [InlineData("neq", "pallet", new[] { 1, 2, 4, 5 })]
    [InlineData("doesnotcontain", "box", new[] { 3 })]
    [InlineData("startswith", "BOX", new[] { 5 })]
    [InlineData("doesnotstartwith", "box", new[] { 1, 2, 3 })]
    [InlineData("endswith", "box", new[] { 1, 2 })]
    [InlineData("doesnotendwith", "box", new[] { 3, 5 })]
    [InlineData("isnull", null, new[] { 4 })]
    [InlineData("isnotnull", null, new[] { 1, 2, 3, 5 })]
    [InlineData("unknown-op", "PALLET", new[] { 3 })]
    public void String_operators_ignore_case_in_memory_and_only_neq_matches_null(string op, string? value, int[] expected)
        => Assert.Equal(expected, Filter(Leaf("Name", op, value)));

    /// <summary>
    /// "five" cannot be parsed as an int, so nothing matches, and isnull on the non-nullable Qty
    /// also matches nothing. "pallet" parses to Kind.Pallet despite case, giving rows 3 and 4. "lt
    /// 5" keeps rows 4 (quantity 0) and 5 (quantity 3).
    /// </summary>
    [Theory]
    [InlineData("Qty", "lt", "5", new[] { 4, 5 })]
    [InlineData("Qty", "lte", "5", new[] { 1, 3, 4, 5 })]
    [InlineData("Qty", "gt", "5", new[] { 2 })]
    [InlineData("Qty", "neq", "5", new[] { 2, 4, 5 })]
    [InlineData("Qty", "eq", "five", new int[0])]
    [InlineData("Qty", "isnull", null, new int[0])]
    [InlineData("Bin", "eq", "10", new[] { 1, 4 })]
    [InlineData("Bin", "isnull", null, new[] { 2 })]
    [InlineData("Kind", "eq", "pallet", new[] { 3, 4 })]
    [InlineData("Key", "eq", Key3, new[] { 3 })]
    [InlineData("Received", "gte", "2024-03-01", new[] { 3, 4, 5 })]
    public void Typed_fields_convert_the_value_before_comparing(string field, string op, string? value, int[] expected)
        => Assert.Equal(expected, Filter(Leaf(field, op, value)));

    /// <summary>
    /// With "OR", either name Pallet (row 3) or quantity above 10 (row 2) qualifies. "xor" is not
    /// or, so the two are joined by and, and no row passes both.
    /// </summary>
    [Theory]
    [InlineData("OR", new[] { 2, 3 })]
    [InlineData("xor", new int[0])]
    public void Sibling_filters_are_or_ed_only_for_or_logic(string logic, int[] expected)
        => Assert.Equal(expected, Filter(new() { Logic = logic, Filters = [Leaf("Name", "eq", "pallet"), Leaf("Qty", "gt", "10")] }));

    [Fact]
    public void Nested_groups_are_combined_by_their_own_logic()
    {
        // The inner or keeps Box rows 1, 2 and 5 plus zero-quantity row 4. Anding with bin 10
        // (rows 1 and 4) leaves 1 and 4.
        var filter = new FilterDescriptor
        {
            Logic = "and",
            Filters =
            [
                new() { Logic = "or", Filters = [Leaf("Kind", "eq", "Box"), Leaf("Qty", "eq", "0")] },
                Leaf("Bin", "eq", "10"),
            ],
        };
        Assert.Equal([1, 4], Filter(filter));
    }

    [Theory]
    [InlineData("no filter")]
    [InlineData("unknown field")]
    [InlineData("leaf without operator")]
    [InlineData("parent field without operator")]
    [InlineData("empty group")]
    public void Filter_that_resolves_to_nothing_keeps_every_row(string @case)
    {
        // If the child of the parent-field case were applied, only row 3 would remain; keeping all
        // five shows a node with a Field but no operator is not filtered by its children either.
        // The last case is an or group whose only child is an empty and group.
        FilterDescriptor? filter = @case switch
        {
            "no filter" => null,
            "unknown field" => Leaf("Colour", "eq", "red"),
            "leaf without operator" => Leaf("Name", "", "Pallet"),
            "parent field without operator" => new() { Field = "Name", Filters = [Leaf("Name", "eq", "Pallet")] },
            _ => new() { Logic = "or", Filters = [new() { Logic = "and" }] },
        };
        Assert.Equal([1, 2, 3, 4, 5], Filter(filter));
    }

    /// <summary>
    /// Kind sorts Box before Pallet, then quantity descending within each kind: boxes 2 (12), 1
    /// (5), 5 (3), then pallets 3 (5), 4 (0). In the second case the blank and unknown fields are
    /// skipped, and a name sort descending puts the null name last.
    /// </summary>
    [Theory]
    [InlineData("kind;Qty:DESC", new[] { 2, 1, 5, 3, 4 })]
    [InlineData(";colour;name:desc", new[] { 1, 3, 2, 5, 4 })]
    [InlineData("", new[] { 1, 2, 3, 4, 5 })]
    public void Sorts_apply_in_order_skipping_blank_and_unknown_fields(string spec, int[] expected)
    {
        // Each ";" part becomes one sort, and ":" separates the direction. A part without a
        // direction gets "", which sorts ascending as Kind does. An empty spec gives no sorts, so
        // the original order is kept.
        SortDescriptor[] sorts = spec.Length == 0
            ? []
            : spec.Split(';').Select(s => s.Split(':')).Select(p => new SortDescriptor { Field = p[0], Dir = p.Length > 1 ? p[1] : "" }).ToArray();

        Assert.Equal(expected, Ids(Rows().AsQueryable().ApplySorting(sorts)));
    }

    /// <summary>
    /// A skip of -3 acts as 0, so taking 2 gives rows 1 and 2. Skipping 3 with a take of 0 returns
    /// all the rest, rows 4 and 5.
    /// </summary>
    [Theory]
    [InlineData(-3, 2, new[] { 1, 2 })]
    [InlineData(3, 0, new[] { 4, 5 })]
    public void Paging_treats_negative_skip_as_zero_and_no_take_as_no_limit(int skip, int take, int[] expected)
        => Assert.Equal(expected, Ids(Rows().AsQueryable().ApplyPaging(skip, take)));

    private sealed class RowDb(DbContextOptions options) : DbContext(options)
    {
        /// <summary>
        /// Row is mapped only by convention, so Id becomes its key.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder) => modelBuilder.Entity<Row>();
    }

    [Fact]
    public void Database_query_is_translated_and_compares_strings_as_stored()
    {
        // The connection is kept open so the in-memory database survives from EnsureCreated
        // through SaveChanges to the query.
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        using var db = new RowDb(new DbContextOptionsBuilder().UseSqlite(connection).Options);
        db.Database.EnsureCreated();
        db.AddRange(Rows());
        db.SaveChanges();

        // Outside memory no ToLowerInvariant is added: SQLite compares case-sensitively, so "LARGE BOX" is left out.
        var filter = new FilterDescriptor { Logic = "or", Filters = [Leaf("Name", "contains", "Box"), Leaf("Bin", "eq", "20")] };
        // Trace: a case-sensitive "contains Box" matches rows 1 and 5, and bin 20 adds row 3.
        // Sorting by quantity descending gives 5, 5, 3, and the tie between rows 1 and 3 falls to
        // Id ascending, giving 1, 3, 5.
        IQueryable<Row> query = db.Set<Row>()
            .ApplyFiltering(filter)
            .ApplySorting([new() { Field = "Qty", Dir = "desc" }, new() { Field = "Id" }])
            .ApplyPaging(0, 10);

        Assert.Equal([1, 3, 5], Ids(query));
    }
}
