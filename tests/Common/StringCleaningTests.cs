/*
 * Checks how scanned text is normalized, cleaned and compressed. A raw label is trimmed with
 * NormalizeScan, then chained through StringCleaner operations into a lower-case key, and the
 * untrimmed text is round-tripped through StringCompressor. The theories pin how the cleaner
 * treats white space and blank input, how null and blank scans differ, and how the compressor
 * handles blank text, empty input and bytes it did not produce.
 */
using System.IO;
using CYNOTIA.Cmn.DataStructures;

namespace CYNOTIA.Tests.Common;

// J1: clean and compress strings.
public class StringCleaningTests
{
    [Fact]
    public void Scanned_label_is_trimmed_cleaned_into_a_key_and_compressed_losslessly()
    {
        // The scan has a tab and spaces in front, CR LF and a space behind, a non-ASCII letter and
        // a run of three inner spaces, so every step below has something to remove or keep.
        const string raw = "\t  Kühl   Pallet #42\r\n ";
        string scan = raw.NormalizeScan();
        // Only the ends are trimmed; the three inner spaces survive.
        Assert.Equal("Kühl   Pallet #42", scan);

        IStringCleaner<StringCleaner> cleaner = new StringCleaner(scan);
        // Trace: AlphaNumericOnly drops the ü and the # to give "Khl Pallet 42" with single gaps,
        // SpacesToUnderscores makes "Khl_Pallet_42", and ToLower gives the key.
        Assert.Equal("khl_pallet_42", cleaner.AlphaNumericOnly().SpacesToUnderscores().ToLower().Cleaned);

        // The round trip is lossless on the raw text, including its surrounding white space and
        // the non-ASCII letter.
        Assert.Equal(raw, StringCompressor.Decompress(StringCompressor.Compress(raw)));
    }

    [Theory]
    [InlineData("alpha", "O'Neil-Smith 3rd", "ONeilSmith rd")]
    [InlineData("dashes", " Zone \t North\n\nEast ", "Zone-North-East")]
    [InlineData("nospaces", "Zone  North East", "ZoneNorthEast")]
    public void Cleaner_collapses_white_space_before_each_operation(string op, string input, string expected)
    {
        var cleaner = new StringCleaner(input);
        // Row one drops the apostrophe, the hyphen and the digit 3 but keeps one space per gap;
        // row two turns the tab, the newlines and the space runs into one dash per gap and loses
        // the ends; row three removes every space.
        IStringCleaner<StringCleaner> result = op switch
        {
            "alpha" => cleaner.AlphaOnly(),
            "dashes" => cleaner.SpacesToDashes(),
            _ => cleaner.NoSpaces(),
        };
        Assert.Equal(expected, result.Cleaned);
    }

    [Theory]
    [InlineData(" \t\r\n ", false, true)]
    [InlineData("#1 - 2", true, true)]
    [InlineData("#1 b", true, false)]
    public void Input_is_blank_when_nothing_survives_cleaning(string input, bool alphaOnly, bool blank)
    {
        var cleaner = new StringCleaner(input);
        if (alphaOnly)
        {
            cleaner.AlphaOnly();
        }
        // Row one is blank with no operation at all; in row two "#1 - 2" has no letters, so
        // AlphaOnly leaves nothing, while row three keeps "b".
        Assert.Equal(blank, cleaner.IsNullOrWhiteSpace);
    }

    /// <summary>
    /// Null stays null, but white space alone normalizes to an empty string.
    /// </summary>
    [Theory]
    [InlineData(null, null)]
    [InlineData(" \r\n", "")]
    public void Normalizing_an_empty_scan_keeps_null_and_blanks_apart(string? scan, string? expected)
        => Assert.Equal(expected, scan.NormalizeScan());

    [Fact]
    public void Compressor_maps_blank_text_to_no_bytes_and_no_bytes_to_null_and_rejects_foreign_data()
    {
        // Text that is only white space compresses to no bytes at all.
        Assert.Empty(StringCompressor.Compress("  \t "));
        Assert.Null(StringCompressor.Decompress([]));
        // Four arbitrary bytes are not valid compressed data, so they are refused rather than
        // decoded.
        Assert.Throws<InvalidDataException>(() => StringCompressor.Decompress([1, 2, 3, 4]));
    }
}
