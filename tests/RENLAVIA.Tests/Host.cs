using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RENLAVIA.Tests
{
    /// <summary>
    /// Does the host's part for the tests, as the example host does: one UI thread for every window,
    /// the plug-in loaded from its .gha, components placed in a document by their names.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Work for the single UI thread. The queue is never completed, so its loop runs for the
        /// life of the test process.
        /// </summary>
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        /// <summary>
        /// Runs once, on first use of Host, so every test shares one UI thread and one loaded
        /// plug-in.
        /// </summary>
        static Host()
        {
            var thread = new Thread(() =>
            {
                // Made on this thread before the plug-in loads, so every window belongs to the
                // thread that runs the queue.
                new Eto.Forms.Application();
                Instances.ComponentServer.LoadExternalAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RENLAVIA.Dashboards.gha"));
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true };
            // WinForms controls need a single-threaded apartment, and SetApartmentState throws
            // once the thread has started.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>Runs a test body on the UI thread and rethrows what it throws.</summary>
        public static void Run(Action body)
        {
            // The body runs on the UI thread while the calling thread blocks. Calling Run from
            // inside a body deadlocks, because the only consumer is then busy waiting on itself.
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            // Wrapped, so the original stack trace survives as the inner exception.
            if (error != null)
                throw new Exception(error.Message, error);
        }

        /// <summary>Lets the UI loop handle what is posted to it.</summary>
        public static void Pump()
        {
            // About 50 ms of message handling, and only on the calling thread's queue, so call it
            // from a Run body. Anything posted later is not handled.
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>A new document on the canvas; the objects of the one before are removed, as on closing it.</summary>
        public static GH_Document NewDocument()
        {
            // Null on the first call. The objects are told they are removed, so what they opened
            // is let go before the next test.
            var old = Instances.ActiveCanvas.Document;
            foreach (var obj in old?.Objects.OfType<GH_DocumentObject>().ToList() ?? new List<GH_DocumentObject>())
                obj.RemovedFromDocument(old);
            var doc = new GH_Document();
            Instances.ActiveCanvas.Document = doc;
            return doc;
        }

        public static GH_Component Place(GH_Document doc, string name, bool hidden = false)
        {
            // First throws when no component matches. The hidden flag picks between a hidden and a
            // shown component of the same name.
            var proxy = Instances.ComponentServer.ObjectProxies.First(p => p.Desc.Name == name && (p.Exposure == GH_Exposure.hidden) == hidden);
            var component = (GH_Component)proxy.CreateInstance();
            doc.AddObject(component, false);
            return component;
        }

        public static IGH_Param Input(this GH_Component component, string name) => component.Params.Input.First(p => p.Name == name);

        public static IGH_Param Output(this GH_Component component, string name) => component.Params.Output.First(p => p.Name == name);

        /// <summary>Sets an input's own (persistent) data, as a user typing values into it.</summary>
        public static void Set(this GH_Component component, string input, params object[] values)
        {
            var param = component.Input(input);
            // SetPersistentData is not on IGH_Param, so it is found by signature. The values go in
            // as one object[] argument. GetMethod gives null for a parameter without it, and the
            // call then fails.
            param.GetType().GetMethod("SetPersistentData", new[] { typeof(object[]) }).Invoke(param, new object[] { values });
        }

        /// <summary>The values an output holds after a solution.</summary>
        public static T[] Values<T>(this GH_Component component, string output)
        {
            // AllData(true) skips nulls. A value that is not a T is cast from its ScriptVariable,
            // which throws when that is not a T either.
            return component.Output(output).VolatileData.AllData(true)
                .Select(goo => goo is T t ? t : (T)goo.ScriptVariable()).ToArray();
        }

        /// <summary>The context menus open on the screen (the WinForms strips behind Eto's ContextMenu), oldest first.</summary>
        public static ContextMenuStrip[] OpenMenus()
        {
            // A private static field of ToolStripManager, read by name. OfType drops targets
            // already collected, since a collected WeakReference gives null.
            var strips = (System.Collections.Generic.List<WeakReference>)typeof(ToolStripManager)
                .GetField("toolstrips", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            return strips.Select(w => w.Target).OfType<ContextMenuStrip>().Where(m => m.Visible).ToArray();
        }

        /// <summary>What a control shows on the screen: its last painting, no new frame drawn.</summary>
        public static System.Drawing.Bitmap Shot(Control control)
        {
            var bitmap = new System.Drawing.Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, control.Width, control.Height));
            return bitmap;
        }

        /// <summary>Raises a control's protected event handler (OnMouseMove, OnKeyDown...), as the windowing system does.</summary>
        public static void Raise(this Control control, string handler, EventArgs e) =>
            control.GetType().GetMethod(handler, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
                .Invoke(control, new object[] { e });

        public static GH_Component Item(GH_Document doc, string name, double value, System.Drawing.Color color)
        {
            var item = Place(doc, "LINK Dashboard Item");
            item.Set("Name", name);
            item.Set("_Value", value);
            item.Set("_Color", color);
            return item;
        }
    }
}
