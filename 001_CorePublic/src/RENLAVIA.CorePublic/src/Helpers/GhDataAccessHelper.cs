using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace RENLAVIA.CorePublic;

/// <summary>
/// Reads component inputs by index or by name. Inputs that are missing or hold no data give the
/// default (null for nullable types); the pass-through forms keep the given value instead.
/// </summary>
public static class GhDataAccessHelper
{
    public static T Fetch<T>(this IGH_DataAccess DA, GH_Component comp, string name)
    {
        return Fetch<T>(DA, comp, comp.Params.IndexOfInputParam(name));
    }

    public static T Fetch<T>(this IGH_DataAccess DA, GH_Component comp, int index)
    {
        if (index < 0)
            return default;

        var underlying = Nullable.GetUnderlyingType(typeof(T));
        if (underlying is null)
        {
            T value = default;
            return DA.GetData(index, ref value) ? value : default;
        }

        // int?, double?, bool?: read the plain value, no data stays null
        IGH_Goo goo = null;
        if (!DA.GetData(index, ref goo) || goo is null)
            return default;
        return (T)Convert.ChangeType(goo.ScriptVariable(), underlying);
    }

    public static GH_Structure<T> FetchTree<T>(this IGH_DataAccess DA, GH_Component comp, int index) where T : IGH_Goo
    {
        return DA.GetDataTree(index, out GH_Structure<T> tree) ? tree : new GH_Structure<T>();
    }

    public static void FetchPassThrough<T>(this IGH_DataAccess DA, GH_Component comp, string name, ref T value)
    {
        int index = comp.Params.IndexOfInputParam(name);
        T fetched = default;
        if (index >= 0 && DA.GetData(index, ref fetched))
            value = fetched;
    }

    public static void FetchListPassThrough<T>(this IGH_DataAccess DA, GH_Component comp, string name, ref List<T> value)
    {
        int index = comp.Params.IndexOfInputParam(name);
        var fetched = new List<T>();
        if (index >= 0 && DA.GetDataList(index, fetched) && fetched.Count > 0)
            value = fetched;
    }
}
