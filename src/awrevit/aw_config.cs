/*
 * Builds a modal Windows Forms dialog where the user picks which Revit element categories and
 * which energy-analysis options to export. Setup must run before Config. Setup scans the elements
 * and keeps only a fixed set of model categories. It rebuilds one checkbox per category, sorted by
 * display name, and carries over the checked state of categories that an earlier Setup already
 * showed. After the dialog closes, callers query IsExported and the two energy-analysis getters,
 * which read the checkbox states directly.
 */
using aw_revit.Resources;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace awrevit
{
    public class aw_config
  {
		/// <summary>
		/// Pairs a category with the checked state its new checkbox should get, so the sorted map
		/// below can be keyed by display name.
		/// </summary>
		private class category_data
    {
      public BuiltInCategory _enum_category;
      public bool _checked;
      
      public category_data(BuiltInCategory enumCategory, bool isChecked)
      {
        _enum_category = enumCategory;
        _checked = isChecked;
      }
    }
    
    /// <summary>
    /// Maps each offered category to its checkbox. It is the only record of the user's category
    /// choices, and every Setup call rebuilds it.
    /// </summary>
    private Dictionary<BuiltInCategory, CheckBox> _cboxes;
    private Button _button_ok;
    private Form _form;
    private GroupBox _groupBox_categories;
    private GroupBox _groupBox_export_type;
    private TableLayoutPanel _panel_cbox;
    private TableLayoutPanel _panel_export_type;
    private TableLayoutPanel _panel_main;
    private CheckBox _eam_export_shared_windows_cbox;
    private CheckBox _eam_cbox;

    public aw_config()
    {
      _form = new Form();
      _form.Text = Strings.ConfigWindow;
      _form.MaximizeBox = false;
      _form.MinimizeBox = false;
      _form.AutoScroll = false;
      _form.StartPosition = FormStartPosition.CenterScreen;
      _form.MinimumSize = new Size(300, 250);

      _panel_main = new TableLayoutPanel();
      _panel_main.Dock = DockStyle.Fill;
      _panel_main.ColumnCount = 1;
      _panel_main.RowCount = 4;
      _form.Controls.Add(_panel_main);

      _groupBox_export_type = new GroupBox();
      _groupBox_export_type.Text = Strings.ExportTypeGroup;
      _groupBox_export_type.MinimumSize = new Size(275, 70);
      _groupBox_export_type.AutoSize = false;

      _groupBox_categories = new GroupBox();
      _groupBox_categories.Text = Strings.CategoryGroupBox;
      _groupBox_categories.MinimumSize = new Size(275, 100);
      _groupBox_categories.AutoSize = true;

      _eam_cbox = new CheckBox();
      // The model export starts checked and shared windows start unchecked. Both boxes are reused
      // rather than recreated by Setup, so they keep their state between Setup calls.
      _eam_cbox.Checked = true;
      _eam_cbox.AutoSize = true;
      _eam_cbox.Text = Strings.EnergyAnalysisDetailModel;
      _eam_cbox.Name = "cbox_eam";

      _eam_export_shared_windows_cbox = new CheckBox();
      _eam_export_shared_windows_cbox.Checked = false;
      _eam_export_shared_windows_cbox.AutoSize = true;
      _eam_export_shared_windows_cbox.Text = Strings.ExportSharedWindows;
      _eam_export_shared_windows_cbox.Name = "cbox_eam_export_shared_windows";

      _panel_export_type = new TableLayoutPanel();
      _panel_export_type.ColumnCount = 1;
      _panel_export_type.Dock = DockStyle.Fill;
      _panel_export_type.AutoScroll = false;
      _panel_export_type.AutoSize = false;
      _groupBox_export_type.Controls.Add(_panel_export_type);
      
      _panel_cbox = new TableLayoutPanel();
      _panel_cbox.ColumnCount = 1;
      _panel_cbox.Dock = DockStyle.Fill;
      _panel_cbox.AutoScroll = true;
      _panel_cbox.AutoSize = true;
      _groupBox_categories.Controls.Add(_panel_cbox);

      // Padding is a struct, so the change only takes effect when the modified copy is assigned
      // back.
      Padding cat_margin = _groupBox_categories.Margin;
      cat_margin.Top = 10;
      _groupBox_categories.Margin = cat_margin;

      _panel_main.Controls.Add(_groupBox_export_type);
      _panel_main.Controls.Add(_groupBox_categories);
      
      _button_ok = new Button();
      _button_ok.Dock = DockStyle.Right;
      _button_ok.Text = "OK";
      _button_ok.DialogResult = DialogResult.OK;
      // AcceptButton makes Enter close the dialog with OK, and the button's DialogResult does the
      // same for a click.
      _form.AcceptButton = _button_ok;
      _panel_main.Controls.Add(_button_ok);

      // Rows are a fixed 70-pixel row for the export type group, a row taking the remaining height
      // for the categories, and an auto-sized row for the OK button.
      _panel_main.RowStyles.Clear();
      _panel_main.RowStyles.Add(new RowStyle(SizeType.Absolute, 70));
      _panel_main.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
      _panel_main.RowStyles.Add(new RowStyle(SizeType.AutoSize));

      _cboxes = new Dictionary<BuiltInCategory, CheckBox>();
      if (Aw_Application._icon != null)
				_form.Icon = Aw_Application._icon;
    }
		
		public void Setup(IList<Element> element_list)
		{
			Dictionary<BuiltInCategory, string> categories = new Dictionary<BuiltInCategory, string>();
			foreach (Element elem in element_list)
			{
				if (elem.Category != null)
        {
          // The category id is cast to the enum so it can be matched against the allowed cases
          // below; a category matching none of them is not offered.
          BuiltInCategory enumCategory = (BuiltInCategory)elem.Category.Id.IntegerValue;
          // Only the first element seen in a category supplies that category's display name.
          if (!categories.ContainsKey(enumCategory))
          {
            switch (enumCategory)
            {
            case BuiltInCategory.OST_Doors:
            case BuiltInCategory.OST_Windows:
            case BuiltInCategory.OST_Stairs:
            case BuiltInCategory.OST_Ramps:
            case BuiltInCategory.OST_Floors:
            case BuiltInCategory.OST_Ceilings:
            case BuiltInCategory.OST_ShaftOpening:
            case BuiltInCategory.OST_Topography:
            case BuiltInCategory.OST_StructuralFoundation:
            case BuiltInCategory.OST_Site:
            case BuiltInCategory.OST_Furniture:
            case BuiltInCategory.OST_Planting:
            case BuiltInCategory.OST_Casework:
            case BuiltInCategory.OST_Columns:
            case BuiltInCategory.OST_GenericModel:	// Generic Objects
            case BuiltInCategory.OST_Walls:
            case BuiltInCategory.OST_Roofs:
            case BuiltInCategory.OST_Mass:
            case BuiltInCategory.OST_Entourage:
            case BuiltInCategory.OST_SpecialityEquipment:
            case BuiltInCategory.OST_StructuralColumns:
            case BuiltInCategory.OST_StructuralFraming:
            case BuiltInCategory.OST_PlumbingFixtures:
            case BuiltInCategory.OST_LightingFixtures:
            case BuiltInCategory.OST_RoofSoffit:
            case BuiltInCategory.OST_CurtainWallMullions:
            case BuiltInCategory.OST_CurtainWallPanels:
            case BuiltInCategory.OST_StairsRailingBaluster:
            case BuiltInCategory.OST_StairsRailing:
            case BuiltInCategory.OST_Cornices:
              categories.Add(enumCategory, elem.Category.Name);
              break;
            }
          }
        }
      }

      // try to retrieve checked while preserving sorted display order
      SortedDictionary<string, category_data> ordered_categories = new SortedDictionary<string, category_data>();
      // Previous checked states are read from _cboxes before it is cleared below; a category not
      // offered before starts checked.
      foreach (KeyValuePair<BuiltInCategory, string> cat in categories)
      {
        CheckBox cbox;
        if (_cboxes.TryGetValue(cat.Key, out cbox))
          ordered_categories.Add(cat.Value, new category_data(cat.Key, cbox.Checked));
				else
          ordered_categories.Add(cat.Value, new category_data(cat.Key, true));
      }
      
			int n = 0;
      // Old controls are removed before re-adding so that a repeated Setup does not stack
      // duplicate checkboxes.
      _cboxes.Clear();
      _panel_cbox.Controls.Clear();
      _panel_export_type.Controls.Clear();
			if (_eam_cbox != null)
				_panel_export_type.Controls.Add(_eam_cbox);
			if (_panel_export_type != null)
				_panel_export_type.Controls.Add(_eam_export_shared_windows_cbox);
      foreach (KeyValuePair<string, category_data> cat in ordered_categories)
      {
        CheckBox new_cbox = new CheckBox();
				new_cbox.Checked = cat.Value._checked;
        new_cbox.AutoSize = true;
        new_cbox.Text = cat.Key;
        // Checkboxes are named cbox0, cbox1 and so on, in sorted display order.
        new_cbox.Name = "cbox" + n++;
				
        _cboxes.Add(cat.Value._enum_category, new_cbox);
        _panel_cbox.Controls.Add(new_cbox);
      }
      // Sizes the form to fit the category list, capped at 800 by 600. For example, a preferred
      // group size of 275 by 300 with a 23-pixel button gives 305 by 453.
      _form.Size = new Size(Math.Min(800, _groupBox_categories.PreferredSize.Width + 30), Math.Min(600, _groupBox_categories.PreferredSize.Height + _button_ok.Size.Height + 130));
    }
    
    /// <summary>
    /// A category with no checkbox (outside the allowed list, or absent from the elements given to
    /// Setup) counts as exported and sets not_managed so the caller can tell it was never offered.
    /// Before any Setup, every category takes this path.
    /// </summary>
    public bool IsExported(BuiltInCategory enumCategory, out bool not_managed)
    {
      CheckBox cbox;
      
      if (!_cboxes.TryGetValue(enumCategory, out cbox))
      {
        not_managed = true;
        return true;
      }
      
      not_managed = false;
      return cbox.Checked;
    }

    public bool IsEnergyAnalysisDetailModelExported()
    {
      return _eam_cbox.Checked;
    }

    public bool IsSharedWindowExported()
    {
      return _eam_export_shared_windows_cbox.Checked;
    }

    /// <summary>
    /// ShowDialog blocks until the form closes, and any close other than OK or Enter returns false.
    /// A form shown this way is hidden rather than disposed, so it can be shown again.
    /// </summary>
    public bool Config()
    {
      DialogResult result = _form.ShowDialog();
      return result == DialogResult.OK;
    }
  }
}
