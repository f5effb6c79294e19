/*
 * Serializes an object to JSON with one of two shared option sets, compact or indented; both
 * accept named floating-point literals such as NaN and get an IntPtr converter on first call.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using CYNOTIA.Cmn.Converters;

namespace CYNOTIA.Cmn.Extensions;

public static class ObjectExtensions
{
    private static bool _convertersAdded = false;
    
    private static readonly JsonSerializerOptions _opts = new JsonSerializerOptions
    {
        WriteIndented = false,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
    };
    
    private static readonly JsonSerializerOptions _optsIndented = new JsonSerializerOptions
    {
        WriteIndented = true,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
    };
    
    public static string? ToJsonString(this object obj, bool writeIndented = true)
    {
        // Converters can only be added before the options are first used to serialize, so this
        // runs before Serialize; the flag stops later calls from adding them again.
        if (!_convertersAdded)
        {
            _opts.Converters.Add(new IntPtrJsonConverter());
            _optsIndented.Converters.Add(new IntPtrJsonConverter());
            _convertersAdded = true;
        }
        
        // A null object gives null, not the JSON text "null".
        if (obj == null)
        {
            return null;
        }
        
        return JsonSerializer.Serialize(obj, writeIndented ? _optsIndented : _opts);
    }
}
