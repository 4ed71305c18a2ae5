namespace RENLAVIA.CorePublic.IFC;

/// <summary>
/// Gemensam plats för sökväg som ska importeras som IFC.
/// </summary>
public static class PendingIfcImportPath
{
    private static readonly object _lock = new object();
    private static string? _path;

    public static void Set(string path)
    {
        lock (_lock) { _path = path; }
    }

    public static string? Take()
    {
        lock (_lock)
        {
            // Read and clear under one lock, so a pending path is handed to one caller only.
            string? p = _path;
            _path = null;
            return p;
        }
    }
}
