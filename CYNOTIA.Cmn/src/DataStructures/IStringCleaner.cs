/*
 * Declares a chainable string cleaner: each transform method returns a cleaner, so calls can be
 * strung together before reading Cleaned.
 */
namespace CYNOTIA.Cmn.DataStructures;

public interface IStringCleaner<T> where T : IStringCleaner<T>
{
	string Cleaned { get; }
	bool IsNullOrWhiteSpace { get; }
	IStringCleaner<T> AlphaOnly();
	IStringCleaner<T> AlphaNumericOnly();
	IStringCleaner<T> SpacesToUnderscores();
	IStringCleaner<T> SpacesToDashes();
	IStringCleaner<StringCleaner> NoSpaces();
	IStringCleaner<StringCleaner> ToLower();
}
