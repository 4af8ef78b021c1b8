namespace SolvoDor.Data
{
    /// <summary>
    /// ML 모델 파일 경로 (ImageProcess.initTorchSharp, 실행 폴더 기준)
    /// </summary>
    public static class US
    {
        /// <summary>
        /// Forward slashes work as path separators in the .NET file APIs on Windows.
        /// </summary>
        public const string US_MVIT_TN_10_FULL_PATH = "model/MVIT_TN_10.zip";      // 일반 촬영용
        public const string US_MVIT_TN_10N_FULL_PATH = "model/MVIT_TN_10N.zip";    // super wide one shot 용
    }
}
