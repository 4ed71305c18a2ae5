// Stand-in for Grasshopper (Rhino's plug-in host, not served by any registry): data trees, i.e. branches of
// goo kept in path order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        private readonly int[] m_indices;

        public GH_Path(params int[] args)
        {
            m_indices = (int[])args.Clone();
        }

        public GH_Path(GH_Path other) : this(other.m_indices)
        {
        }

        internal static GH_Path Parse(string text) =>
            new GH_Path(text.Trim('{', '}').Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray());

        public override string ToString() => "{" + string.Join(";", m_indices) + "}";

        public override bool Equals(object obj) => obj is GH_Path other && CompareTo(other) == 0;

        public override int GetHashCode() => m_indices.Aggregate(17, (h, i) => h * 31 + i);

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(m_indices.Length, other.m_indices.Length); i++)
            {
                int c = m_indices[i].CompareTo(other.m_indices[i]);
                if (c != 0)
                {
                    return c;
                }
            }
            return m_indices.Length.CompareTo(other.m_indices.Length);
        }
    }

    public interface IGH_StructureEnumerator : IEnumerable<IGH_Goo>
    {
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int PathCount { get; }
        int DataCount { get; }
        IList get_Branch(GH_Path path);
        IGH_StructureEnumerator AllData(bool skipNulls);
    }

    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        private readonly SortedList<GH_Path, List<T>> m_data = new SortedList<GH_Path, List<T>>();

        public IList<GH_Path> Paths => m_data.Keys;
        public IList<List<T>> Branches => m_data.Values;
        public int PathCount => m_data.Count;
        public int DataCount => m_data.Values.Sum(b => b.Count);

        internal List<T> EnsurePath(GH_Path path)
        {
            if (!m_data.TryGetValue(path, out var branch))
            {
                m_data.Add(path, branch = new List<T>());
            }
            return branch;
        }

        public IList get_Branch(GH_Path path) => m_data.TryGetValue(path, out var branch) ? branch : null;

        public void Append(T data) => Append(data, new GH_Path(0));

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        public void Clear() => m_data.Clear();

        public List<T> FlattenData() => this.ToList();

        public IGH_StructureEnumerator AllData(bool skipNulls) =>
            new Enumerator(this.Where(g => !skipNulls || g != null).Cast<IGH_Goo>());

        public IEnumerator<T> GetEnumerator() => m_data.Values.SelectMany(b => b).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private class Enumerator : IGH_StructureEnumerator
        {
            private readonly IEnumerable<IGH_Goo> m_items;

            public Enumerator(IEnumerable<IGH_Goo> items)
            {
                m_items = items;
            }

            public IEnumerator<IGH_Goo> GetEnumerator() => m_items.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
