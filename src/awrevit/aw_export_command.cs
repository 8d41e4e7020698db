/*
 * Collects every non-type element, lets aw_config pick the exported categories and options, and
 * stops with Cancelled when that dialog is declined. The faces of each exported element's solids
 * are triangulated into mesh nodes, with one texture node per material, and the energy analysis
 * model can add room groups with their openings. The user then edits the material categories
 * inside a transaction. Ids are filled, the tree is flattened, and every node is written as XML
 * beside the document, while a progress bar runs through a parse step and a write step.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;
using aw_revit.Resources;

namespace awrevit
{
	/// <summary>
	/// The Export button: asks for the options, turns the active document into an aw_node tree and
	/// writes it as XML beside the document.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class aw_export_command : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Document doc = commandData.Application.ActiveUIDocument.Document;
			// The same list feeds the category dialog and the parse loop, so the parse step's
			// count also includes the elements that are skipped later.
			IList<Element> element_list = new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements();
			aw_config config = new aw_config();
			config.Setup(element_list);
			// When this returns false, nothing is parsed, no transaction is started and no file is
			// written.
			if (!config.Config())
				return Result.Cancelled;

			aw_node root = new aw_node("root");
			// Created first, so it is the texture that find_default_shader returns.
			root.find_default_shader();
			// Only materials that get a new texture node in add_face are added, so the default
			// shader never reaches the material dialog.
			Dictionary<ElementId, aw_node> map_material_element_id_2_node = new Dictionary<ElementId, aw_node>();
			aw_progress_bar progress_bar = new aw_progress_bar();
			progress_bar.start_step(Strings.Parse, element_list.Count);
			foreach (Element elem in element_list)
			{
				progress_bar.increment_step();
				bool not_managed;
				// An element with no category is always exported, because the config check is
				// skipped for it.
				if (elem.Category != null && !config.IsExported((BuiltInCategory)elem.Category.Id.IntegerValue, out not_managed))
					continue;
				// Elements without geometry give null here. Only geometry objects that are Solids
				// are used, and any other kind is passed over.
				GeometryElement geometry = elem.get_Geometry(new Options());
				if (geometry == null)
					continue;
				foreach (GeometryObject geometry_object in geometry)
				{
					Solid solid = geometry_object as Solid;
					if (solid == null)
						continue;
					foreach (Face face in solid.Faces)
						add_face(doc, root, map_material_element_id_2_node, elem, face);
				}
			}

			// Runs before the material transaction, since it opens and commits a transaction of
			// its own.
			if (config.IsEnergyAnalysisDetailModelExported())
				add_energy_analysis_model(doc, root, config.IsSharedWindowExported());

			// The material dialog may write the materials' category parameter, and that needs an
			// open transaction.
			Transaction material_transaction = new Transaction(doc, "Material categories");
			material_transaction.Start();
			aw_material_config material_config = new aw_material_config();
			material_config.Setup(map_material_element_id_2_node);
			material_config.Config(doc);
			material_transaction.Commit();

			// Ids must be filled before writing, because a mesh's shader parameter is written as
			// the id of its texture node.
			int start_id = 0;
			root.fill_ids(ref start_id);
			List<aw_node> node_list = new List<aw_node>();
			root.flatten(node_list);
			progress_bar.start_step(Strings.Write, node_list.Count);
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// ChangeExtension keeps the folder and base name, so "house.rvt" gives "house.xml".
			// XmlWriter.Create overwrites a file that is already there.
			using (XmlWriter xml_writer = XmlWriter.Create(Path.ChangeExtension(doc.PathName, ".xml"), settings))
			{
				// All nodes are written as siblings under one element, in flatten's order, and the
				// tree's links are carried only by ids.
				xml_writer.WriteStartElement("nodes");
				foreach (aw_node nd in node_list)
				{
					nd.write_xml(xml_writer);
					progress_bar.increment_step();
				}
				xml_writer.WriteEndElement();
			}
			progress_bar.Close();
			return Result.Succeeded;
		}

		/// <summary>
		/// Adds the face's triangles to the element's mesh node of the face's material, after the
		/// vertices that node already holds.
		/// </summary>
		private void add_face(Document doc, aw_node root, Dictionary<ElementId, aw_node> map_material_element_id_2_node, Element elem, Face face)
		{
			aw_node shader;
			Material mtr = doc.GetElement(face.MaterialElementId) as Material;
			// A face without a valid material, or whose element is not a Material, falls back to
			// the default shader.
			if (mtr == null)
				shader = root.find_default_shader();
			else
			{
				// When find_shader returns a node for this name, the material is not added to the
				// map again. This also keeps Add from throwing on an id it already holds.
				shader = root.find_shader(mtr.Name);
				if (shader == null)
				{
					shader = new aw_node("texture");
					shader.add_parameter("name", mtr.Name);
					// The category is stored as the integer's text, for example "3".
					shader.add_parameter("material_category", mtr.get_Parameter(Aw_Application._guid_material_category_parameter).AsInteger().ToString());
					root.add_child(shader);
					map_material_element_id_2_node.Add(mtr.Id, shader);
				}
			}
			// The default shader gets an empty name here, so its meshes are found like the others.
			string mtr_name = shader.get_parameter("name")._value;

			aw_node mesh_node = root.find_mesh("mesh", elem.Name, mtr_name);
			if (mesh_node == null)
			{
				mesh_node = new aw_node("mesh");
				mesh_node.add_parameter("name", elem.Name);
				mesh_node.add_parameter("shader", shader);
				mesh_node._vertices = new aw_array<XYZ>();
				mesh_node._triangles = new aw_array<uint>();
				root.add_child(mesh_node);
			}

			Mesh mesh = face.Triangulate();
			// Vertices are never shared between faces: each face's vertices are appended, and its
			// indices are shifted by the count before them. After a first quad's 4 vertices, a
			// second quad's triangle 0,1,2 becomes 4,5,6.
			uint offset = mesh_node._vertices._size;
			foreach (XYZ vertex in mesh.Vertices)
				mesh_node._vertices.push(vertex);
			for (int n = 0; n < mesh.NumTriangles; ++n)
			{
				MeshTriangle triangle = mesh.get_Triangle(n);
				for (int k = 0; k < 3; ++k)
					mesh_node._triangles.push(offset + triangle.get_Index(k));
			}
		}

		/// <summary>
		/// Makes the energy analysis model in the "EAM" transaction, whose FailurePreproccessor hides
		/// its RoomNotPlacedWarn warnings, and adds its spaces as room groups with their openings.
		/// </summary>
		private void add_energy_analysis_model(Document doc, aw_node root, bool export_shared_windows)
		{
			Transaction eam_transaction = new Transaction(doc, "EAM");
			FailureHandlingOptions options = eam_transaction.GetFailureHandlingOptions();
			options.SetFailuresPreprocessor(new FailurePreproccessor());
			eam_transaction.SetFailureHandlingOptions(options);
			eam_transaction.Start();
			// Made inside the transaction started above, and kept in the document when Commit runs
			// after the spaces are read.
			EnergyAnalysisDetailModel eam = EnergyAnalysisDetailModel.Create(doc, new EnergyAnalysisDetailModelOptions());
			foreach (EnergyAnalysisSpace space in eam.GetAnalyticalSpaces())
			{
				// Spaces with the same name share one room group.
				aw_node room_group = root.find_room_group(space.SpaceName);
				if (room_group == null)
				{
					room_group = new aw_node("bim_room_group");
					room_group.add_parameter("name", space.SpaceName);
					root.add_child(room_group);
				}
				foreach (EnergyAnalysisSurface surface in space.GetAnalyticalSurfaces())
				{
					// A surface shared with another space holds the windows of both rooms.
					if (surface.GetAdjacentAnalyticalSpace() != null && !export_shared_windows)
						continue;
					foreach (EnergyAnalysisOpening opening in surface.GetAnalyticalOpenings())
					{
						// An opening reached through several surfaces of one room is added only
						// once, matched by its name.
						if (room_group.find_opening(opening.OpeningName) != null)
							continue;
						aw_node opening_node = new aw_node("bim_opening");
						opening_node.add_parameter("name", opening.OpeningName);
						room_group.add_child(opening_node);
					}
				}
			}
			eam_transaction.Commit();
		}
	}
}
