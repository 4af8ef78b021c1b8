namespace SolvoDor.Algo
{
    /// <summary>
    /// DefectData.type 의 불량 종류 (CheckDefectArea 가 매김)
    /// </summary>
    public static class DefectType
    {
        /// <summary>
        /// The second group starts at 11, so these values are neither a contiguous range nor an
        /// index.
        /// </summary>
        public const int BrightSmall = 1;       // 최대 크기를 넘는 defect
        public const int BrightLarge = 2;       // 개수에 드는 defect
        public const int DarkSmall = 3;         // 최소 크기보다 작은 defect
        public const int DarkLarget = 11;       // 최대 크기를 넘는 pit
        public const int Edge = 12;             // 개수에 드는 pit
        public const int Contamination = 13;    // 최소 크기보다 작은 pit
    }
}
