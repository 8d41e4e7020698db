/*
 * xUnit tests for the aw_node tree and aw_array. They cover depth-first id numbering and
 * flattening, XML output that refers to nodes by id, culture-independent mesh text, escaping of
 * free text, the lookup helpers, and enumeration across array blocks. Each test builds its own
 * nodes, so no state is shared between tests.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;
using Autodesk.Revit.DB;
using Xunit;

namespace awrevit.Tests
{
  public class node_tests
  {
    /// <summary>
    /// Builds a node of the given type with a "name" parameter, which the find calls match against.
    /// </summary>
    private static aw_node named(string type, string name)
    {
      aw_node nd = new aw_node(type);
      nd.add_parameter("name", name);
      return nd;
    }

    [Fact]
    public void tree_is_numbered_depth_first_and_written_by_id()
    {
      aw_node root = new aw_node("root");
      aw_node a = new aw_node("a");
      aw_node a1 = new aw_node("a1");
      aw_node b = new aw_node("b");
      root.add_child(a);
      a.add_child(a1);
      root.add_child(b);
      // A node parameter is written as the target's id, and a list parameter as comma-joined ids.
      // The child elements list only direct children, so a1 appears as 7 only inside parts.
      root.add_parameter("shader", a);
      root.add_parameter("parts", new List<aw_node> { a1, b });
      // The counter is passed by ref and advances once per node. Starting at 5, the four nodes get
      // 5 to 8 and the counter ends at 9, one past the last id.
      int id = 5;
      root.fill_ids(ref id);
      Assert.Equal(9, id);
      List<aw_node> node_list = new List<aw_node>();
      root.flatten(node_list);
      Assert.Equal(new[] { root, a, a1, b }, node_list);
      Assert.Equal(4, root.count());
      Assert.Equal(new[] { 5, 6, 7, 8 }, node_list.ConvertAll(nd => nd._id));

      StringBuilder xml = new StringBuilder();
      XmlWriterSettings settings = new XmlWriterSettings();
      // With Fragment conformance the writer emits the bare element with no XML declaration,
      // matching the expected string.
      settings.ConformanceLevel = ConformanceLevel.Fragment;
      using (XmlWriter xml_writer = XmlWriter.Create(xml, settings))
        root.write_xml(xml_writer);
      Assert.Equal("<node id=\"5\" type=\"root\"><shader>6</shader><parts>7,8</parts><child>6</child><child>8</child></node>", xml.ToString());
    }

    [Fact]
    public void mesh_data_uses_points_under_any_culture()
    {
      aw_node mesh = new aw_node("mesh");
      mesh._vertices = new aw_array<XYZ>();
      mesh._vertices.push(new XYZ(1, 2.5, 0));
      mesh._triangles = new aw_array<uint>();
      foreach (uint index in new uint[] { 0, 2, 1 })
        mesh._triangles.push(index);
      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      // de-DE uses a comma as its decimal separator, which would collide with the comma between
      // values. The assertions prove points are written anyway.
      Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
      try
      {
        mesh.fill_mesh_data();
      }
      finally
      {
        // Restored in finally so later tests keep the original culture even if fill_mesh_data
        // throws.
        Thread.CurrentThread.CurrentCulture = culture;
      }
      Assert.Equal("1.0000,2.5000,0.0000", mesh.get_parameter("vertices")._value);
      Assert.Equal("0,2,1", mesh.get_parameter("triangles")._value);
    }

    [Fact]
    public void xml_string_escapes_free_text()
    {
      aw_node nd = named("mesh", "a<b & \"c\">");
      // A node never numbered by fill_ids writes id 0.
      Assert.Equal("<node id=\"0\" type=\"mesh\"><name>a&lt;b &amp; &quot;c&quot;&gt;</name></node>", nd.write_to_xml_string());
    }

    [Fact]
    public void find_calls_match_type_name_and_material()
    {
      aw_node root = new aw_node("root");
      aw_node concrete = named("texture", "Concrete");
      aw_node wall = named("mesh", "Wall");
      wall.add_parameter("shader", concrete);
      aw_node kitchen = named("bim_room_group", "Kitchen");
      aw_node door = named("bim_opening", "Door");
      root.add_child(wall);
      root.add_child(concrete);
      root.add_child(kitchen);
      kitchen.add_child(door);

      Assert.Same(concrete, root.find_default_shader());
      Assert.Same(concrete, root.find_shader("Concrete"));
      // "Wall" names a mesh, not a texture, so find_shader returns null.
      Assert.Null(root.find_shader("Wall"));
      Assert.Same(wall, root.find_mesh("mesh", "Wall", "Concrete"));
      Assert.Null(root.find_mesh("mesh", "Wall", "Glass"));
      Assert.Null(root.find_mesh("mesh", "Floor", "Concrete"));
      Assert.Same(kitchen, root.find_room_group("Kitchen"));
      Assert.Null(root.find_room_group("Door"));
      Assert.Same(door, kitchen.find_opening("Door"));
      Assert.Null(kitchen.find_opening("Kitchen"));
      // Asking for a missing "layer" stores a new parameter, so the same object comes back and the
      // count becomes 3 (name, shader, layer).
      Assert.Same(wall.get_parameter("layer"), wall.get_parameter("layer"));
      Assert.Equal(3, wall._parameters.Count);

      aw_node empty = new aw_node("root");
      // With no texture present, a default one is created and added as the root's only child.
      Assert.Equal("texture", empty.find_default_shader()._type);
      Assert.Single(empty._children);
    }

    [Fact]
    public void array_enumerates_in_order_across_blocks()
    {
      // A block size of 2 makes five items span three blocks. _size is unsigned, hence 5u.
      aw_array<int> array = new aw_array<int>(2);
      List<int> items = new List<int>();
      for (int n = 0; n < 5; ++n)
        array.push(n);
      foreach (int item in array)
        items.Add(item);
      Assert.Equal(new[] { 0, 1, 2, 3, 4 }, items);
      Assert.Equal(5u, array._size);
    }
  }
}
