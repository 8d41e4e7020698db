// Stand-in of the host CAD program's API (Autodesk.Revit.DB.Analysis and .Mechanical): not the real
// library. The energy analysis model is made from the document's rooms and the doors and windows
// that open on them.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB.Mechanical
{
  // The model file's rooms; one that is not placed has no space in the energy analysis model.
  public class Space : Element
  {
    public bool _placed;

    public Space(Document doc, int id, string name, bool placed) : base(doc, id, name)
    {
      _placed = placed;
    }
  }
}

namespace Autodesk.Revit.DB.Analysis
{
  public class EnergyAnalysisDetailModelOptions { }

  public class EnergyAnalysisDetailModel
  {
    private List<EnergyAnalysisSpace> _spaces = new List<EnergyAnalysisSpace>();

    /// <summary>
    /// A space for each placed room, with a surface for each door or window that opens on it, and
    /// a RoomNotPlacedWarn posted in the open transaction for each room that is not placed.
    /// </summary>
    public static EnergyAnalysisDetailModel Create(Document doc, EnergyAnalysisDetailModelOptions options)
    {
      EnergyAnalysisDetailModel model = new EnergyAnalysisDetailModel();
      Dictionary<Element, EnergyAnalysisSpace> spaces = new Dictionary<Element, EnergyAnalysisSpace>();
      foreach (Space room in doc._elements.OfType<Space>())
      {
        if (room._placed)
          spaces.Add(room, new EnergyAnalysisSpace(room.Name));
        else
          doc._open._failures.Add(new FailureMessageAccessor(BuiltInFailures.EnergyAnalysisFailures.RoomNotPlacedWarn, "Room not placed: " + room.Name));
      }
      foreach (Element opening in doc._elements)
      {
        foreach (Element room in opening._rooms.Where(spaces.ContainsKey))
        {
          // The surface is shared when the opening's other room has a space too.
          EnergyAnalysisSpace adjacent = null;
          Element other = opening._rooms.Find(r => r != room);
          if (other != null) spaces.TryGetValue(other, out adjacent);
          spaces[room]._surfaces.Add(new EnergyAnalysisSurface(adjacent, new EnergyAnalysisOpening(opening.Name)));
        }
      }
      model._spaces.AddRange(spaces.Values);
      return model;
    }

    public IList<EnergyAnalysisSpace> GetAnalyticalSpaces()
    {
      return _spaces;
    }
  }

  public class EnergyAnalysisSpace
  {
    public string SpaceName;
    public List<EnergyAnalysisSurface> _surfaces = new List<EnergyAnalysisSurface>();

    public EnergyAnalysisSpace(string name)
    {
      SpaceName = name;
    }

    public IList<EnergyAnalysisSurface> GetAnalyticalSurfaces()
    {
      return _surfaces;
    }
  }

  public class EnergyAnalysisSurface
  {
    private EnergyAnalysisSpace _adjacent;
    private EnergyAnalysisOpening _opening;

    public EnergyAnalysisSurface(EnergyAnalysisSpace adjacent, EnergyAnalysisOpening opening)
    {
      _adjacent = adjacent;
      _opening = opening;
    }

    // Null for a surface on the outside.
    public EnergyAnalysisSpace GetAdjacentAnalyticalSpace()
    {
      return _adjacent;
    }

    public IList<EnergyAnalysisOpening> GetAnalyticalOpenings()
    {
      return new List<EnergyAnalysisOpening> { _opening };
    }
  }

  public class EnergyAnalysisOpening
  {
    public string OpeningName;

    public EnergyAnalysisOpening(string name)
    {
      OpeningName = name;
    }
  }
}
