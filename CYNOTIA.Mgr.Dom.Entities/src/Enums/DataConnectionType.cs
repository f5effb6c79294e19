namespace CYNOTIA.Mgr.Dom.Entities.Enums;

/// <summary>
/// Values are grouped in blocks of one hundred by kind, so a new provider takes the next free
/// number inside its own block.
/// </summary>
public enum DataConnectionType
{
    // File transfer protocols (0-99)
    Ftp = 0,
    Ftps = 1,
    Sftp = 2,
    Nfs = 3,
    Smb = 4,

    // Database providers (100-199)
    SqlServer = 100,
    PostgreSql = 101,

    // Cloud storage (200-299)
    AzureBlobStorage = 200,
}
