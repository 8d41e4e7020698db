// Stand-in of the host CAD program's API (Autodesk.Revit.DB): not the real library, only the members
// the add-in calls, over a document that the stand-in host fills from its model file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class XYZ
  {
    public double X, Y, Z;

    public XYZ(double x, double y, double z)
    {
      X = x; Y = y; Z = z;
    }
  }

  public class ElementId
  {
    public int IntegerValue;

    public ElementId(int id)
    {
      IntegerValue = id;
    }

    public override bool Equals(object obj)
    {
      return obj is ElementId other && other.IntegerValue == IntegerValue;
    }

    public override int GetHashCode()
    {
      return IntegerValue;
    }

    public override string ToString()
    {
      return IntegerValue.ToString();
    }
  }

  public enum BuiltInCategory
  {
    OST_Doors, OST_Windows, OST_Stairs, OST_Ramps, OST_Floors, OST_Ceilings, OST_ShaftOpening,
    OST_Topography, OST_StructuralFoundation, OST_Site, OST_Furniture, OST_Planting, OST_Casework,
    OST_Columns, OST_GenericModel, OST_Walls, OST_Roofs, OST_Mass, OST_Entourage,
    OST_SpecialityEquipment, OST_StructuralColumns, OST_StructuralFraming, OST_PlumbingFixtures,
    OST_LightingFixtures, OST_RoofSoffit, OST_CurtainWallMullions, OST_CurtainWallPanels,
    OST_StairsRailingBaluster, OST_StairsRailing, OST_Cornices, OST_Rooms, OST_Views
  }

  public class Category
  {
    public ElementId Id;
    public string Name;

    // The name is the member's without its "OST_" prefix.
    public Category(BuiltInCategory category)
    {
      Id = new ElementId((int)category);
      Name = category.ToString().Substring(4);
    }
  }

  /// <summary>
  /// An element of the document; one with box corners has a box solid as its geometry, and a door
  /// or window names in _rooms the rooms it opens on.
  /// </summary>
  public class Element
  {
    public Document Document;
    public ElementId Id;
    public string Name;
    public Category Category;
    public ElementId _material_id;
    public XYZ _min, _max;
    public List<Element> _rooms = new List<Element>();
    public Dictionary<Guid, Parameter> _parameters = new Dictionary<Guid, Parameter>();

    public Element(Document doc, int id, string name)
    {
      Document = doc;
      Id = new ElementId(id);
      Name = name;
      doc._elements.Add(this);
    }

    public Parameter get_Parameter(Guid guid)
    {
      Parameter parameter;
      _parameters.TryGetValue(guid, out parameter);
      return parameter;
    }

    public GeometryElement get_Geometry(Options options)
    {
      if (_min == null) return null;
      GeometryElement geometry = new GeometryElement();
      geometry.Add(new Solid(this));
      return geometry;
    }
  }

  public class Material : Element
  {
    public Material(Document doc, int id, string name) : base(doc, id, name) { }
  }

  public class Parameter
  {
    private Element _owner;
    private int _value;

    public Parameter(Element owner, int value)
    {
      _owner = owner;
      _value = value;
    }

    public bool Set(int value)
    {
      if (_owner.Document._open == null)
        throw new InvalidOperationException("A parameter is set outside a transaction.");
      _value = value;
      return true;
    }

    public int AsInteger()
    {
      return _value;
    }
  }

  public class Document
  {
    public string PathName = "";
    public List<Element> _elements = new List<Element>();
    // Failures that remained after each committed transaction.
    public List<FailureMessageAccessor> _warnings = new List<FailureMessageAccessor>();
    public Transaction _open;

    public Element GetElement(ElementId id)
    {
      return _elements.Find(e => e.Id.Equals(id));
    }
  }

  public class FilteredElementCollector
  {
    private Document _doc;

    public FilteredElementCollector(Document doc)
    {
      _doc = doc;
    }

    // The stand-in has no element types, so every element passes.
    public FilteredElementCollector WhereElementIsNotElementType()
    {
      return this;
    }

    public IList<Element> ToElements()
    {
      return new List<Element>(_doc._elements);
    }
  }

  public class Options { }

  public class GeometryObject { }

  public class GeometryElement : List<GeometryObject> { }

  /// <summary>
  /// The box between an element's two corners: six faces, each of the element's material.
  /// </summary>
  public class Solid : GeometryObject
  {
    public List<Face> Faces = new List<Face>();

    public Solid(Element elem)
    {
      // Corner i takes the maximum on X, Y and Z where bit 0, 1 and 2 of i is set.
      XYZ[] corners = new XYZ[8];
      for (int i = 0; i < 8; ++i)
        corners[i] = new XYZ((i & 1) != 0 ? elem._max.X : elem._min.X, (i & 2) != 0 ? elem._max.Y : elem._min.Y, (i & 4) != 0 ? elem._max.Z : elem._min.Z);
      int[][] quads = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
      foreach (int[] quad in quads)
        Faces.Add(new Face(quad.Select(i => corners[i]).ToArray(), elem._material_id));
    }
  }

  public class Face
  {
    private XYZ[] _corners;
    public ElementId MaterialElementId;

    public Face(XYZ[] corners, ElementId material_id)
    {
      _corners = corners;
      MaterialElementId = material_id;
    }

    // A four-cornered face gives two triangles.
    public Mesh Triangulate()
    {
      return new Mesh(_corners, new uint[] { 0, 1, 2, 0, 2, 3 });
    }
  }

  public class Mesh
  {
    public IList<XYZ> Vertices;
    private uint[] _indices;

    public Mesh(IList<XYZ> vertices, uint[] indices)
    {
      Vertices = vertices;
      _indices = indices;
    }

    public int NumTriangles
    {
      get { return _indices.Length / 3; }
    }

    public MeshTriangle get_Triangle(int n)
    {
      return new MeshTriangle(_indices.Skip(3 * n).Take(3).ToArray());
    }
  }

  public class MeshTriangle
  {
    private uint[] _indices;

    public MeshTriangle(uint[] indices)
    {
      _indices = indices;
    }

    public uint get_Index(int n)
    {
      return _indices[n];
    }
  }
}
