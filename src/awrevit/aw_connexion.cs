/*
 * Holds an integer ID and a list of wall integers with start and end points. The constructor keeps
 * the given list reference.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace awrevit
{
    public class aw_connexion
    {
        public int _ID;
        public List<int> _walls;
        public XYZ _pntStart;
        public XYZ _pntEnd;

        public aw_connexion(int ID, List<int> walls, XYZ pntStart, XYZ pntEnd)
        {
            _ID = ID;
            _walls = walls;
            _pntStart = pntStart;
            _pntEnd = pntEnd;
        }
    }
}
