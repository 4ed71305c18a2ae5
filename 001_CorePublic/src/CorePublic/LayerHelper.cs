/*
 * Resolves a '::'-separated layer path in the active Rhino document to a layer index. Each missing
 * level is added under its parent in the given colour, and levels that already exist keep their
 * own colour.
 */
using System.Drawing;
using Rhino;
using Rhino.DocObjects;

namespace RENLAVIA.CorePublic;

public static class LayerHelper
{
    /// <summary>
    /// Finds the layer by its full path ("Parent::Child"), creating the missing levels in the given colour.
    /// </summary>
    public static void GetOrCreateLayerByFullName(string fullName, out int layerIndex, Color color)
    {
        var doc = RhinoDoc.ActiveDoc;
        layerIndex = doc.Layers.FindByFullPath(fullName, -1);
        if (layerIndex >= 0)
            return;

        Guid parentId = Guid.Empty;
        string path = null;
        // For 'A::B::C' with only A present, A is found, B is added under A and C under B, so
        // layerIndex ends as C's index. An empty path leaves layerIndex at -1 from the first
        // lookup.
        foreach (var name in fullName.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries))
        {
            path = path == null ? name : path + "::" + name;
            layerIndex = doc.Layers.FindByFullPath(path, -1);
            if (layerIndex < 0)
                layerIndex = doc.Layers.Add(new Layer { Name = name, ParentLayerId = parentId, Color = color });
            parentId = doc.Layers[layerIndex].Id;
        }
    }
}
