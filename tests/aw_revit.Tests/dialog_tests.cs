/*
 * Drives the add-in's dialogs through dialogs.answer. One test checks that the category dialog's
 * checked state survives a second Setup, one that the material dialog writes back only the row
 * whose combo box changed, and one that the progress bar moves and shows its count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Xunit;

namespace awrevit.Tests
{
  public class dialog_tests
  {
    private static void add_element(Document doc, int id, BuiltInCategory category)
    {
      // The element's name is the enum member's name, and its category comes from the same member.
      new Element(doc, id, category.ToString()).Category = new Category(category);
    }

    [Fact]
    public void config_lists_switch_categories_and_keeps_their_checked_state()
    {
      Document doc = new Document();
      add_element(doc, 1, BuiltInCategory.OST_Walls);
      add_element(doc, 2, BuiltInCategory.OST_Views);
      aw_config config = new aw_config();
      // Walls is a category the dialog can switch. Views is not managed, yet it still counts as
      // exported.
      config.Setup(doc._elements);
      bool not_managed;
      Assert.True(config.IsExported(BuiltInCategory.OST_Walls, out not_managed));
      Assert.False(not_managed);
      Assert.True(config.IsExported(BuiltInCategory.OST_Views, out not_managed));
      Assert.True(not_managed);

      // The user unchecks the only category box, Walls.
      Assert.True(dialogs.answer(form => ((CheckBox)form.Controls.Find("cbox0", true).Single()).Checked = false, config.Config));
      // Setup is called again with a new Doors element: Walls stays unchecked and Doors comes in
      // checked.
      add_element(doc, 3, BuiltInCategory.OST_Doors);
      config.Setup(doc._elements);
      Assert.False(config.IsExported(BuiltInCategory.OST_Walls, out not_managed));
      Assert.True(config.IsExported(BuiltInCategory.OST_Doors, out not_managed));
      Assert.False(not_managed);
    }

    [Fact]
    public void material_config_writes_only_the_changed_row()
    {
      Document doc = new Document();
      Dictionary<ElementId, aw_node> map = new Dictionary<ElementId, aw_node>();
      foreach (int id in new[] { 1, 2 })
      {
        Material material = new Material(doc, id, "material " + id);
        // The parameter holds 4 while the texture says "1", so an unchanged row that wrote its
        // value would show up in the asserts below.
        material._parameters.Add(Aw_Application._guid_material_category_parameter, new Parameter(material, 4));
        aw_node texture = new aw_node("texture");
        texture.add_parameter("name", material.Name);
        texture.add_parameter("material_category", "1");
        map.Add(material.Id, texture);
      }
      aw_material_config material_config = new aw_material_config();
      material_config.Setup(map);
      // Config writes material parameters, and Parameter.Set throws outside an open transaction.
      Transaction transaction = new Transaction(doc, "materials");
      transaction.Start();
      // The combo box is found by the material's id as text. Index 3 gives category 3, as the
      // asserts show.
      Assert.True(dialogs.answer(form => ((ComboBox)form.Controls.Find("2", true).Single()).SelectedIndex = 3, () => material_config.Config(doc)));
      transaction.Commit();

      Assert.Equal("3", map[new ElementId(2)].get_parameter("material_category")._value);
      Assert.Equal(3, doc.GetElement(new ElementId(2)).get_Parameter(Aw_Application._guid_material_category_parameter).AsInteger());
      Assert.Equal("1", map[new ElementId(1)].get_parameter("material_category")._value);
      Assert.Equal(4, doc.GetElement(new ElementId(1)).get_Parameter(Aw_Application._guid_material_category_parameter).AsInteger());

      aw_material_config empty = new aw_material_config();
      empty.Setup(new Dictionary<ElementId, aw_node>());
      // With no materials, Config returns false even though the dialog is answered.
      Assert.False(dialogs.answer(form => { }, () => empty.Config(doc)));
    }

    [Fact]
    public void progress_bar_moves_and_shows_the_count()
    {
      aw_progress_bar progress_bar = new aw_progress_bar();
      progress_bar.start_step("step", 4);
      progress_bar.increment_step();
      // The count is shown once a second has passed.
      Thread.Sleep(1100);
      // This second increment comes after more than a second, so it updates the label to "2 / 4".
      progress_bar.increment_step();
      // Two increments out of four give the value 2.
      Assert.Equal(2, progress_bar.Controls.OfType<ProgressBar>().Single().Value);
      Assert.Contains(progress_bar.Controls.OfType<Label>(), label => label.Text == "2 / 4");
      progress_bar.Close();
    }
  }
}
