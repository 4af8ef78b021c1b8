namespace SolvoDor.Data
{
    /// <summary>
    /// 히스토그램 창 (ImageProcess.CalcInfo) 에 쓰는 문자열
    /// </summary>
    public static class Lang
    {
        public const string StrInsep2 = "L:{0} R:{1} D:{2}";         // 밝기 최소, 최대, 차이
        /// <summary>
        /// F1 shows one decimal, so 12.34 prints as 12.3.
        /// </summary>
        public const string StrInsep3 = "TT:{0:F1} LC:{1:F1}";       // TT, LC 평균 밝기
        public const string StrInsep4 = "{0}";                       // edge 위치
    }
}
