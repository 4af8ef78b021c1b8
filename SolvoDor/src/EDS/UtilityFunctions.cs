using SolvoDor.Insp;

namespace SolvoDor.EDS
{
    public static class UtilityFunctions
    {
        /// <summary>
        /// 측정 결과 파일 이름에 쓰는 측정 시각 id (yyyyMMddHHmmss)
        /// </summary>
        public static string GetFileId()
        {
            // HH is 24-hour and every field is zero-padded, so these ids sort in time order as
            // text.
            return InspecCommon._msr_datetime.ToString("yyyyMMddHHmmss");
        }
    }
}
