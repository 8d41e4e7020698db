/*
 * Models an export scene as a tree of typed nodes whose named parameters hold text, a reference to
 * another node, or a list of node references. Callers build the tree with add_child and
 * add_parameter and reuse existing children through the find_ methods. Then they call fill_ids on
 * the root so every node gets a preorder id before serializing. Each writer emits one flat node
 * element in which node references and children appear only as ids, so the whole tree is written
 * by serializing every node from flatten. Mesh geometry is buffered and turned into text
 * parameters only at write time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;

namespace awrevit
{
  /// <summary>
  /// The writers pick what a parameter holds in a fixed order: _node_value first, then a non-empty
  /// _node_value_array, otherwise _value.
  /// </summary>
  public class aw_parameter
  {
    public string _name;
    public string _value;
    public aw_node _node_value;
    public IList<aw_node> _node_value_array;
    
    public aw_parameter()
    {
      _node_value = null;
      // The list starts empty rather than null, so the writers can test Count directly.
      _node_value_array = new List<aw_node>();
    }
    
    public aw_parameter(string name)
    {
      _name = name;
      _node_value = null;
      _node_value_array = new List<aw_node>();
    }
  }

  public class aw_node
	{
		public string _type;
		public int _id;
		public IList<aw_parameter> _attributes;
    public IList<aw_parameter> _parameters;
    public IList<aw_node> _children;
    /// <summary>
    /// Both arrays stay null until a caller assigns them, and fill_mesh_data consumes and clears
    /// them.
    /// </summary>
    public aw_array<XYZ> _vertices;
    public aw_array<uint> _triangles;
    
    public aw_node()
    {
      _attributes = new List<aw_parameter>();
      _parameters = new List<aw_parameter>();
      _children = new List<aw_node>();
      _vertices = null;
      _triangles = null;
		}
    
		public aw_node(string tp)
		{
			_type = tp;
      _attributes = new List<aw_parameter>();
      _parameters = new List<aw_parameter>();
			_children = new List<aw_node>();
      _vertices = null;
      _triangles = null;
		}

    public void add_parameter(aw_parameter p)
    {
      _parameters.Add(p);
    }

    public void add_parameter(string name, string value)
      {
      aw_parameter p = new aw_parameter(name);
			p._value = value;
			_parameters.Add(p);
    }

    public void add_parameter(string name, aw_node value)
    {
      aw_parameter p = new aw_parameter(name);
			p._node_value = value;
			_parameters.Add(p);
    }

    public void add_parameter(string name, IList<aw_node> value_array)
    {
      aw_parameter p = new aw_parameter(name);
			p._node_value_array = value_array;
			_parameters.Add(p);
    }

    public void add_attribute(string name, string value)
    {
      aw_parameter p = new aw_parameter(name);
			p._value = value;
			_attributes.Add(p);
    }

    /// <summary>
    /// A missing name is appended as a new parameter with an empty value, so the result is never
    /// null and later calls return that same object.
    /// </summary>
    public aw_parameter get_parameter(string name)
    {
      foreach (aw_parameter prm in _parameters)
      {
				if (prm._name == name) return prm;
      }
			aw_parameter new_parameter = new aw_parameter(name);
			new_parameter._value = "";
			_parameters.Add(new_parameter);
			return new_parameter;
		}
    
    public void add_child(aw_node nd)
    {
      _children.Add(nd);
    }
    
    /// <summary>
    /// Returns the first texture child, creating and attaching one if none exists, so repeated
    /// calls share one shader.
    /// </summary>
    public aw_node find_default_shader()
    {
      foreach (aw_node chld in _children)
      {
				if (chld._type == "texture") return chld;
      }
      aw_node new_shdr = new aw_node("texture");
      add_child(new_shdr);
      return new_shdr;
    }
    
    // find opening in current wall
    public aw_node find_opening(string name)
    {
      foreach (aw_node chld in _children)
        {
                if (chld._type == "bim_opening")
                {
                    foreach (aw_parameter parameter in chld._parameters)
                    {
                        if ((parameter._name == "name") && (parameter._value == name))
                            return chld;
                    }
                }
        }
      return null;
    }

    // find room group in document
    public aw_node find_room_group(string name)
    {
      foreach (aw_node chld in _children)
      {
				if (chld._type == "bim_room_group")
        {
          foreach (aw_parameter parameter in chld._parameters)
          {
						if ( (parameter._name == "name") && (parameter._value == name) )
							return chld;
          }
        }
      }
			return null;
    }

    public aw_node find_mesh(string mesh_type, string name, string mtr)
    {
      foreach (aw_node chld in _children)
      {
				if (chld._type == mesh_type)
        {
          bool find_material = false;
          // A child with no name parameter matches any name. If it has several, the last one
          // decides. The material must be found through a shader parameter whose texture node has
          // a name equal to mtr.
          bool find_name = true;

          foreach (aw_parameter parameter in chld._parameters)
          {
						if (parameter._name == "name")
            {
              find_name = (parameter._value == name);
            }
						else if (parameter._name == "shader")
            {
							aw_node shader = parameter._node_value;
							if ((shader != null) && (shader._type == "texture"))
              {
                foreach (aw_parameter parm in shader._parameters)
                {
                  if ( (parm._name == "name") && (parm._value == mtr))
                  {
                    find_material = true;
                    break;
                  }
                }
              }
            }
          }
          
          // The first child of mesh_type that matches both the name and the material is returned;
          // if none does, the result is null.
          if (find_name)
          {
            if (find_material)
              return chld;
          }
        }
      }
      return null;
    }
    
    public aw_node find_shader(string mtr)
    {
      foreach (aw_node chld in _children)
      {
				if (chld._type == "texture")
        {
          foreach (aw_parameter parameter in chld._parameters)
          {
            if ((parameter._name == "name") && (parameter._value == mtr))
              return chld;
          }
        }
      }
      return null;
    }
    
    /// <summary>
    /// Numbers nodes in preorder and leaves start_id one past the last id used. Example: a root
    /// with children A (which has child A1) and B, starting at 0, gives root 0, A 1, A1 2, B 3, and
    /// start_id ends at 4.
    /// </summary>
    public void fill_ids(ref int start_id)
    {
      _id = start_id;
      ++start_id;
      
      foreach (aw_node chld in _children)
        chld.fill_ids(ref start_id);
    }

    public void write_xml(XmlWriter xml_writer)
    {
      fill_mesh_data();
      
      xml_writer.WriteStartElement("node");
      xml_writer.WriteAttributeString("id", string.Format("{0}", _id));
			xml_writer.WriteAttributeString("type", _type);
      
      // XmlWriter escapes attribute values and element text itself, so no manual escaping happens
      // in this method.
      foreach (aw_parameter att in _attributes)
      {
        xml_writer.WriteAttributeString(att._name, att._value);
      }
      
      foreach (aw_parameter prm in _parameters)
      {
				xml_writer.WriteStartElement(prm._name);
        if (prm._node_value != null)
        {
					xml_writer.WriteValue(prm._node_value._id);
        }
        else if (prm._node_value_array.Count > 0)
        {
					// A list of references is written as comma-separated ids; for example, nodes
					// with ids 4, 7 and 9 give "4,7,9".
					string num_str = "";
          foreach (aw_node nd in prm._node_value_array)
          {
            if (num_str.Length > 0) num_str += ",";
            num_str += nd._id.ToString();
          }
					xml_writer.WriteValue(num_str);
        }
        else
        {
					xml_writer.WriteValue(prm._value);
        }
        xml_writer.WriteEndElement();
      }
      
      // Children are written only as id references; each child's own content needs its own write
      // call.
      foreach (aw_node chld in _children)
      {
        xml_writer.WriteStartElement("child");
        xml_writer.WriteValue(chld._id);
        xml_writer.WriteEndElement();
      }
      
      xml_writer.WriteEndElement();
    }
    
    /// <summary>
    /// Counts this node plus all its descendants, which equals the number of ids fill_ids uses from
    /// this node.
    /// </summary>
    public int count()
    {
      int cnt = 1;
			foreach (aw_node nd in _children)
      {
        cnt += nd.count();
      }
      return cnt;
    }

    public void flatten(IList<aw_node> node_list)
    {
      // Visits nodes in the same preorder as fill_ids, so after fill_ids on the same root the list
      // is in ascending id order.
      node_list.Add(this);
			foreach (aw_node nd in _children)
      {
				nd.flatten(node_list);
      }
		}
    
    public string write_to_xml_string()
    {
			fill_mesh_data();
      
      // Produces the same layout as write_xml, with parameter text values passed through
      // to_xml_escaped.
      string xml_string = "<node id=\"" + _id.ToString() + "\" type=\"" + _type + "\"";
      
      foreach (aw_parameter att in _attributes)
      {
        xml_string += " " + att._name + "=\"" + att._value + "\"";
      }
      xml_string += ">";
      
      foreach (aw_parameter prm in _parameters)
      {
        xml_string += "<" + prm._name + ">";
        if (prm._node_value != null)
        {
          xml_string += prm._node_value._id.ToString();
        }
        else if (prm._node_value_array.Count > 0)
        {
          string num_str = "";
          foreach (aw_node nd in prm._node_value_array)
          {
            if (num_str.Length > 0) num_str += ",";
            num_str += nd._id.ToString();
          }
          xml_string += num_str;
        }
        else
        {
          xml_string += to_xml_escaped(prm._value);
        }
        xml_string += "</" + prm._name + ">";
      }
      
      foreach (aw_node chld in _children)
      {
        xml_string += "<child>" + chld._id.ToString() + "</child>";
      }
      
      xml_string += "</node>";
      return xml_string;
    }
    
    public void fill_mesh_data()
    {
      if ((_vertices != null) && (_vertices._size > 0))
      {
        aw_parameter param_verts = new aw_parameter("vertices");
        // Each vertex takes three text entries, filled X, Y, Z in push order.
        string[] vert_text = new string[_vertices._size * 3];
        int n = 0;
        foreach (XYZ vert in _vertices)
        {
          // F4 gives four decimals, and the comma-to-dot replace keeps a dot separator in cultures
          // that use a decimal comma. For example, XYZ(1, 2.5, -0.25) becomes
          // "1.0000,2.5000,-0.2500" after the join.
          vert_text[n] = string.Format("{0:F4}", vert.X).Replace(',', '.');
          vert_text[n + 1] = string.Format("{0:F4}", vert.Y).Replace(',', '.');
          vert_text[n + 2] = string.Format("{0:F4}", vert.Z).Replace(',', '.');
          n += 3;
        }
        param_verts._value = string.Join(",", vert_text);
        add_parameter(param_verts);
        // Clearing the arrays after conversion means a second write adds no duplicate mesh
        // parameters.
        _vertices = null;
      }
      
      if ((_triangles != null) && (_triangles._size > 0))
      {
        aw_parameter param_tri = new aw_parameter("triangles");
        string[] tri_text = new string[_triangles._size];
        int n = 0;
        foreach (uint tri in _triangles)
        {
          tri_text[n] = tri.ToString();
          ++n;
        }
        param_tri._value = string.Join(",", tri_text);
        add_parameter(param_tri);
        _triangles = null;
      }
    }
    
    private string to_xml_escaped(string plain)
    {
      // Ampersands are replaced first so the & in the entities added next is not escaped again;
      // for example, "a<b & c" becomes "a&lt;b &amp; c".
      string escaped = plain.Replace("&", "&amp;");
      escaped = escaped.Replace("<", @"&lt;");
      escaped = escaped.Replace(">", @"&gt;");
      escaped = escaped.Replace("\"", @"&quot;");
      return escaped;
    }
  }
}
