// Stand-in of the host CAD program's API (Autodesk.Revit.UI and .Attributes): not the real library.
// The stand-in host reads the ribbon panels an add-in made and clicks their buttons.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
  /// <summary>
  /// Only Manual exists here, and the attribute below drops the mode, whereas Revit also has
  /// ReadOnly and reads the mode before it runs a command.
  /// </summary>
  public enum TransactionMode { Manual }

  [AttributeUsage(AttributeTargets.Class)]
  public class TransactionAttribute : Attribute
  {
    public TransactionAttribute(TransactionMode mode) { }
  }
}

namespace Autodesk.Revit.UI
{
  public enum Result { Succeeded, Failed, Cancelled }

  public interface IExternalApplication
  {
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
  }

  public interface IExternalCommand
  {
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
  }

  public class UIControlledApplication
  {
    public List<RibbonPanel> _panels = new List<RibbonPanel>();

    public RibbonPanel CreateRibbonPanel(string panelName)
    {
      RibbonPanel panel = new RibbonPanel();
      _panels.Add(panel);
      return panel;
    }
  }

  public class RibbonPanel
  {
    public List<PushButtonData> _buttons = new List<PushButtonData>();

    public void AddItem(PushButtonData itemData)
    {
      _buttons.Add(itemData);
    }
  }

  public class PushButtonData
  {
    public string Name, Text, AssemblyName, ClassName, ToolTip;

    public PushButtonData(string name, string text, string assemblyName, string className)
    {
      Name = name; Text = text; AssemblyName = assemblyName; ClassName = className;
    }
  }

  public class ExternalCommandData
  {
    public UIApplication Application = new UIApplication();

    public ExternalCommandData(Document doc)
    {
      Application.ActiveUIDocument.Document = doc;
    }
  }

  public class UIApplication
  {
    public UIDocument ActiveUIDocument = new UIDocument();
  }

  public class UIDocument
  {
    public Document Document;
  }

  public class ElementSet { }
}
