/*
 * Pairs a piece of Rhino geometry with object attributes so it can be measured and baked into a
 * Rhino document. Baking copies the attributes, adds the current date and time to the name, places
 * the object on a chosen layer and reports the new object IDs. The collection extensions bake a
 * whole set onto one layer, group the objects under one undo record and compute their combined
 * bounding box.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Drawing;

using RENLAVIA.CorePublic;

namespace RENLAVIA.Core.Pdf
{
  public class PdfRhinoObject
  {
    public Rhino.DocObjects.ObjectAttributes Attributes { get; set; }
    public Rhino.Geometry.GeometryBase Geometry { get; set; }
    public bool ZoomToObject { get; set; }

    Rhino.Geometry.BoundingBox bbox;
    /// <summary>
    /// Reads through the virtual GetBoundingBox, so a subclass can replace what the setter stored.
    /// </summary>
    public Rhino.Geometry.BoundingBox BBox
    {
      get => this.GetBoundingBox();
      set => this.bbox = value;
    }

    virtual public Rhino.Geometry.BoundingBox GetBoundingBox() => this.bbox;

    public PdfRhinoObject(Rhino.Geometry.GeometryBase geometry, Rhino.DocObjects.ObjectAttributes attributes = null, bool zoomToObject = true)
    {
      this.Geometry = geometry;
      this.Attributes = attributes ?? new Rhino.DocObjects.ObjectAttributes();
      this.ZoomToObject = zoomToObject;
      if (this.Geometry != null)
      {
        // Text gets a zero-size box at its plane origin instead of its full extent; null geometry
        // leaves the default box.
        if (this.Geometry is Rhino.Geometry.TextEntity t)
        {
          this.BBox = new Rhino.Geometry.BoundingBox(t.Plane.Origin, t.Plane.Origin);
          return;
        }
        this.BBox = this.Geometry.GetBoundingBox(false);
      }
    }

    protected PdfRhinoObject() { }

    virtual public void BakeObject(Rhino.RhinoDoc doc, string layerName, List<Guid> ids)
    {
      LayerHelper.GetOrCreateLayerByFullName(layerName, out int index, System.Drawing.Color.DarkGreen);
      this.BakeObject(doc, index, ids);
    }

    virtual public void BakeObject(Rhino.RhinoDoc doc, int layerIndex, List<Guid> ids)
    {
      // Attributes are duplicated, so the stored ones keep their layer and name across repeated
      // bakes.
      var attributes = this.Attributes.Duplicate();
      attributes.LayerIndex = layerIndex;
      attributes.Name = $"{DateTime.Now.ToShortDateString()}, {DateTime.Now.ToShortTimeString()}  {attributes.Name}";

      if (this.Geometry is TextEntity te)
      {
        ids.Add(doc.Objects.AddText(te, attributes));
        return;
      }

      ids.Add(doc.Objects.Add(this.Geometry, attributes));
    }
  }
  public static class PdfRhinoObjectExtensions
  {
    /// <summary>
    /// Union of all boxes, preferring each object's geometry box and falling back to its stored
    /// box; an empty set gives Unset.
    /// </summary>
    public static Rhino.Geometry.BoundingBox GetBoundingBox(this IEnumerable<PdfRhinoObject> objects, bool accurate)
    {
      Rhino.Geometry.BoundingBox? bbox = null;
      foreach (var o in objects)
        if (bbox.HasValue)
          bbox = Rhino.Geometry.BoundingBox.Union(bbox.Value, o.Geometry?.GetBoundingBox(accurate) ?? o.GetBoundingBox());
        else
          bbox = o.Geometry?.GetBoundingBox(accurate) ?? o.GetBoundingBox();
      return bbox ?? Rhino.Geometry.BoundingBox.Unset;
    }

    public static void Bake(this IEnumerable<PdfRhinoObject> objects, Rhino.RhinoDoc doc, string layerPrefix, List<Guid> ids)
    {
      if (doc is null)
        return;

      var undo = doc.BeginUndoRecord("Baking objects...");

      // A prefix such as "Proj" gives the layer "Proj::EP_Model_Outputs::Baked"; with no prefix,
      // the layer path starts at EP_Model_Outputs.
      if (!string.IsNullOrEmpty(layerPrefix))
        layerPrefix += "::";

      LayerHelper.GetOrCreateLayerByFullName(layerPrefix + "EP_Model_Outputs::Baked", out int index, System.Drawing.Color.Black);

      List<Guid> tempIds = new List<Guid>();
      foreach (var o in objects)
      {
        o.BakeObject(doc, index, tempIds);
      }

      var random = new System.Random();

      // All baked objects share one group with a random zero-padded six-digit name; the caller's
      // list receives the IDs only after grouping.
      doc.Groups.Add($"EP_Group {random.Next(0, 99999):D6}", tempIds);
      doc.EndUndoRecord(undo);
      ids.AddRange(tempIds);
    }
  }
}
