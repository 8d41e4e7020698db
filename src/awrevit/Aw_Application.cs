using System;
using System.Drawing;
using System.Reflection;
using Autodesk.Revit.UI;
using aw_revit.Resources;

namespace awrevit
{
	/// <summary>
	/// The class the host loads from aw_revit.addin: adds the Export button to the ribbon.
	/// </summary>
	public class Aw_Application : IExternalApplication
	{
		// No icon ships with the add-in, so the forms keep their default icon.
		public static Icon _icon;
		// Id of the materials' integer parameter that holds the material category.
		public static Guid _guid_material_category_parameter = new Guid("d3ef69ee-f51d-4838-95bf-3a48ead5a42c");

		public Result OnStartup(UIControlledApplication application)
		{
			RibbonPanel panel = application.CreateRibbonPanel("aw_revit");
			PushButtonData button_data = new PushButtonData("aw_export", Strings.Export, Assembly.GetExecutingAssembly().Location, typeof(aw_export_command).FullName);
			button_data.ToolTip = Strings.ExportTooltip;
			panel.AddItem(button_data);
			return Result.Succeeded;
		}

		public Result OnShutdown(UIControlledApplication application)
		{
			return Result.Succeeded;
		}
	}
}
