namespace SolvoDor.Result
{
    /// <summary>
    /// MultiResult.status: MT 한 심선의 판정 상태 (2 는 측정 실패로 프로그램이 모든 zone 을 불합격 처리)
    /// </summary>
    public static class DefectsJudgment
    {
        /// <summary>
        /// Plain int values; changing one changes the meaning of every status already stored.
        /// </summary>
        public const int GOOD = 0;  // 검사 완료
        public const int SKIP = 1;  // 검사 중 (끝나면 GOOD)
        public const int NONE = 2;  // 심선을 찾지 못함
        public const int X1F = 3;   // 검사하지 않는 위치 (8심 MT 의 가운데 4 자리)
    }
}
