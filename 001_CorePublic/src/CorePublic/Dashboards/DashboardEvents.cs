namespace RENLAVIA.CorePublic.Dashboards;

/// <summary>
/// Dashboard happenings that other parts of the plug-in can listen to.
/// </summary>
public static class DashboardEvents
{
    /// <summary>A floating dashboard window opened: item count, scale, width.</summary>
    public static event Action<int, double, int> EtoDashboardShown;

    public static void RaiseEtoDashboardShown(int itemCount, double scale, int width)
    {
        EtoDashboardShown?.Invoke(itemCount, scale, width);
    }
}
