// Stand-in for Grasshopper (Rhino's plug-in host, not served by any registry): goo, the wrappers in which
// data travels between parameters, and the conversions between them (number, integer, text, boolean,
// colour, guid, any object).
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_GooProxy
    {
    }

    public interface IGH_Goo : GH_ISerializable
    {
        bool IsValid { get; }
        string IsValidWhyNot { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        string ToString();
        IGH_GooProxy EmitProxy();
        bool CastFrom(object source);
        bool CastTo<T>(out T target);
        object ScriptVariable();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        protected GH_Goo()
        {
        }

        protected GH_Goo(T internal_data)
        {
            m_value = internal_data;
        }

        public virtual T Value
        {
            get => m_value;
            set => m_value = value;
        }

        public virtual bool IsValid => m_value != null;
        public virtual string IsValidWhyNot => IsValid ? string.Empty : "No value";
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();

        public override string ToString() =>
            m_value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : m_value?.ToString() ?? "Null";

        public virtual IGH_GooProxy EmitProxy() => null;

        /// <summary>
        /// Every goo type here converts through GH_Convert.TryCast, so the text " 2.5" becomes 2.5
        /// in a GH_Number. In Grasshopper the base GH_Goo&lt;T&gt;.CastFrom accepts nothing and
        /// returns false, and each goo type adds its own conversions by overriding it.
        /// </summary>
        public virtual bool CastFrom(object source)
        {
            if (GH_Convert.TryCast(source, typeof(T), out var value))
            {
                m_value = (T)value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// This tries a plain conversion first and then a goo of the requested type, so a GH_Number
        /// holding 3.6 casts to int as 4. In Grasshopper the base GH_Goo&lt;T&gt;.CastTo sets the
        /// target to default and returns false, and conversions come only from each goo type's own
        /// override.
        /// </summary>
        public virtual bool CastTo<Q>(out Q target)
        {
            if (GH_Convert.TryCast(m_value, typeof(Q), out var value) || (value = GH_Convert.ToGooOf(m_value, typeof(Q))) != null)
            {
                target = (Q)value;
                return true;
            }
            target = default;
            return false;
        }

        public virtual object ScriptVariable() => m_value;

        public virtual bool Write(GH_IWriter writer) => true;

        public virtual bool Read(GH_IReader reader) => true;
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number()
        {
        }

        public GH_Number(double number) : base(number)
        {
        }

        public override string TypeName => "Number";
        public override string TypeDescription => "A double precision number";
        public override IGH_Goo Duplicate() => new GH_Number(m_value);

        public override bool Write(GH_IWriter writer)
        {
            writer.SetDouble("number", m_value);
            return true;
        }

        public override bool Read(GH_IReader reader) => reader.TryGetDouble("number", ref m_value);
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer()
        {
        }

        public GH_Integer(int number) : base(number)
        {
        }

        public override string TypeName => "Integer";
        public override string TypeDescription => "A 32-bit integer";
        public override IGH_Goo Duplicate() => new GH_Integer(m_value);

        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("number", m_value);
            return true;
        }

        public override bool Read(GH_IReader reader) => reader.TryGetInt32("number", ref m_value);
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String()
        {
        }

        public GH_String(string text) : base(text)
        {
        }

        public override string TypeName => "Text";
        public override string TypeDescription => "A piece of text";
        public override IGH_Goo Duplicate() => new GH_String(m_value);

        // A null flag and the text, so that null and empty text both come back.
        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("null", m_value == null);
            writer.SetString("string", m_value ?? string.Empty);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            bool isNull = false;
            reader.TryGetBoolean("null", ref isNull);
            if (!reader.TryGetString("string", ref m_value))
            {
                return false;
            }
            if (isNull)
            {
                m_value = null;
            }
            return true;
        }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean()
        {
        }

        public GH_Boolean(bool value) : base(value)
        {
        }

        public override string TypeName => "Boolean";
        public override string TypeDescription => "A true or false value";
        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);

        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("boolean", m_value);
            return true;
        }

        public override bool Read(GH_IReader reader) => reader.TryGetBoolean("boolean", ref m_value);
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour()
        {
        }

        public GH_Colour(Color colour) : base(colour)
        {
        }

        public override string TypeName => "Colour";
        public override string TypeDescription => "An ARGB colour";
        public override IGH_Goo Duplicate() => new GH_Colour(m_value);
        public override string ToString() => $"{m_value.R},{m_value.G},{m_value.B}" + (m_value.A < 255 ? $",{m_value.A}" : "");

        public override bool Write(GH_IWriter writer)
        {
            writer.SetDrawingColor("color", m_value);
            return true;
        }

        public override bool Read(GH_IReader reader) => reader.TryGetDrawingColor("color", ref m_value);
    }

    public class GH_Guid : GH_Goo<Guid>
    {
        public GH_Guid()
        {
        }

        public GH_Guid(Guid id) : base(id)
        {
        }

        public override string TypeName => "Guid";
        public override string TypeDescription => "A globally unique identifier";
        public override IGH_Goo Duplicate() => new GH_Guid(m_value);

        public override bool Write(GH_IWriter writer)
        {
            writer.SetGuid("guid", m_value);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = reader.GetGuid("guid");
            return true;
        }
    }

    /// <summary>Carries any object that has no goo of its own.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper()
        {
        }

        public GH_ObjectWrapper(object data) : base(data)
        {
        }

        public override string TypeName => m_value?.GetType().Name ?? "Null";
        public override string TypeDescription => "A wrapped object";
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
    }
}

namespace Grasshopper.Kernel
{
    public static partial class GH_Convert
    {
        public static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null:
                    return null;
                case IGH_Goo goo:
                    return goo;
                case double d:
                    return new GH_Number(d);
                case float f:
                    return new GH_Number(f);
                case int i:
                    return new GH_Integer(i);
                case string s:
                    return new GH_String(s);
                case bool b:
                    return new GH_Boolean(b);
                case Color c:
                    return new GH_Colour(c);
                case Guid g:
                    return new GH_Guid(g);
            }
            return (IGH_Goo)ToGeometricGoo(data) ?? new GH_ObjectWrapper(data);
        }

        /// <summary>Data converted to a goo of the given type, as a parameter of that type receives it.</summary>
        internal static IGH_Goo ToGooOf(object data, Type gooType)
        {
            if (data == null || !typeof(IGH_Goo).IsAssignableFrom(gooType))
            {
                return null;
            }
            if (gooType.IsInstanceOfType(data))
            {
                return (IGH_Goo)data;
            }
            if (gooType == typeof(IGH_Goo))
            {
                return ToGoo(data);
            }
            if (gooType == typeof(IGH_GeometricGoo))
            {
                return ToGeometricGoo(data is IGH_Goo wrapped ? wrapped.ScriptVariable() : data);
            }
            if (!gooType.IsAbstract && gooType.GetConstructor(Type.EmptyTypes) != null)
            {
                var goo = (IGH_Goo)Activator.CreateInstance(gooType);
                if (goo.CastFrom(data))
                {
                    return goo;
                }
            }
            if (data is IGH_Goo source)
            {
                var args = new object[1];
                var castTo = typeof(IGH_Goo).GetMethod(nameof(IGH_Goo.CastTo)).MakeGenericMethod(gooType);
                if ((bool)castTo.Invoke(source, args))
                {
                    return (IGH_Goo)args[0];
                }
            }
            return null;
        }

        /// <summary>Converts a value (unwrapping goo) to a plain type: number, integer, text, boolean, colour, guid.</summary>
        internal static bool TryCast(object source, Type target, out object result)
        {
            result = null;
            if (source is IGH_Goo goo && !target.IsInstanceOfType(goo))
            {
                source = goo.ScriptVariable();
            }
            if (source == null)
            {
                return false;
            }
            var type = Nullable.GetUnderlyingType(target) ?? target;
            if (type.IsInstanceOfType(source))
            {
                result = source;
                return true;
            }
            var inv = CultureInfo.InvariantCulture;
            var text = (source as string)?.Trim();
            try
            {
                if (type == typeof(string))
                {
                    result = source is IFormattable f ? f.ToString(null, inv) : source.ToString();
                }
                else if (type == typeof(double) || type == typeof(int))
                {
                    double d = double.NaN;
                    if (text == null)
                    {
                        d = Convert.ToDouble(source, inv);
                    }
                    else if (!double.TryParse(text, NumberStyles.Float, inv, out d) && !double.TryParse(text, out d))
                    {
                        return false;
                    }
                    result = type == typeof(int) ? (object)Convert.ToInt32(Math.Round(d)) : d;
                }
                else if (type == typeof(bool))
                {
                    if (text == null)
                    {
                        result = Convert.ToBoolean(source, inv);
                    }
                    else if (new[] { "true", "yes", "1" }.Contains(text.ToLowerInvariant()))
                    {
                        result = true;
                    }
                    else if (new[] { "false", "no", "0" }.Contains(text.ToLowerInvariant()))
                    {
                        result = false;
                    }
                }
                else if (type == typeof(Color))
                {
                    result = source is int argb ? Color.FromArgb(argb) : text != null ? ColourFromText(text) : null;
                }
                else if (type == typeof(Guid) && Guid.TryParse(text, out var id))
                {
                    result = id;
                }
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return false;
            }
            return result != null;
        }

        // "Red", "255,0,0" or "255,0,0,128" (R,G,B[,A]).
        private static object ColourFromText(string text)
        {
            var named = Color.FromName(text);
            if (named.IsKnownColor)
            {
                return named;
            }
            var parts = text.Split(',');
            if ((parts.Length == 3 || parts.Length == 4) && parts.All(p => int.TryParse(p, out int v) && v >= 0 && v <= 255))
            {
                var v = parts.Select(int.Parse).ToArray();
                return Color.FromArgb(parts.Length == 4 ? v[3] : 255, v[0], v[1], v[2]);
            }
            return null;
        }
    }
}
