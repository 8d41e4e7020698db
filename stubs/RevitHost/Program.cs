// Stand-in of the host CAD program: not the real host. It reads an add-in manifest, calls the
// add-in's OnStartup, opens a model file (the format is explained at the top of stubs/model.txt)
// as the active document, clicks each push button the add-in added, then calls OnShutdown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace RevitHost
{
  /// <summary>
  /// Unlike Revit, this host opens a text model file only after the add-ins have started, and it
  /// clicks each push button once, in the order the buttons were added.
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      if (args.Length != 2)
      {
        Console.Error.WriteLine("usage: RevitHost.exe <add-in manifest> <model file>");
        return 2;
      }
      UIControlledApplication ui_application = new UIControlledApplication();
      List<IExternalApplication> applications = new List<IExternalApplication>();
      XmlDocument manifest = new XmlDocument();
      manifest.Load(args[0]);
      // Only Application entries are loaded. Revit also loads Command entries into its External
      // Tools menu.
      foreach (XmlElement addin in manifest.SelectNodes("/RevitAddIns/AddIn[@Type='Application']"))
      {
        string assembly = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), addin["Assembly"].InnerText);
        IExternalApplication application = (IExternalApplication)Assembly.LoadFrom(assembly).CreateInstance(addin["FullClassName"].InnerText);
        Console.WriteLine(addin["FullClassName"].InnerText + ".OnStartup: " + application.OnStartup(ui_application));
        applications.Add(application);
      }

      Document doc = open_model(args[1]);
      string folder = Path.GetDirectoryName(doc.PathName);
      foreach (PushButtonData button in ui_application._panels.SelectMany(p => p._buttons))
      {
        Console.WriteLine("Click: " + button.Text + " (" + button.ToolTip + ")");
        Dictionary<string, DateTime> written = Directory.GetFiles(folder).ToDictionary(f => f, File.GetLastWriteTimeUtc);
        IExternalCommand command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);
        string message = "";
        Console.WriteLine("Result: " + command.Execute(new ExternalCommandData(doc), ref message, new ElementSet()) + " " + message);
        foreach (string file in Directory.GetFiles(folder))
        {
          DateTime time;
          if (!written.TryGetValue(file, out time) || time != File.GetLastWriteTimeUtc(file))
            Console.WriteLine("File written: " + file);
        }
        foreach (FailureMessageAccessor warning in doc._warnings)
          Console.WriteLine("Warning: " + warning.GetDescriptionText());
        doc._warnings.Clear();
      }

      foreach (IExternalApplication application in applications)
        application.OnShutdown(ui_application);
      return 0;
    }

    public static Document open_model(string path)
    {
      Document doc = new Document();
      doc.PathName = Path.GetFullPath(path);
      Guid material_parameter = Guid.Empty;
      foreach (string line in File.ReadAllLines(path))
      {
        string[] f = line.Split('#')[0].Split('|').Select(s => s.Trim()).ToArray();
        switch (f[0])
        {
        case "material_parameter":
          material_parameter = new Guid(f[1]);
          break;
        case "material":
          Material material = new Material(doc, int.Parse(f[1]), f[2]);
          material._parameters.Add(material_parameter, new Parameter(material, int.Parse(f[3])));
          break;
        case "room":
          new Space(doc, int.Parse(f[1]), f[2], f[3] == "placed");
          break;
        case "element":
          Element elem = new Element(doc, int.Parse(f[1]), f[3]);
          elem.Category = new Category((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), f[2]));
          if (f[4] != "none")
            elem._material_id = new ElementId(int.Parse(f[4]));
          elem._min = point(f[5]);
          elem._max = point(f[6]);
          if (f.Length > 7)
            elem._rooms.AddRange(f[7].Split(',').Select(id => doc.GetElement(new ElementId(int.Parse(id)))));
          break;
        }
      }
      return doc;
    }

    private static XYZ point(string text)
    {
      double[] c = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
      return new XYZ(c[0], c[1], c[2]);
    }
  }
}
