namespace SolvoDor.Intf
{
    /// <summary>
    /// MT 간섭계 캘리브레이션 한 위치의 값 (ImageProcess.MTCALLIST, config\intfcali{id}.txt 의 "angle,xoff,yoff" 한 줄)
    /// </summary>
    public class IntfCalibrationItem
    {
        public string item { get; set; }    // "pos_1" ...
        /// <summary>
        /// The angle is held as a string while the offsets are doubles, so it must be parsed before
        /// any arithmetic.
        /// </summary>
        public string angle { get; set; }   // 회전 각도 (deg)
        public double xoff { get; set; }    // 측정 Sx
        public double yoff { get; set; }    // 측정 Sy
        public double xapex { get; set; }   // Sx - 평균 Sx (Apex 보정 오프셋)
        public double yapex { get; set; }   // Sy - 평균 Sy (Apex 보정 오프셋)
    }
}
