namespace SolvoDor.UI
{
    /// <summary>
    /// 결과 영상에 쓰는 문자열 (ImageProcess.LayoutReport)
    /// </summary>
    public static class MultiLang
    {
        // 가상칩 결과 band 의 순번
        public static string ui_scan_info_msg8()
        {
            // D2 pads to two digits: 7 becomes "07".
            return "{0:D2}";
        }

        // 심선 영상의 port:순번
        public static string ui_scan_info_msg11()
        {
            // Port 3, index 12 gives "C03:12".
            return "C{0:D2}:{1:D2}";
        }
    }
}
