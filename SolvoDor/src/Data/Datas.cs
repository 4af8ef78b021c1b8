/*
 * Holds the program's in-memory data models and the static lists that share them. UserItem adds
 * account fields on top of CommonItem. ZoneItem holds one zone's limits, its result counts, its
 * pass flags and its check flags. UserComboObject pairs a display string with up to four values.
 * DataList keeps the lists as public static fields that every caller shares. Its finders scan one
 * of those lists and return the first matching index, or -1. The _mode code decides which list is
 * searched.
 */
using System;
using System.Collections.Generic;



namespace SolvoDor.Data
{
/// <summary>
/// 사용자 정보를 담는 Class
/// </summary>
public class UserItem : CommonItem
{
    /// <summary>
    /// Only uid is read elsewhere in this file: findListIndexByName matches users on uid, not on
    /// name. findListIndex matches them on the id inherited from CommonItem.
    /// </summary>
    private string _uid;
    public string uid
    {
        get { return _uid; }
        set { _uid = value; }
    }
    private string _pw;
    public string pw
    {
        get { return _pw; }
        set { _pw = value; }
    }
    private string _company;
    public string company
    {
        get { return _company; }
        set { _company = value; }
    }
    private string _device_name;
    public string device_name
    {
        get { return _device_name; }
        set { _device_name = value; }
    }
    private int _grade;
    public int grade
    {
        get { return _grade; }
        set { _grade = value; }
    }
    private string _grade_name;
    public string grade_name
    {
        get { return _grade_name; }
        set { _grade_name = value; }
    }
    private string _permission;
    public string permission
    {
        get { return _permission; }
        set { _permission = value; }
    }
}

/// <summary>
/// 결함 구역 정보를 담는 Class
/// </summary>
public class ZoneItem
{
    /// <summary>
    /// Limits, result counts, pass flags and check flags are separate plain properties. Nothing in
    /// this class derives one group from another, so callers that set counts must set the matching
    /// passes and chk flags themselves.
    /// </summary>
    private int _number;
    public int number
    {
        get { return _number; }
        set { _number = value; }
    }
    private string _name;
    public string name
    {
        get { return _name; }
        set { _name = value; }
    }
    private string _color;
    public string color
    {
        get { return _color; }
        set { _color = value; }
    }
    /// <summary>
    /// innerDiameter and outerDiameter are stored as given. Nothing here checks that inner is below
    /// outer or that either is positive.
    /// </summary>
    private double _innerDiameter;
    public double innerDiameter
    {
        get { return _innerDiameter; }
        set { _innerDiameter = value; }
    }
    private double _outerDiameter;
    public double outerDiameter
    {
        get { return _outerDiameter; }
        set { _outerDiameter = value; }
    }
    private double _maxDefectsDiameter;
    public double maxDefectsDiameter
    {
        get { return _maxDefectsDiameter; }
        set { _maxDefectsDiameter = value; }
    }
    private int _maxNumberDefect;
    public int maxNumberDefect
    {
        get { return _maxNumberDefect; }
        set { _maxNumberDefect = value; }
    }
    private double _minDefectDiameter;
    public double minDefectDiameter
    {
        get { return _minDefectDiameter; }
        set { _minDefectDiameter = value; }
    }
    private int _maxScratches;
    public int maxScratches
    {
        get { return _maxScratches; }
        set { _maxScratches = value; }
    }
    private double _maxScratchWidth;
    public double maxScratchWidth
    {
        get { return _maxScratchWidth; }
        set { _maxScratchWidth = value; }
    }
    private double _minScratchWidth;
    public double minScratchWidth
    {
        get { return _minScratchWidth; }
        set { _minScratchWidth = value; }
    }

    // 검사 결과
    private int _defectParticleCount;
    /// <summary>
    /// These counts start at 0, the default for int, until an inspection result is written into
    /// them. The same holds for the scratch counts below.
    /// </summary>
    public int defectParticleCount
    {
        get { return _defectParticleCount; }
        set { _defectParticleCount = value; }
    }
    private int _ignoredDefectParticleCount;
    public int ignoredDefectParticleCount
    {
        get { return _ignoredDefectParticleCount; }
        set { _ignoredDefectParticleCount = value; }
    }
    private int _defectOverMaxDiameterCount;
    public int defectOverMaxDiameterCount
    {
        get { return _defectOverMaxDiameterCount; }
        set { _defectOverMaxDiameterCount = value; }
    }
    /// <summary>
    /// Area is kept as a double, separate from the integer particle counts.
    /// </summary>
    private double _defectParticleAreaUM2;
    public double defectParticleAreaUM2
    {
        get { return _defectParticleAreaUM2; }
        set { _defectParticleAreaUM2 = value; }
    }

    // 검사 결과
    private int _scratchCount;
    public int scratchCount
    {
        get { return _scratchCount; }
        set { _scratchCount = value; }
    }
    private int _ignoredScratchCount;
    public int ignoredScratchCount
    {
        get { return _ignoredScratchCount; }
        set { _ignoredScratchCount = value; }
    }
    private int _scratchOverMaxWidthCount;
    public int scratchOverMaxWidthCount
    {
        get { return _scratchOverMaxWidthCount; }
        set { _scratchOverMaxWidthCount = value; }
    }

    // 검사 결과: passes
    private bool _passes;
    /// <summary>
    /// passes is not computed from passesDefects, passesScratches and passesPits. Each of the four
    /// starts true from the constructor and changes only when a caller sets it.
    /// </summary>
    public bool passes
    {
        get { return _passes; }
        set { _passes = value; }
    }
    private bool _passesDefects;
    public bool passesDefects
    {
        get { return _passesDefects; }
        set { _passesDefects = value; }
    }
    private bool _passesScratches;
    public bool passesScratches
    {
        get { return _passesScratches; }
        set { _passesScratches = value; }
    }
    private bool _passesPits;
    public bool passesPits
    {
        get { return _passesPits; }
        set { _passesPits = value; }
    }

    // 불량 체크
    private bool _chkMaxDefectDiameter;
    /// <summary>
    /// The chk flags all start false. A zone therefore reports no failed check until a caller marks
    /// one.
    /// </summary>
    public bool chkMaxDefectDiameter
    {
        get { return _chkMaxDefectDiameter; }
        set { _chkMaxDefectDiameter = value; }
    }
    private bool _chkMaxNumberDefect;
    public bool chkMaxNumberDefect
    {
        get { return _chkMaxNumberDefect; }
        set { _chkMaxNumberDefect = value; }
    }
    private bool _chkMinDefectDiameter;
    public bool chkMinDefectDiameter
    {
        get { return _chkMinDefectDiameter; }
        set { _chkMinDefectDiameter = value; }
    }
    private bool _chkDefects;
    public bool chkDefects
    {
        get { return _chkDefects; }
        set { _chkDefects = value; }
    }
    private bool _chkMaxScratches;
    public bool chkMaxScratches
    {
        get { return _chkMaxScratches; }
        set { _chkMaxScratches = value; }
    }
    private bool _chkMaxScratchWidth;
    public bool chkMaxScratchWidth
    {
        get { return _chkMaxScratchWidth; }
        set { _chkMaxScratchWidth = value; }
    }   
    private bool _chkMinScratchWidth;
    public bool chkMinScratchWidth
    {
        get { return _chkMinScratchWidth; }
        set { _chkMinScratchWidth = value; }
    }
    private bool _chkScratches;
    public bool chkScratches
    {
        get { return _chkScratches; }
        set { _chkScratches = value; }
    }

    /// <summary>
    /// After construction a zone passes every category and fails no check. All numeric limits and
    /// counts are 0, and name and color are null.
    /// </summary>
    public ZoneItem()
    {
        passes = true;
        passesDefects = true;
        passesScratches = true;
        passesPits = true;

        // false is already the default value of a bool field, so these assignments only make the
        // starting state explicit. Removing them would not change behaviour.
        chkMaxDefectDiameter = false;
        chkMaxNumberDefect = false;
        chkMinDefectDiameter = false;
        chkDefects = false;
        chkMaxScratches = false;
        chkMaxScratchWidth = false;
        chkMinScratchWidth = false;
        chkScratches = false;

    }
}

/// <summary>
/// 다중 ComboBox 정보를 담는 Class
/// </summary>
public class UserComboObject
{
    /// <summary>
    /// The four value slots are typed object, so a slot holds whatever the chosen constructor
    /// stored. Slots that no constructor argument fills stay null.
    /// </summary>
    private object value1;
    private object value2;
    private object value3;
    private object value4;
    private string display_value;
    /// <summary>
    /// This overload takes an object, so non-string values such as numbers can be stored in value1.
    /// A plain string argument binds to the string overload below instead, through normal overload
    /// resolution.
    /// </summary>
    public UserComboObject(string display, object value1) 
    {
        this.display_value = display;
        this.value1 = value1;
    }
    public UserComboObject(string display, string value1)
    {
        this.display_value = display;
        this.value1 = value1;
    }
    /// <summary>
    /// The overloads with two to four values accept only strings. To keep a non-string second
    /// value, a caller must convert it first.
    /// </summary>
    public UserComboObject(string display, string value1, string value2)
    {
        this.display_value = display;
        this.value1 = value1;
        this.value2 = value2;
    }
    public UserComboObject(string display, string value1, string value2, string value3)
    {
        this.display_value = display;
        this.value1 = value1;
        this.value2 = value2;
        this.value3 = value3;
    }
    public UserComboObject(string display, string value1, string value2, string value3, string value4)
    {
        this.display_value = display;
        this.value1 = value1;
        this.value2 = value2;
        this.value3 = value3;
        this.value4 = value4;
    }
    /// <summary>
    /// Returning display_value lets a list control that shows each item's ToString display this
    /// text. The values stay hidden behind it.
    /// </summary>
    public override string ToString()
    {
        return display_value;
    }
    public object getUserValue1 { get { return value1; } }
    /// <summary>
    /// Convert.ToInt32 turns a null value1 into 0 and a numeric string such as "12" into 12. A
    /// non-numeric string throws FormatException, and an out-of-range value throws
    /// OverflowException.
    /// </summary>
    public int getUserValue1ByInt { get { return Convert.ToInt32(value1); } }
    public object getUserValue2 { get { return value2; } }
    public object getUserValue3 { get { return value3; } }
    public object getUserValue4 { get { return value4; } }
    public string getUserDisplayName { get { return Convert.ToString(display_value); } }
}

    /// <summary>
    /// 리스트 데이터를 담는 Class
    /// </summary>
    public class DataList
    {
        /// <summary>
        /// Each list starts empty when the class is first used and is shared by the whole program.
        /// Adding, removing or reordering items changes the indexes that every finder below
        /// returns.
        /// </summary>
        public static List<CommonItem> vendorList = new List<CommonItem>();
        public static List<CommonItem> deviceList = new List<CommonItem>();
        public static List<CommonItem> jigtypeList = new List<CommonItem>();
        public static List<CommonItem> connectorList = new List<CommonItem>();
        public static List<CommonItem> ferruleList = new List<CommonItem>();
        public static List<CommonItem> lenstypeList = new List<CommonItem>();
        public static List<CommonItem> fibertypeList = new List<CommonItem>();
        public static List<UserItem> userList = new List<UserItem>();
        public static List<ProductItem> productList = new List<ProductItem>();
        public static List<ProductCorrItem> procorrList = new List<ProductCorrItem>();
        public static List<JigItem> jigList = new List<JigItem>();
        public static List<ProfileItem> profileList = new List<ProfileItem>();

        /// <summary>
        /// The two resolution lists and portcorrList are not searched by any finder in this class.
        /// </summary>
        public static List<UserComboObject> resolution1List = new List<UserComboObject>();
        public static List<UserComboObject> resolution2List = new List<UserComboObject>();

        public static List<JigPortItem> portcorrList = new List<JigPortItem>();

        /// <summary>
        /// Scans the chosen list from index 0 and stops at the first item whose id equals _id.
        /// Duplicates therefore yield the lowest index: with ids [5, 9, 9] and _id 9 the result is
        /// 1. An empty list, a missing id or an unmatched code returns -1.
        /// </summary>
        public static int findListIndex(string _mode, int _id)
        {
            // return index of list
            int returnid = -1;

            // The cases are exact, case-sensitive string matches, so "usr" finds nothing. The
            // switch has no default, and only eleven codes have cases. procorrList, portcorrList
            // and the resolution lists cannot be reached through it.
            switch (_mode)
            {
                // userList holds UserItem, which inherits id from CommonItem. That lets the user
                // case compare ids the same way the CommonItem lists do.
                case @_.q.user:
                    for (int i = 0; i < userList.Count; i++)
                    {
                        if (userList[i].id.Equals(_id)) { returnid = i; break; }
                    }
                    break;
                case @_.q.vendor:
                    for (int i = 0; i < vendorList.Count; i++)
                    {
                        if (vendorList[i].id.Equals(_id)) { returnid = i; break; }
                    }
                    break;
                case @_.q.device:
                    for (int i = 0; i < deviceList.Count; i++)
                    {
                        if (deviceList[i].id.Equals(_id)) { returnid = i; break; }
                    }
                    break;
                case @_.q.jigtype:
                    for (int i = 0; i < jigtypeList.Count; i++)
                    {
                        if (jigtypeList[i].id.Equals(_id)) { returnid = i; break; }
                    }
                    break;
                case @_.q.connector:
                    for (int i = 0; i < connectorList.Count; i++)
                    {
                        if (connectorList[i].id.Equals(_id)) { returnid = i; break; }
                    }
                    break;
                case @_.q.ferrule:
                    for (int i = 0; i < ferruleList.Count; i++)
                    {
                        if (ferruleList[i].id.Equals(_id)) { returnid = i; break; }
                    }
                    break;
                case @_.q.lenstype:
                    for (int i = 0; i < lenstypeList.Count; i++)
                    {
                        if (lenstypeList[i].id.Equals(_id)) { returnid = i; break; }
                    }
                    break;
                case @_.q.fibertype:
                    for (int i = 0; i < fibertypeList.Count; i++)
                    {
                        if (fibertypeList[i].id.Equals(_id)) { returnid = i; break; }
                    }
                    break;
                // The product list holds ProductItem, not CommonItem, but the search is the same
                // id comparison. A product's index here says nothing about its jig;
                // findProductListIndexByName handles that.
                case @_.q.produ:
                    for (int i = 0; i < productList.Count; i++)
                    {
                        if (productList[i].id.Equals(_id)) { returnid = i; break; }
                    }
                    break;
                case @_.q.jig:
                    for (int i = 0; i < jigList.Count; i++)
                    {
                        if (jigList[i].id.Equals(_id)) { returnid = i; break; }
                    }
                    break;
                case @_.q.profile:
                    for (int i = 0; i < profileList.Count; i++)
                    {
                        if (profileList[i].id.Equals(_id)) { returnid = i; break; }
                    }
                    break;
            }

            return returnid;
        }

        /// <summary>
        /// Works like findListIndex but compares a name string through the item's instance Equals,
        /// which for strings is ordinal and case-sensitive. With names ["Lens", "lens"] and _name
        /// "lens" the result is 1. An unmatched code, empty list or absent name returns -1.
        /// </summary>
        public static int findListIndexByName(string _mode, string _name)
        {
            // return index of list
            int returnname = -1;

            switch (_mode)
            {
                // Users are matched on uid, not name, so a user's display name cannot find them
                // here. If an entry's uid is null, calling Equals on it throws
                // NullReferenceException before later entries are checked.
                case @_.q.user:
                    for (int i = 0; i < userList.Count; i++)
                    {
                        if (userList[i].uid.Equals(_name)) { returnname = i; break; }
                    }
                    break;
                case @_.q.vendor:
                    for (int i = 0; i < vendorList.Count; i++)
                    {
                        if (vendorList[i].name.Equals(_name)) { returnname = i; break; }
                    }
                    break;
                case @_.q.device:
                    for (int i = 0; i < deviceList.Count; i++)
                    {
                        if (deviceList[i].name.Equals(_name)) { returnname = i; break; }
                    }
                    break;
                case @_.q.jigtype:
                    for (int i = 0; i < jigtypeList.Count; i++)
                    {
                        if (jigtypeList[i].name.Equals(_name)) { returnname = i; break; }
                    }
                    break;
                case @_.q.connector:
                    for (int i = 0; i < connectorList.Count; i++)
                    {
                        if (connectorList[i].name.Equals(_name)) { returnname = i; break; }
                    }
                    break;
                case @_.q.ferrule:
                    for (int i = 0; i < ferruleList.Count; i++)
                    {
                        if (ferruleList[i].name.Equals(_name)) { returnname = i; break; }
                    }
                    break;
                case @_.q.lenstype:
                    for (int i = 0; i < lenstypeList.Count; i++)
                    {
                        if (lenstypeList[i].name.Equals(_name)) { returnname = i; break; }
                    }
                    break;
                case @_.q.fibertype:
                    for (int i = 0; i < fibertypeList.Count; i++)
                    {
                        if (fibertypeList[i].name.Equals(_name)) { returnname = i; break; }
                    }
                    break;
                case @_.q.produ:
                    for (int i = 0; i < productList.Count; i++)
                    {
                        if (productList[i].name.Equals(_name)) { returnname = i; break; }
                    }
                    break;
                case @_.q.jig:
                    for (int i = 0; i < jigList.Count; i++)
                    {
                        if (jigList[i].name.Equals(_name)) { returnname = i; break; }
                    }
                    break;
                case @_.q.profile:
                    for (int i = 0; i < profileList.Count; i++)
                    {
                        if (profileList[i].name.Equals(_name)) { returnname = i; break; }
                    }
                    break;
            }

            return returnname;
        }

        /// <summary>
        /// A product matches only when both its name and its jig_id agree. With products [("A", jig
        /// 1), ("A", jig 2)], _name "A" and _jig_id 2, the first entry is skipped and 1 is
        /// returned. The same name may appear once per jig without ambiguity.
        /// </summary>
        public static int findProductListIndexByName(int _jig_id, string _name)
        {
            // return index of list
            int returnname = -1;

            for (int i = 0; i < productList.Count; i++)
            {
                if (productList[i].name.Equals(_name) && productList[i].jig_id == _jig_id) { returnname = i; break; }
            }

            return returnname;
        }

        /// <summary>
        /// Returns the index of the first entry whose product_id and device_id both equal the
        /// arguments. With entries [(3, 7), (3, 8)], the call (3, 8) returns 1. If the pair is
        /// absent it returns -1, and callers can use that to decide whether to add a new entry.
        /// </summary>
        public static int findProductCorrList(int _product_id, int _device_id)
        {
            // return index of list
            int returnname = -1;

            for (int i = 0; i < procorrList.Count; i++)
            {
                if (procorrList[i].product_id == _product_id && procorrList[i].device_id == _device_id) { returnname = i; break; }
            }

            return returnname;
        }

        // The list codes the callers pass as _mode; nested so that `out _` elsewhere stays a discard.
        private static class _
        {
            public static class q
            {
                /// <summary>
                /// Each code is a const so it can serve as a case label in both switch statements.
                /// Because the enclosing class is private, callers outside DataList cannot name
                /// these constants and must pass the same literal strings, such as "USR" or "PRD".
                /// </summary>
                public const string user = "USR", vendor = "VEN", device = "DEV", jigtype = "JTY", connector = "CON", ferrule = "FER";
                public const string lenstype = "LTY", fibertype = "FTY", produ = "PRD", jig = "JIG", profile = "PRF";
            }
        }
    }
}
