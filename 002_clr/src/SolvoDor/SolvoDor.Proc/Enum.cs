using System.ComponentModel.DataAnnotations;

namespace SolvoDor.Insp {


    public enum InspectionResult {
        BLANK = -1,
        FAIL = 0,
        PASS = 1,
        CRITICAL = 2
    }

    public enum InspectionView {
        BLANK = -1,
        RED = 0,
        GREEN = 1,
        FOCUS = 2,
        ORANGE = 3,
        SKIP = 4
    }
    public enum InspectionState {
        DIRTY_CIRCLE = 1,
        SHOW_PASSFAIL = 2,
        HIDE_PASSFAIL = 3,
        SHOW_NOTFOUND = 4,
        HIDE_NOTFOUND = 5,
        PROCESS_ERROR = 6
    }
}
