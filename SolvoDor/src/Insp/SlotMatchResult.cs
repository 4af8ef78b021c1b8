/*
 * Mutable per-slot match record using OpenCvSharp points; MatchedPoint is nullable, so a slot can
 * carry no matched point.
 */
using OpenCvSharp;

namespace SolvoDor.Insp
{
    public class SlotMatchResult
    {
        public int SlotIndex { get; set; }
        public Point2d ExpectedPoint { get; set; }
        public Point2d? MatchedPoint { get; set; }
        public double Error { get; set; }
        public bool IsMatched { get; set; }
        public bool IsOutlier { get; set; }
    }
}
