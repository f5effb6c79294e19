/*
 * Exercises extension methods that each keep a rule: joining error descriptions, chunking with
 * index ranges, overflow checks, adding ranges to sets and stacks, relabelling a DateTime as UTC,
 * encrypting to Base64, and writing objects as JSON. It also tests IntPtrJsonConverter, which
 * writes native handles as hex strings. The shared _json options register only that converter, and
 * the two handle theories serialize and deserialize through them.
 */
using System.Security.Cryptography;
using System.Text.Json;
using CYNOTIA.Cmn.Converters;
using CYNOTIA.Cmn.Extensions;
using ErrorOr;

namespace CYNOTIA.Tests.Common;

// J2: the other extensions that hold a rule, and IntPtrJsonConverter.
public class ValueExtensionsTests
{
    /// <summary>
    /// Built once and shared by the handle theories so both directions go through
    /// IntPtrJsonConverter.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new() { Converters = { new IntPtrJsonConverter() } };

    [Theory]
    [InlineData(0, "")]
    [InlineData(1, "e1")]
    [InlineData(3, "e1 | e2 | e3")]
    public void Error_descriptions_are_joined_with_the_separator_only_between_them(int count, string expected)
    {
        List<Error> errors = Enumerable.Range(1, count).Select(i => Error.Validation($"C{i}", $"e{i}")).ToList();
        // With no errors the result holds the value 42, so there is nothing to join and the text
        // is empty; one error gets no separator, and three get it twice.
        ErrorOr<int> result = count == 0 ? 42 : errors;

        Assert.Equal(expected, result.JoinErrorDescriptionsToString(" | "));
        Assert.Equal(expected, errors.JoinDescriptionsToString(" | "));
    }

    [Fact]
    public void Chunks_carry_their_range_and_the_last_one_may_be_short()
    {
        // Five characters in chunks of two give half-open ranges [0,2), [2,4) and [4,5), so the
        // last chunk holds one character.
        var chunks = "abcde".ChunkWithRange(2).Select(c => (new string(c.Chunk), c.StartIndex, c.EndIndex));
        Assert.Equal([("ab", 0, 2), ("cd", 2, 4), ("e", 4, 5)], chunks);
        // ToList enumerates the sequence, so a size of zero is checked even if the method defers
        // its work until iteration.
        Assert.Throws<ArgumentOutOfRangeException>(() => "abc".ChunkWithRange(0).ToList());
    }

    /// <summary>
    /// Worked cases: 2,000,000,000 + 200,000,000 is 2,200,000,000, past int.MaxValue
    /// (2,147,483,647); MaxValue - 1 + 1 lands exactly on MaxValue; MinValue + 1 - 2 falls below
    /// MinValue, while MinValue + 1 - 1 does not; MaxValue + MinValue is -1, so the two extremes
    /// together do not overflow.
    /// </summary>
    [Theory]
    [InlineData(2_000_000_000, 200_000_000, true)]
    [InlineData(int.MaxValue - 1, 1, false)]
    [InlineData(int.MinValue + 1, -2, true)]
    [InlineData(int.MinValue + 1, -1, false)]
    [InlineData(int.MaxValue, int.MinValue, false)]
    public void Adding_overflows_only_past_the_int_range(int x, int y, bool overflows)
        => Assert.Equal(overflows, x.AddingWillOverflow(y));

    [Fact]
    public void Range_helpers_ignore_a_null_range_and_keep_item_order()
    {
        var set = new HashSet<int> { 1 };
        // A null range is ignored; in the next range the duplicate 1 and the repeated 2 collapse
        // in the set, and Order sorts because a HashSet has no order of its own.
        set.AddRange(null!);
        set.AddRange([1, 2, 2]);
        Assert.Equal([1, 2], set.Order());

        var stack = new Stack<string>();
        stack.PushRange(null!);
        stack.PushRange(["a", "b", "c"]);
        // Pushing a, b and c in turn leaves c on top, so enumeration yields c, b, a.
        Assert.Equal(["c", "b", "a"], stack);
    }

    [Fact]
    public void Specifying_utc_relabels_without_shifting_the_clock()
    {
        var local = new DateTime(2024, 6, 1, 8, 30, 0, DateTimeKind.Unspecified);
        DateTime utc = local.SpecifiedAsUtc();
        // The tick count is unchanged and only the Kind becomes Utc, so no time-zone conversion is
        // applied.
        Assert.Equal((local.Ticks, DateTimeKind.Utc), (utc.Ticks, utc.Kind));
    }

    [Fact]
    public void Encrypted_text_decrypts_with_the_same_key_only()
    {
        // A 32-byte key passed as Base64; its byte values only need to be fixed so that the same
        // key can decrypt.
        string key = Convert.ToBase64String(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());
        string cipher = "api-key: Größe 42".EncryptToBase64(key);

        Assert.NotEqual("api-key: Größe 42", cipher);
        Assert.Equal("api-key: Größe 42", cipher.DecryptFromBase64(key));
        // A 7-byte key is a different key of a different length; any CryptographicException
        // subtype is accepted.
        Assert.ThrowsAny<CryptographicException>(() => cipher.DecryptFromBase64(Convert.ToBase64String(new byte[7])));
    }

    [Fact]
    public void Objects_serialize_handles_as_hex_and_null_as_null()
    {
        var job = new { Printer = "P1", Handle = (nint)255 };
        // The handle 255 is written as the string "FF"; passing writeIndented false gives one
        // line, while the default output is indented.
        Assert.Equal("""{"Printer":"P1","Handle":"FF"}""", job.ToJsonString(writeIndented: false));
        Assert.Contains("\n", job.ToJsonString());
        // A null object gives a null string, not the JSON text null.
        Assert.Null(((object)null!).ToJsonString());
    }

    [Theory]
    [InlineData(0L, "0")]
    [InlineData(0x7FF0A0L, "7FF0A0")]
    [InlineData(-1L, "FFFFFFFFFFFFFFFF")]
    public void Handles_round_trip_as_unprefixed_hex(long value, string hex)
    {
        string json = JsonSerializer.Serialize((nint)value, _json);
        Assert.Equal($"\"{hex}\"", json);
        // On a 64-bit process -1 is written as all sixteen hex digits; reading back the
        // lower-cased text shows that parsing ignores case.
        Assert.Equal((nint)value, JsonSerializer.Deserialize<nint>(json.ToLowerInvariant(), _json));
    }

    /// <summary>
    /// A JSON number, a JSON null and a blank string all fail as JsonException; "0xFF" is a string,
    /// so it gets past that check but then fails hex parsing with FormatException.
    /// </summary>
    [Theory]
    [InlineData("255", typeof(JsonException))]
    [InlineData("null", typeof(JsonException))]
    [InlineData("\" \"", typeof(JsonException))]
    [InlineData("\"0xFF\"", typeof(FormatException))]
    public void Handles_must_arrive_as_hex_strings(string json, Type error)
        => Assert.IsType(error, Record.Exception(() => JsonSerializer.Deserialize<nint>(json, _json)));
}
