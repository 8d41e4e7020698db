/*
 * Checks the export from both ends. One test runs the failure preprocessor on its own. The other
 * runs the whole export: the stub host's open_model reads a small model file, OnStartup adds the
 * button, its command runs with every dialog accepted unchanged, and the written XML is read back.
 */
using System;
using System.IO;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace awrevit.Tests
{
  public class export_tests
  {
    [Fact]
    public void preprocessor_deletes_room_not_placed_only_in_eam()
    {
      FailureMessageAccessor not_placed = new FailureMessageAccessor(BuiltInFailures.EnergyAnalysisFailures.RoomNotPlacedWarn, "not placed");
      FailureMessageAccessor other = new FailureMessageAccessor(new FailureDefinitionId(Guid.NewGuid()), "other");
      // The name must match the transaction in add_energy_analysis_model; under any other name
      // nothing is deleted.
      FailuresAccessor eam = new FailuresAccessor("EAM", new[] { not_placed, other });
      Assert.Equal(FailureProcessingResult.Continue, new FailurePreproccessor().PreprocessFailures(eam));
      Assert.Equal(new[] { other }, eam.GetFailureMessages());

      FailuresAccessor walls = new FailuresAccessor("Walls", new[] { not_placed, other });
      new FailurePreproccessor().PreprocessFailures(walls);
      Assert.Equal(new[] { not_placed, other }, walls.GetFailureMessages());
    }

    [Fact]
    public void export_button_writes_the_tree_beside_the_document()
    {
      string model = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
      // Brick has category 3, and Attic is unplaced so that it raises RoomNotPlacedWarn. The
      // window opens only on Hall, while the door opens on Hall and Kitchen.
      File.WriteAllLines(model, new[] {
        "material_parameter|" + Aw_Application._guid_material_category_parameter,
        "material|1|Brick|3",
        "room|10|Hall|placed",
        "room|11|Kitchen|placed",
        "room|12|Attic|unplaced",
        "element|100|OST_Walls|Wall|1|0,0,0|4,0.2,3",
        "element|101|OST_Windows|Window|none|1,0,1|2,0.2,2|10",
        "element|102|OST_Doors|Door|none|3,0,0|4,0.2,2|10,11" });
      Document doc = RevitHost.Program.open_model(model);
      UIControlledApplication application = new UIControlledApplication();
      Assert.Equal(Result.Succeeded, new Aw_Application().OnStartup(application));
      PushButtonData button = application._panels[0]._buttons[0];
      IExternalCommand command = (IExternalCommand)typeof(Aw_Application).Assembly.CreateInstance(button.ClassName);
      string message = "";
      // Accepting the dialogs unchanged leaves the energy model exported and shared windows not
      // exported, as the Hall asserts show.
      Assert.Equal(Result.Succeeded, dialogs.answer(form => { }, () => command.Execute(new ExternalCommandData(doc), ref message, new ElementSet())));

      XmlDocument xml = new XmlDocument();
      xml.Load(Path.ChangeExtension(model, ".xml"));
      File.Delete(model);
      File.Delete(Path.ChangeExtension(model, ".xml"));
      XmlNode wall = xml.SelectSingleNode("/nodes/node[@type='mesh'][name='Wall']");
      // 72 values come from 6 faces, each with 4 vertices of 3 coordinates.
      Assert.Equal(72, wall["vertices"].InnerText.Split(',').Length);
      // The second face's indices are shifted by the first face's 4 vertices.
      Assert.StartsWith("0,1,2,0,2,3,4,5,6,", wall["triangles"].InnerText);
      // The mesh's shader is written as the texture node's id.
      XmlNode brick = xml.SelectSingleNode("/nodes/node[@id=" + wall["shader"].InnerText + "]");
      Assert.Equal("3", brick["material_category"].InnerText);
      // The door opens on two rooms, so it is left out while shared windows are not exported.
      XmlNode hall = xml.SelectSingleNode("/nodes/node[@type='bim_room_group'][name='Hall']");
      // Only the window is here: the door's surface is shared with Kitchen.
      Assert.Equal(1, hall.SelectNodes("child").Count);
      Assert.Equal("Window", xml.SelectSingleNode("/nodes/node[@id=" + hall["child"].InnerText + "]/name").InnerText);
      // Attic's RoomNotPlacedWarn was deleted by the preprocessor in the EAM transaction, so no
      // warnings remain.
      Assert.Empty(doc._warnings);
    }
  }
}
