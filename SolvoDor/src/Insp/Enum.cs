/*
 * Defines three enums: an inspection result, a display view, and an inspection state whose many
 * alias names share six underlying values.
 */
using System.ComponentModel.DataAnnotations;

namespace SolvoDor.Insp {


    /// <summary>
    /// BLANK is -1, so default(InspectionResult) is 0, which is FAIL rather than BLANK.
    /// </summary>
    public enum InspectionResult {
        BLANK = -1,
        FAIL = 0,
        PASS = 1,
        CRITICAL = 2
    }

    /// <summary>
    /// As with InspectionResult, default(InspectionView) is 0, which is RED.
    /// </summary>
    public enum InspectionView {
        BLANK = -1,
        RED = 0,
        GREEN = 1,
        FOCUS = 2,
        ORANGE = 3,
        SKIP = 4
    }
    /// <summary>
    /// Values start at 1, so default(InspectionState) is 0 and matches no named member.
    /// </summary>
    public enum InspectionState {
        DIRTY_CIRCLE = 1,
        SHOW_PASSFAIL = 2,
        HIDE_PASSFAIL = 3,
        SHOW_NOTFOUND = 4,
        HIDE_NOTFOUND = 5,
        PROCESS_ERROR = 6,

        // 같은 값의 다른 이름 (StartInspection(profile, showPF): showPF 이면 SHOW_*, 아니면 HIDE_*)
        NotFound = DIRTY_CIRCLE,
        /// <summary>
        /// Aliases are equal to their targets, so a switch cannot have cases for two names of one
        /// value. ToString on such a value may return any of its names.
        /// </summary>
        NOTFOUND = DIRTY_CIRCLE,
        Abnormal = DIRTY_CIRCLE,
        COPY_OK = SHOW_PASSFAIL,
        Found2D = SHOW_PASSFAIL,
        SHOWPASSFAIL = SHOW_PASSFAIL,
        INSPECTION_OK = HIDE_PASSFAIL,
        Found3D = HIDE_PASSFAIL,
        NSHOWPASSFAIL = HIDE_PASSFAIL,
        Passed = HIDE_PASSFAIL,
        Good = HIDE_PASSFAIL,
        Change = HIDE_PASSFAIL,
        Complete = HIDE_PASSFAIL,
        COPY_NG = SHOW_NOTFOUND,
        Failed2D = SHOW_NOTFOUND,
        NOTFOUNDS = SHOW_NOTFOUND,
        INSPECTION_NG = HIDE_NOTFOUND,
        Failed3D = HIDE_NOTFOUND,
        NNOTFOUND = HIDE_NOTFOUND,
        Fail = HIDE_NOTFOUND,
        Error = PROCESS_ERROR,
        NNNOTFOUND = PROCESS_ERROR,
        Retry = PROCESS_ERROR
    }
}
