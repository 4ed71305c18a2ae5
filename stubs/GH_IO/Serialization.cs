// Stand-in for GH_IO (Grasshopper's file I/O library, not served by any registry): archives of typed items
// and nested chunks, keyed by name and index, written to and read from an XML file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GH_IO.Types;

namespace GH_IO.Types
{
    public enum GH_Types
    {
        gh_bool, gh_int32, gh_double, gh_string, gh_guid, gh_drawing_color, gh_point3d
    }

    public struct GH_Point3D
    {
        public double x, y, z;

        public GH_Point3D(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}

namespace GH_IO.Serialization
{
    public interface GH_ISerializable
    {
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    public interface GH_IChunk
    {
        string Name { get; }
        int Index { get; }
        List<GH_Item> Items { get; }
        int ItemCount { get; }
        List<GH_IChunk> Chunks { get; }
        int ChunkCount { get; }
    }

    public interface GH_IWriter : GH_IChunk
    {
        GH_IWriter CreateChunk(string name);
        GH_IWriter CreateChunk(string name, int index);
        bool RemoveChunk(GH_IChunk chunk);
        void SetString(string name, string value);
        void SetDouble(string name, double value);
        void SetInt32(string name, int value);
        void SetBoolean(string name, bool value);
        void SetGuid(string name, Guid value);
        void SetDrawingColor(string name, Color value);
        void SetPoint3D(string name, GH_Point3D value);
    }

    public interface GH_IReader : GH_IChunk
    {
        GH_IReader FindChunk(string name);
        GH_IReader FindChunk(string name, int index);
        bool ChunkExists(string name);
        bool ItemExists(string name);
        string GetString(string name);
        int GetInt32(string name);
        bool GetBoolean(string name);
        Guid GetGuid(string name);
        bool TryGetString(string name, ref string value);
        bool TryGetDouble(string name, ref double value);
        bool TryGetInt32(string name, ref int value);
        bool TryGetBoolean(string name, ref bool value);
        bool TryGetDrawingColor(string name, ref Color value);
    }

    /// <summary>One named value of an archive; the underscore accessors read it as the stored type.</summary>
    public class GH_Item
    {
        private readonly object m_value;

        public GH_Item(string name, int index, GH_Types type, object value)
        {
            Name = name;
            Index = index;
            Type = type;
            m_value = value;
        }

        public string Name { get; }
        public int Index { get; }
        public GH_Types Type { get; }
        public string _string => (string)m_value;
        public double _double => (double)m_value;
        public int _int32 => (int)m_value;
        public bool _bool => (bool)m_value;
        public Color _drawing_color => (Color)m_value;
        public GH_Point3D _point3d => (GH_Point3D)m_value;
        internal object Value => m_value;
    }

    /// <summary>A chunk holds items and sub-chunks; it is the writer and the reader of the archive.</summary>
    internal class GH_Chunk : GH_IWriter, GH_IReader
    {
        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public GH_Chunk(string name, int index = -1)
        {
            Name = name;
            Index = index;
        }

        public string Name { get; }
        public int Index { get; }
        public List<GH_Item> Items { get; } = new List<GH_Item>();
        public int ItemCount => Items.Count;
        public List<GH_IChunk> Chunks { get; } = new List<GH_IChunk>();
        public int ChunkCount => Chunks.Count;

        public GH_IWriter CreateChunk(string name) => CreateChunk(name, -1);

        public GH_IWriter CreateChunk(string name, int index)
        {
            var chunk = new GH_Chunk(name, index);
            int at = Chunks.FindIndex(c => Same(c.Name, name) && c.Index == index);
            if (at >= 0)
            {
                Chunks[at] = chunk;
            }
            else
            {
                Chunks.Add(chunk);
            }
            return chunk;
        }

        public bool RemoveChunk(GH_IChunk chunk) => Chunks.Remove(chunk);

        public GH_IReader FindChunk(string name) => (GH_IReader)Chunks.FirstOrDefault(c => Same(c.Name, name));

        public GH_IReader FindChunk(string name, int index) =>
            (GH_IReader)Chunks.FirstOrDefault(c => Same(c.Name, name) && c.Index == index);

        public bool ChunkExists(string name) => FindChunk(name) != null;

        public bool ItemExists(string name) => Find(name) != null;

        private GH_Item Find(string name) => Items.FirstOrDefault(i => Same(i.Name, name));

        private void Set(string name, GH_Types type, object value)
        {
            // Every item gets index -1 because this stub offers only the setters without an index,
            // whereas GH_IO's writer also has overloads that store several values under one name
            // by item index.
            var item = new GH_Item(name, -1, type, value);
            int at = Items.FindIndex(i => Same(i.Name, name));
            if (at >= 0)
            {
                Items[at] = item;
            }
            else
            {
                Items.Add(item);
            }
        }

        public void SetString(string name, string value) => Set(name, GH_Types.gh_string, value);
        public void SetDouble(string name, double value) => Set(name, GH_Types.gh_double, value);
        public void SetInt32(string name, int value) => Set(name, GH_Types.gh_int32, value);
        public void SetBoolean(string name, bool value) => Set(name, GH_Types.gh_bool, value);
        public void SetGuid(string name, Guid value) => Set(name, GH_Types.gh_guid, value);
        public void SetDrawingColor(string name, Color value) => Set(name, GH_Types.gh_drawing_color, value);
        public void SetPoint3D(string name, GH_Point3D value) => Set(name, GH_Types.gh_point3d, value);

        private T Get<T>(string name)
        {
            var item = Find(name) ?? throw new KeyNotFoundException($"Item '{name}' not found in chunk '{Name}'");
            return (T)item.Value;
        }

        public string GetString(string name) => Get<string>(name);
        public int GetInt32(string name) => Get<int>(name);
        public bool GetBoolean(string name) => Get<bool>(name);
        public Guid GetGuid(string name) => Get<Guid>(name);

        private bool TryGet<T>(string name, ref T value)
        {
            var item = Find(name);
            if (item == null || !(item.Value is T || item.Value == null && !typeof(T).IsValueType))
            {
                return false;
            }
            value = (T)item.Value;
            return true;
        }

        public bool TryGetString(string name, ref string value) => TryGet(name, ref value);
        public bool TryGetDouble(string name, ref double value) => TryGet(name, ref value);
        public bool TryGetInt32(string name, ref int value) => TryGet(name, ref value);
        public bool TryGetBoolean(string name, ref bool value) => TryGet(name, ref value);
        public bool TryGetDrawingColor(string name, ref Color value) => TryGet(name, ref value);

        internal XElement ToXml()
        {
            // This element layout belongs to this stub and is not GH_IO's own XML archive schema,
            // so files it writes are not Grasshopper .ghx files, and it reads back only what it
            // wrote itself.
            var e = new XElement("chunk", new XAttribute("name", Name), new XAttribute("index", Index));
            foreach (var item in Items)
            {
                var x = new XElement("item", new XAttribute("name", item.Name), new XAttribute("type", item.Type));
                if (item.Value == null)
                {
                    x.Add(new XAttribute("null", true));
                }
                else
                {
                    x.Value = Format(item.Type, item.Value);
                }
                e.Add(x);
            }
            foreach (GH_Chunk chunk in Chunks)
            {
                e.Add(chunk.ToXml());
            }
            return e;
        }

        internal static GH_Chunk FromXml(XElement e)
        {
            var chunk = new GH_Chunk((string)e.Attribute("name"), (int)e.Attribute("index"));
            foreach (var x in e.Elements("item"))
            {
                var type = (GH_Types)Enum.Parse(typeof(GH_Types), (string)x.Attribute("type"));
                chunk.Set((string)x.Attribute("name"), type, x.Attribute("null") != null ? null : Parse(type, x.Value));
            }
            foreach (var x in e.Elements("chunk"))
            {
                chunk.Chunks.Add(FromXml(x));
            }
            return chunk;
        }

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static string Format(GH_Types type, object v)
        {
            switch (type)
            {
                case GH_Types.gh_double:
                    return ((double)v).ToString("R", Inv);
                case GH_Types.gh_drawing_color:
                    return ((Color)v).ToArgb().ToString(Inv);
                case GH_Types.gh_point3d:
                    var p = (GH_Point3D)v;
                    return string.Join(";", new[] { p.x, p.y, p.z }.Select(d => d.ToString("R", Inv)));
                default:
                    return Convert.ToString(v, Inv);
            }
        }

        private static object Parse(GH_Types type, string s)
        {
            switch (type)
            {
                case GH_Types.gh_bool:
                    return bool.Parse(s);
                case GH_Types.gh_int32:
                    return int.Parse(s, Inv);
                case GH_Types.gh_double:
                    return double.Parse(s, Inv);
                case GH_Types.gh_guid:
                    return new Guid(s);
                case GH_Types.gh_drawing_color:
                    return Color.FromArgb(int.Parse(s, Inv));
                case GH_Types.gh_point3d:
                    var d = s.Split(';').Select(t => double.Parse(t, Inv)).ToArray();
                    return new GH_Point3D(d[0], d[1], d[2]);
                default:
                    return s;
            }
        }
    }

    /// <summary>The root of an archive: serializable objects are appended as named chunks.</summary>
    public class GH_Archive
    {
        private GH_Chunk m_root = new GH_Chunk("Archive");

        public bool AppendObject(GH_ISerializable obj, string name) => obj.Write(m_root.CreateChunk(name));

        public bool ExtractObject(GH_ISerializable obj, string name)
        {
            var chunk = m_root.FindChunk(name);
            return chunk != null && obj.Read(chunk);
        }

        public bool WriteToFile(string path, bool overwrite, bool createBackup)
        {
            if (File.Exists(path))
            {
                if (!overwrite)
                {
                    return false;
                }
                if (createBackup)
                {
                    File.Copy(path, path + ".bak", true);
                }
            }
            new XDocument(m_root.ToXml()).Save(path);
            return true;
        }

        public bool ReadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            m_root = GH_Chunk.FromXml(XDocument.Load(path).Root);
            return true;
        }
    }
}
