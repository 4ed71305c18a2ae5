using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic.Components;

namespace RENLAVIA.CorePublic;

/// <summary>
/// Reads component inputs by index or by name. Inputs that are missing or hold no data give the
/// default (null for nullable types); the pass-through forms keep the given value instead, and read an input
/// a pass-through component has hidden from the data it last held.
/// </summary>
public static class GhDataAccessHelper
{
    public static T Fetch<T>(this IGH_DataAccess DA, GH_Component comp, string name)
    {
        // An unknown name gives a negative index, which the index overload turns into the default.
        return Fetch<T>(DA, comp, comp.Params.IndexOfInputParam(name));
    }

    public static T Fetch<T>(this IGH_DataAccess DA, GH_Component comp, int index)
    {
        if (index < 0)
            return default;

        // For a nullable T, the data is read as goo and its plain script value is converted to the
        // underlying type. Missing data therefore stays null, not 0 or false.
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
        // Convert.ChangeType throws when the value cannot become the underlying type, for example
        // text into int?.
        return (T)Convert.ChangeType(goo.ScriptVariable(), underlying);
    }

    public static GH_Structure<T> FetchTree<T>(this IGH_DataAccess DA, GH_Component comp, int index) where T : IGH_Goo
    {
        // A failed read gives an empty tree, never null.
        return DA.GetDataTree(index, out GH_Structure<T> tree) ? tree : new GH_Structure<T>();
    }

    public static void FetchPassThrough<T>(this IGH_DataAccess DA, GH_Component comp, string name, ref T value)
    {
        int index = comp.Params.IndexOfInputParam(name);
        T fetched = default;
        // An existing input wins when it has data. Hidden data is used only when the input is
        // absent from the component. Otherwise value keeps what the caller passed.
        if (index >= 0 && DA.GetData(index, ref fetched))
            value = fetched;
        else if (index < 0 && HiddenData<T>(comp, name) is { Count: > 0 } hidden)
            value = hidden[0];
    }

    public static void FetchListPassThrough<T>(this IGH_DataAccess DA, GH_Component comp, string name, ref List<T> value)
    {
        int index = comp.Params.IndexOfInputParam(name);
        var fetched = new List<T>();
        // An empty list counts as no data, so the caller's list is kept.
        if (index >= 0 && DA.GetDataList(index, fetched) && fetched.Count > 0)
            value = fetched;
        else if (index < 0 && HiddenData<T>(comp, name) is { Count: > 0 } hidden)
            value = hidden;
    }

    // the data a hidden input of a pass-through component held when it was last solved (or read from a file)
    private static List<T> HiddenData<T>(GH_Component comp, string name)
    {
        var values = new List<T>();
        // Only LINK_PassthroughComponent keeps hidden data. Items that are neither T nor castable
        // to T are dropped.
        if (comp is LINK_PassthroughComponent passthrough && passthrough.DefaultValues.TryGetValue(name, out var data))
            foreach (var goo in data.AllData(true).OfType<IGH_Goo>())
                if (goo is T t || goo.CastTo(out t))
                    values.Add(t);
        return values;
    }
}
