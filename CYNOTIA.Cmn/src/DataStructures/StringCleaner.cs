using System.Text.RegularExpressions;

namespace CYNOTIA.Cmn.DataStructures;

/// <summary>
/// Handles white-space and character cleanup tasks for text.
/// </summary>
public class StringCleaner : IStringCleaner<StringCleaner>
{
    public string Cleaned { get; private set; }

    public StringCleaner(string value)
    {
        // Every later step relies on runs of white space already being single spaces.
        Cleaned = TrimExcessiveSpaces(value);
    }

    public bool IsNullOrWhiteSpace => string.IsNullOrWhiteSpace(Cleaned);

    /// <summary>
    /// Each step changes Cleaned in place and returns this instance, so chained calls build on one
    /// another.
    /// </summary>
    public IStringCleaner<StringCleaner> AlphaOnly()
    {
        // Only ASCII letters survive, so accented letters are dropped. The space is kept so the
        // space-replacing steps still have something to act on.
        Cleaned = Regex.Replace(Cleaned, "[^a-zA-Z ]", string.Empty, RegexOptions.Compiled);
        return this;
    }

    public IStringCleaner<StringCleaner> AlphaNumericOnly()
    {
        Cleaned = Regex.Replace(Cleaned, "[^a-zA-Z0-9 ]", string.Empty, RegexOptions.Compiled);
        return this;
    }

    public IStringCleaner<StringCleaner> SpacesToUnderscores()
    {
        Cleaned = Cleaned.Replace(' ', '_');
        return this;
    }

    public IStringCleaner<StringCleaner> SpacesToDashes()
    {
        Cleaned = Cleaned.Replace(' ', '-');
        return this;
    }

    public IStringCleaner<StringCleaner> NoSpaces()
    {
        Cleaned = Cleaned.Replace(" ", string.Empty);
        return this;
    }

    public IStringCleaner<StringCleaner> ToLower()
    {
        Cleaned = Cleaned.ToLowerInvariant();
        return this;
    }

    /// <summary>
    /// Tabs and newlines also become single spaces: "a\t\n b " gives "a b".
    /// </summary>
    private static string TrimExcessiveSpaces(string value)
    {
        // some incoming values can have multiple spaces (ie "important  name" should be "important name".
        value = Regex.Replace(value, @"\s+", " ", RegexOptions.Compiled);
        // more than one inner space is handled by the regex above, however trim is still a needed measure.
        return value.Trim();
    }
}
