namespace CYNOTIA.Ops.PrintAgent.Old.Domain;

/// <summary>Resolves runtime file locations relative to current directory then install directory.</summary>
public static class AgentPaths
{
    /// <summary>Installation directory derived from the running executable.</summary>
    public static string InstallDirectory { get; } = Path.GetDirectoryName(Environment.ProcessPath) ?? AppContext.BaseDirectory;

    /// <summary>Resolves a data or configuration file; current directory wins when present.</summary>
    public static string ResolveDataFile(string fileName)
    {
        // A file in the working folder overrides the install copy, so running from another folder
        // can select a different database.
        var current = Path.Combine(Environment.CurrentDirectory, fileName);
        return File.Exists(current) ? current : Path.Combine(InstallDirectory, fileName);
    }

    /// <summary>Resolves a bundled data directory; current directory wins when present.</summary>
    public static string ResolveDataDirectory(string directoryName)
    {
        // Only an existing directory wins; otherwise the install path is returned even if it does
        // not exist either.
        var current = Path.Combine(Environment.CurrentDirectory, directoryName);
        return Directory.Exists(current) ? current : Path.Combine(InstallDirectory, directoryName);
    }
}
