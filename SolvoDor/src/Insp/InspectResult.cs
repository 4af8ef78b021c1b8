/*
 * Plain result containers for inspection output. An InspectResult owns a list of DefectsList, and
 * each DefectsList owns Defects with their point lists. A MultiResult groups several
 * InspectResults with scratches and zone items. Both ClearList methods empty these nested lists
 * from the inside out and keep the same list objects for reuse.
 */
using System.Collections.Generic;
using OpenCvSharp;
using System.Windows.Media;

namespace SolvoDor.Insp
{
    /// <summary>
    /// Holds gray-level statistics as three independent doubles; nothing here derives Tolerance
    /// from Mean or StdDev, so callers must set all three.
    /// </summary>
    public class CenterGrayModel
    {
        private double _mean;
        private double _stddev;
        private double _tolerance; // 허용 오차 (예: 평균 + 3σ)

        public double Mean
        {
            get => _mean;
            set => _mean = value;
        }
        public double StdDev
        {
            get => _stddev;
            set => _stddev = value;
        }
        public double Tolerance
        {
            get => _tolerance;
            set => _tolerance = value;
        }
    }

    public class CenterItem
    {
        public int index = 0;
        public Point point;
        public double radius;
        public bool valid;
        public bool corrected;
        public Point point_b;  //260108 보정전 중심 좌표
        public Point point_2;  //260108 후보2 중심 좌표
        public Point point_3;  //260108 후보3 중심 좌표
        /// <summary>
        /// Point is an OpenCvSharp struct, so point starts at (0, 0). Any field a constructor
        /// leaves unset keeps its default: 0 for radius, false for valid and corrected, and (0, 0)
        /// for the extra points.
        /// </summary>
        public CenterItem()
        {
            index = 0; point = new Point();
        }
        public CenterItem(int _idx, Point _pt)
        {
            index = _idx; point = _pt;
        }
        public CenterItem(int _idx, Point _pt, bool _vaild)
        {
            index = _idx; point = _pt; valid = _vaild;
        }
        public CenterItem(int _idx, Point _pt, double _radius)
        {
            index = _idx; point = _pt; radius = _radius;
        }
        public CenterItem(int _idx, Point _pt, double _radius, bool _valid)
        {
            index = _idx; point = _pt; radius = _radius; valid = _valid;
        }
    }

    public class DefectData
    {
        private int _index;
        private int _order;
        private double _val;
        private string? _um;
        public int index
        {
            get => _index;
            set => _index = value;
        }
        public int order
        {
            get => _order;
            set => _order = value;
        }
        public double val
        {
            get => _val;
            set => _val = value;
        }
        public string? um
        {
            get => _um;
            set => _um = value;
        }
    }

    public class Defects
    {
        public int type;
        public double diameter;
        public List<Point> pointList = new List<Point>();
    }

    public class DefectsList
    {
        public bool passes = true;
        public List<Defects> defectsInfo = new();
    }

    public class InspectResult
    {
        public bool passes = true;
        public string message = string.Empty;
        public string summary = string.Empty;
        public List<DefectsList> resultList = new();
        /// <summary>
        /// Resets passes to true and empties the strings. It then clears each defect's point list
        /// before clearing the defect lists, so other code still holding those Defects or
        /// DefectsList objects sees them emptied too.
        /// </summary>
        public void ClearList()
        {
            passes = true;
            message = string.Empty;
            summary = string.Empty;
            for (int i = 0; i < resultList.Count; i++)
            {
                for (int j = 0; j < resultList[i].defectsInfo.Count; j++)
                {
                    resultList[i].defectsInfo[j].pointList.Clear();
                }
                resultList[i].defectsInfo.Clear();
            }
            resultList.Clear();
        }
    }

    public class LineInfo
    {
        public Point point1;
        public Point point2;
        public double dist;
        public int order = -1;
        public int inner = -1;
        /// <summary>
        /// order and inner start at -1 and dist at 0 until a caller assigns them.
        /// </summary>
        public LineInfo()
        {
            order = -1; dist = 0; inner = -1;
        }
    }
    public class MultiResult
    {
        public string? id;
        public int status;
        public Point point;
        public List<InspectResult> inspectList = new();
        public List<Scratches> scratches = new();
        public List<SolvoDor.Data.ZoneItem> zoneList = new();

        /// <summary>
        /// Pre-fills zoneList with _zcnt new ZoneItem objects; a zero or negative count leaves it
        /// empty.
        /// </summary>
        public MultiResult(int _zcnt)
        {
            for (int i = 0; i < _zcnt; i++)
            {
                SolvoDor.Data.ZoneItem _item = new();
                zoneList.Add(_item);
            }
        }

        /// <summary>
        /// Empties all three lists, including zoneList, so after this call zoneList has zero items
        /// rather than the _zcnt entries the constructor created.
        /// </summary>
        public void ClearList()
        {
            for (int i = 0; i < inspectList.Count; i++)
            {
                inspectList[i].ClearList();
            }
            inspectList.Clear();
            scratches.Clear();
            zoneList.Clear();
        }
    }

    public class Scratches
    {
        public int type;
        public LineGeometry origin;
        public LineGeometry line;
        public double width;
        /// <summary>
        /// Both LineGeometry objects are created with default endpoints, so neither is null after
        /// construction.
        /// </summary>
        public Scratches()
        {
            type = 0;
            origin = new LineGeometry();
            line = new LineGeometry();
            width = 0.0;
        }
    }
}
