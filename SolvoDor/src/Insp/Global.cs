namespace SolvoDor.Insp
{
    public static class Global
    {
        public static class CnsMgr
        {
            /// <summary>
            /// ML 중심 검출 모델 (US.US_MVIT_TN_10*) 의 class label
            /// </summary>
            public static class Model
            {
                public const string UpCl = "up";    // 위쪽 카메라: 심선, guide hole
                public const string DnCl = "down";  // 아래쪽 카메라
            }
        }
    }
}
