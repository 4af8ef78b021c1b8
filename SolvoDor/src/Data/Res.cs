/*
 * Format strings for zone verdict texts: longer phrases and fragments for the report, and short
 * "... > N" forms for the history summary. Size placeholders use the custom format 0.##, which
 * keeps at most two decimals and drops trailing zeros, so 10 gives "10" and 12.5 gives "12.5", as
 * in "Defects larger than 12.5 um".
 */
namespace SolvoDor.Data
{
    /// <summary>
    /// zone 판정 메시지 (ImageProcess.CheckDefectAreaInternal).
    /// message 는 보고서에, summary 는 이력에 "zone,summary/zone,summary" 로 들어가므로 summary 에는 ',' '/' 를 쓰지 않는다.
    /// </summary>
    public static class Res
    {
        public const string Insp_Build_report_0 = "Defects larger than {0:0.##} um";
        public const string Insp_Build_report_1 = "Defect size > {0:0.##}um";
        /// <summary>
        /// This separator holds a comma, so under the rule above it fits only report text, never a
        /// summary.
        /// </summary>
        public const string Insp_Build_report_2 = ", ";
        public const string Insp_Build_report_3 = "Defects ";
        public const string Insp_Build_report_4 = "more than {0}";
        public const string Insp_Build_report_5 = "; ";
        /// <summary>
        /// Summary form of a count limit: "Defect count &gt; 5" for 5, with no comma or slash.
        /// </summary>
        public const string Insp_Build_report_6 = "Defect count > {0}";
        public const string Insp_Build_report_7 = " (of {0:0.##} um and larger)";
        public const string Insp_Build_report_8 = "Defect min {0:0.##}um";
        public const string Insp_Build_report_9 = "Scratches more than {0}";
        public const string Insp_Build_report_10 = "Scratch count > {0}";
        public const string Insp_Build_report_11 = " (wider than {0:0.##} um)";
        public const string Insp_Build_report_12 = "Scratch min {0:0.##}um";
        public const string Insp_Build_report_13 = "Scratches ";
        public const string Insp_Build_report_14 = "in the core";
        public const string Insp_Build_report_15 = "Scratch in core";
        public const string Insp_Build_report_16 = "wider than {0:0.##} um";
        public const string Insp_Build_report_17 = "Scratch width > {0:0.##}um";
        /// <summary>
        /// Joins two already formatted parts, so "A" and "B" give "A; B".
        /// </summary>
        public const string Insp_Build_report_18 = "{0}; {1}";
    }
}
