/*
 * Phase of an object, either open or closed with current or outdated results, together with the
 * time of its last run.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino.Geometry;
using Rhino.UI;
using System;

namespace RENLAVIA.CorePublic
{
    public enum Phases
    {
        Open,
        CloseAndUpdated,
        CloseAndOutdated
    }
    public interface IHasPhase
    {
        Phases Phase { get; set; }
        DateTime LastRun { get; set; }

    }

}
