// Stand-in for Grasshopper (Rhino's plug-in host, not served by any registry): the host's global instances
// (the active canvas and the component server) and the loader that finds the objects of a plug-in (.gha).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        private static GH_Canvas s_canvas;
        private static GH_ComponentServer s_server;

        /// <summary>The canvas showing the active document; made on first use when the host sets none, and null
        /// when there is no display to show it on (the host running headless).</summary>
        public static GH_Canvas ActiveCanvas
        {
            get
            {
                try
                {
                    return s_canvas ?? (s_canvas = new GH_Canvas());
                }
                catch (TypeInitializationException)
                {
                    return null;
                }
            }
            set => s_canvas = value;
        }

        public static GH_ComponentServer ComponentServer => s_server ?? (s_server = new GH_ComponentServer());

        private static GH_PreviewConduit s_preview;

        /// <summary>Starts the conduit that draws the previews of the canvas's document into the Rhino views.</summary>
        internal static void EnablePreview()
        {
            if (s_preview == null)
            {
                s_preview = new GH_PreviewConduit { Enabled = true };
            }
        }

        /// <summary>Repaints the canvas if it shows this document and, when asked, the Rhino views.</summary>
        internal static void Repaint(GH_Document doc, bool views)
        {
            if (doc != null && s_canvas?.Document == doc)
            {
                s_canvas.Invalidate();
            }
            if (views)
            {
                Rhino.RhinoDoc.ActiveDoc?.Views.Redraw();
            }
        }
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>What a plug-in says about itself; the loader makes one of each subclass it finds.</summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => GetType().Assembly.GetName().Name;
        public virtual string Version => GetType().Assembly.GetName().Version.ToString();
        public virtual string Description => string.Empty;
        public virtual Bitmap Icon => null;
        public virtual Guid Id => Guid.Empty;
    }

    public interface IGH_ObjectProxy
    {
        IGH_InstanceDescription Desc { get; }
        GH_Exposure Exposure { get; }
        Bitmap Icon { get; }
        Guid Guid { get; }
        Type Type { get; }
        IGH_DocumentObject CreateInstance();
    }

    public class GH_ComponentServer
    {
        private readonly List<IGH_ObjectProxy> m_proxies = new List<IGH_ObjectProxy>();
        private readonly List<GH_AssemblyInfo> m_libraries = new List<GH_AssemblyInfo>();
        private readonly HashSet<Assembly> m_assemblies = new HashSet<Assembly>();

        internal GH_ComponentServer()
        {
            Register(typeof(GH_ComponentServer).Assembly);
        }

        public IList<IGH_ObjectProxy> ObjectProxies => m_proxies.AsReadOnly();
        public IList<GH_AssemblyInfo> Libraries => m_libraries.AsReadOnly();

        /// <summary>
        /// Loads a plug-in and registers its GH_AssemblyInfo and document objects, and those of the libraries
        /// it brings along that are built on Grasshopper too.
        /// </summary>
        public bool LoadExternalAssembly(string path)
        {
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(path);
            }
            catch (Exception e) when (e is IOException || e is BadImageFormatException || e is ArgumentException)
            {
                return false;
            }
            Register(assembly);
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                Assembly library;
                try
                {
                    library = Assembly.Load(name);
                }
                catch (IOException)
                {
                    var file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), name.Name + ".dll");
                    library = File.Exists(file) ? Assembly.LoadFrom(file) : null;
                }
                if (library != null && library.GetReferencedAssemblies().Any(n => n.Name == typeof(GH_ComponentServer).Assembly.GetName().Name))
                {
                    Register(library);
                }
            }
            return true;
        }

        private void Register(Assembly assembly)
        {
            if (!m_assemblies.Add(assembly))
            {
                return;
            }
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (var type in types)
            {
                bool wanted = typeof(GH_AssemblyInfo).IsAssignableFrom(type) || typeof(IGH_DocumentObject).IsAssignableFrom(type);
                if (!wanted || !type.IsVisible || type.IsAbstract || type.ContainsGenericParameters || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    continue;
                }
                object instance;
                try
                {
                    instance = Activator.CreateInstance(type);
                }
                catch (TargetInvocationException)
                {
                    continue;
                }
                if (instance is GH_AssemblyInfo info)
                {
                    m_libraries.Add(info);
                }
                else if (instance is IGH_DocumentObject obj && m_proxies.All(p => p.Guid != obj.ComponentGuid))
                {
                    m_proxies.Add(new ObjectProxy(obj));
                }
            }
        }

        public IGH_DocumentObject EmitObject(Guid id) => m_proxies.FirstOrDefault(p => p.Guid == id)?.CreateInstance();

        internal static Type FindType(string fullName) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);

        private class ObjectProxy : IGH_ObjectProxy
        {
            public ObjectProxy(IGH_DocumentObject sample)
            {
                var desc = new GH_InstanceDescription();
                desc.CopyFrom(sample);
                Desc = desc;
                Exposure = sample.Exposure;
                Icon = (sample as GH_DocumentObject)?.IconInternal;
                Guid = sample.ComponentGuid;
                Type = sample.GetType();
            }

            public IGH_InstanceDescription Desc { get; }
            public GH_Exposure Exposure { get; }
            public Bitmap Icon { get; }
            public Guid Guid { get; }
            public Type Type { get; }

            public IGH_DocumentObject CreateInstance() => (IGH_DocumentObject)Activator.CreateInstance(Type);
        }
    }
}
