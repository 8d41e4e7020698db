/*
 * Builds a modal WinForms dialog for changing each Revit material's category and writes the
 * changes back. The constructor lays out the form once. Setup then fills one label and drop-down
 * row per material from the node map and records each starting selection. Config shows the dialog
 * and, on OK, writes only the changed rows. Those rows go into both the node's material_category
 * parameter and the material's shared parameter, matched by row index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using aw_revit.Resources;

namespace awrevit
{
	public class aw_material_config
	{
		private Dictionary<ElementId, ComboBox> _combo_boxes;
		private Dictionary<ElementId, aw_node> _map_material_element_id_2_node;
		private Button _button_ok;
		private Form _form;
		private GroupBox _groupBox_materials;
		private TableLayoutPanel _panel_cbox;
		private TableLayoutPanel _panel_main;
		/// <summary>
		/// The index each drop-down started at, by row, so Config can detect edits.
		/// </summary>
		private List<int> _combo_boxes_position;

		public aw_material_config()
		{
			_form = new Form();
			_form.Text = Strings.MaterialConfigWindow;
			_form.MaximizeBox = false;
			_form.MinimizeBox = false;
			_form.AutoScroll = false;
			_form.StartPosition = FormStartPosition.CenterScreen;
			_form.MinimumSize = new System.Drawing.Size(360, 100);

			_panel_main = new TableLayoutPanel();
			_panel_main.Dock = DockStyle.Fill;
			_panel_main.ColumnCount = 1;
			_panel_main.RowCount = 4;
			_form.Controls.Add(_panel_main);

			_groupBox_materials = new GroupBox();
			_groupBox_materials.Text = Strings.MaterialGroupBox;
			_groupBox_materials.MinimumSize = new System.Drawing.Size(350, 100);
			_groupBox_materials.AutoSize = true;

			_panel_cbox = new TableLayoutPanel();
			_panel_cbox.ColumnCount = 2;
			_panel_cbox.Dock = DockStyle.Fill;
			_panel_cbox.AutoScroll = true;
			_panel_cbox.AutoSize = true;
			_groupBox_materials.Controls.Add(_panel_cbox);

			_panel_main.Controls.Add(_groupBox_materials);

			Label label = new Label();
			label.Text = Strings.MaterialTypesMessage; label.Anchor = AnchorStyles.Left;
			label.Size = new System.Drawing.Size(350, 60);
			label.BorderStyle = BorderStyle.Fixed3D;
			_panel_main.Controls.Add(label);

			_button_ok = new Button();
			_button_ok.Dock = DockStyle.Right;
			_button_ok.Text = "OK";
			_button_ok.DialogResult = DialogResult.OK;
			_form.AcceptButton = _button_ok;
			_panel_main.Controls.Add(_button_ok);

			// The group box takes the spare height, the message label a fixed 60 pixels and the OK
			// button its own size.
			_panel_main.RowStyles.Clear();
			_panel_main.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			_panel_main.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));
			_panel_main.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			_combo_boxes = new Dictionary<ElementId, ComboBox>();
			_combo_boxes_position = new List<int>();
			if (Aw_Application._icon != null)
			{
				_form.Icon = Aw_Application._icon;
			}
		}

		public void Setup(Dictionary<ElementId, aw_node> map_material_element_id_2_node)
		{
			// A null map leaves earlier rows and the stored map untouched.
			if (map_material_element_id_2_node == null)
			{
				return;
			}

			_combo_boxes.Clear();
			_panel_cbox.Controls.Clear();
			_panel_cbox.ResumeLayout(true);
			_combo_boxes_position.Clear();
			_panel_cbox.RowCount = map_material_element_id_2_node.Count;

			_map_material_element_id_2_node = map_material_element_id_2_node;
			string[] material_types_str = Strings.MaterialTypes.Split(';');
			int index = -1;
			foreach (KeyValuePair<ElementId, aw_node> pair in map_material_element_id_2_node)
			{
				index++;
				aw_node child = pair.Value;

				string name = child.get_parameter("name")._value;

				aw_parameter category_parameter = child.get_parameter("material_category");
				// The stored text is used directly as the drop-down index. If MaterialTypes splits
				// into three entries, only 0 to 2 are valid. Non-integer text fails in int.Parse,
				// and an out-of-range value makes SelectedIndex throw.
				int category_value = int.Parse(category_parameter._value);

				Label l = new Label();
				l.Text = name; l.Anchor = AnchorStyles.Left;
				l.AutoSize = true;
				_panel_cbox.Controls.Add(l, 0, index);

				ComboBox cbox = new ComboBox();
				cbox.Anchor = AnchorStyles.None;
				cbox.DropDownStyle = ComboBoxStyle.DropDownList;
				cbox.FormattingEnabled = true;
				cbox.Items.AddRange(material_types_str);
				cbox.Name = pair.Key.ToString();
				cbox.SelectedIndex = category_value;
				_combo_boxes_position.Add(category_value);
				_combo_boxes.Add(pair.Key, cbox);
				_panel_cbox.Controls.Add(cbox, 1, index);
			}
			
			// Fits the form to the group box, capped at 800 by 700. A preferred size of 400 by 650
			// with a 23-pixel button gives a width of 430 and a height of 650+23+120=793, clamped
			// to 700.
			_form.Size = new System.Drawing.Size(System.Math.Min(800, _groupBox_materials.PreferredSize.Width + 30), System.Math.Min(700, _groupBox_materials.PreferredSize.Height + _button_ok.Size.Height + 120));
		}

		public bool Config(Document doc)
		{
			// With no rows there is nothing to edit, so the dialog is not shown.
			if (_map_material_element_id_2_node == null || _map_material_element_id_2_node.Count == 0)
			{
				return false;
			}

			DialogResult result = _form.ShowDialog();
			if (result == DialogResult.OK)
			{
				int index = -1;
				foreach (KeyValuePair<ElementId, ComboBox> pair in _combo_boxes)
				{
					index++;
					// Pairs rows by position, relying on both dictionaries enumerating in the
					// order Setup inserted them.
					if (pair.Value.SelectedIndex != _combo_boxes_position[index])
					{
						KeyValuePair<ElementId, aw_node> material_pair = _map_material_element_id_2_node.ElementAt(index);
						material_pair.Value.get_parameter("material_category")._value = pair.Value.SelectedIndex.ToString();
						Material mat = doc.GetElement(material_pair.Key) as Material;
						// Revit accepts this Set only inside an open transaction, which Config
						// does not start itself.
						mat.get_Parameter(Aw_Application._guid_material_category_parameter).Set(pair.Value.SelectedIndex);
					}
				}
			}
			// True whenever the user pressed OK, even if nothing changed.
			return result == DialogResult.OK;
		}
	}
}
