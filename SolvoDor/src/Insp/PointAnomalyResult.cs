/*
 * Mutable per-point record holding an index, several double error measures, a score and two flags;
 * it computes nothing itself.
 */
namespace SolvoDor.Insp
{
    public class PointAnomalyResult
    {
        public int Index { get; set; }
        public double MidpointError { get; set; }
        public double ErrorRatio { get; set; }
        public bool IsCorrected { get; set; }
        public double AngleError { get; set; }
        public double SpacingError { get; set; }
        public double Score { get; set; }
        public bool IsOutlier { get; set; }
    }
}
