namespace SolvoDor.UI
{
    /// <summary>
    /// 보고서 영상 파일 이름 (ImageProcess.LayoutReport)
    /// {0} 보고서 폴더, {1} 측정 시각, {2} 제품, {3} 시리얼, {4} port, {5} 심선 순번
    /// </summary>
    public static class MyFileHelper
    {
        public static string tempPath1()
        {
            // Format strings, not paths: {4:D2} and {5:D2} pad port and index, so 3 and 12 give
            // _03_12.
            return @"{0}\{1}_{2}_{3}_{4:D2}_{5:D2}_RESULT.png";
        }

        public static string tempPath2()
        {
            return @"{0}\{1}_{2}_{3}_{4:D2}_{5:D2}_RAW.png";
        }

        /// <summary>
        /// The band image is per port, so it has no index placeholder.
        /// </summary>
        public static string tempPath3()
        {
            return @"{0}\{1}_{2}_{3}_{4:D2}_BAND.png";
        }
    }
}
