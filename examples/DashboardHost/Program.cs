// The example host: does Grasshopper's part for the RENLAVIA Dashboards plug-in, and no more. It loads the
// plug-in from its .gha, lists what it brings, places a Dashboard Item per "Name=Value[/Max]" argument and a
// Dashboard Show, wires and solves them, prints the runtime messages and runs the UI loop until the last
// window is closed. With --viewport the Show draws into the Rhino view instead of its floating window.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        new Eto.Forms.Application();
        var server = Instances.ComponentServer;
        if (!server.LoadExternalAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RENLAVIA.Dashboards.gha")))
        {
            Console.Error.WriteLine("RENLAVIA.Dashboards.gha could not be loaded");
            return 1;
        }
        foreach (var library in server.Libraries)
            Console.WriteLine($"{library.Name} {library.Version}");
        foreach (var proxy in server.ObjectProxies.Where(p => p.Desc.Category == "RENLAVIA"))
            Console.WriteLine($"  {proxy.Desc.Name} [{proxy.Desc.Category} > {proxy.Desc.SubCategory}] {proxy.Exposure}");

        var doc = new GH_Document();
        Instances.ActiveCanvas.Document = doc;
        var show = Place(doc, "LINK Dashboard Show");
        foreach (var arg in args.Where(a => a.Contains('=')))
        {
            var parts = arg.Split('=', '/');
            var item = Place(doc, "LINK Dashboard Item");
            ((Param_String)Input(item, "Name")).SetPersistentData(parts[0]);
            ((Param_Number)Input(item, "_Value")).SetPersistentData(double.Parse(parts[1]));
            if (parts.Length > 2)
                ((Param_Number)Input(item, "_MaxValue")).SetPersistentData(double.Parse(parts[2]));
            show.Params.Input[0].AddSource(item.Params.Output.First(p => p.Name == "DashboardItem"));
        }

        if (args.Contains("--viewport"))
        {
            // as a user does: the Show component's menu, Draw Mode "Viewport"
            var menu = new ContextMenuStrip();
            show.AppendMenuItems(menu);
            menu.Items.OfType<ToolStripControlHost>().SelectMany(h => h.Control.Controls.OfType<ComboBox>())
                .First(c => c.Items.Contains("Viewport")).SelectedItem = "Viewport";
            Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.Show();
        }

        doc.NewSolution(false);
        foreach (var obj in doc.Objects.OfType<IGH_ActiveObject>())
            foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
                foreach (var message in obj.RuntimeMessages(level))
                    Console.WriteLine($"{obj.Name} {level}: {message}");

        var closed = new Timer { Interval = 500 };
        closed.Tick += (s, e) =>
        {
            if (!Application.OpenForms.Cast<Form>().Any(f => f.Visible))
                Application.Exit();
        };
        closed.Start();
        Application.Run();
        return 0;
    }

    static GH_Component Place(GH_Document doc, string name)
    {
        var component = (GH_Component)Instances.ComponentServer.ObjectProxies.First(p => p.Desc.Name == name && p.Exposure != GH_Exposure.hidden).CreateInstance();
        doc.AddObject(component, false);
        return component;
    }

    static IGH_Param Input(GH_Component component, string name) => component.Params.Input.First(p => p.Name == name);
}
