namespace RENLAVIA.CorePublic.Dashboards;

/// <summary>
/// The open floating dashboard windows, one per Show component instance.
/// </summary>
public static class EtoDashboardRegistry
{
    private static readonly Dictionary<Guid, DashboardFloatingWindow> windows = new Dictionary<Guid, DashboardFloatingWindow>();

    public static bool TryGet(Guid id, out DashboardFloatingWindow window) => windows.TryGetValue(id, out window);

    public static DashboardFloatingWindow GetOrCreate(Guid id, Func<DashboardFloatingWindow> create)
    {
        if (!windows.TryGetValue(id, out var window))
        {
            windows[id] = window = create();
            window.Closed += (_, _) => windows.Remove(id); // a closed window cannot be shown again
        }
        return window;
    }

    // forgets the window and closes it
    public static void Remove(Guid id)
    {
        if (windows.TryGetValue(id, out var window))
        {
            windows.Remove(id);
            window.Close();
        }
    }
}
