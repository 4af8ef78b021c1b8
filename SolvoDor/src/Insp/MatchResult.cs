/*
 * Data holder for a slot-matching outcome: a pitch, a base X, a reference Y, the per-slot matches
 * and the points that were not used. Both lists start empty, and their setters replace the list
 * reference rather than copying the contents.
 */
using OpenCvSharp;
using System.Collections.Generic;

namespace SolvoDor.Insp
{
    public class MatchResult
    {
        private double _pitch;
        private double _baseX;
        private double _referenceY;
        private List<SlotMatchResult> _matches = new();
        private List<Point2d> _unusedPoints = new();

        public double Pitch
        {
            get => _pitch;
            set => _pitch = value;
        }
        public double BaseX
        {
            get => _baseX;
            set => _baseX = value;
        }
        public double ReferenceY
        {
            get => _referenceY;
            set => _referenceY = value;
        }
        public List<SlotMatchResult> Matches
        {
            get => _matches;
            set => _matches = value;
        }
        public List<Point2d> UnusedPoints
        {
            get => _unusedPoints;
            set => _unusedPoints = value;
        }  // 계산에 사용되지 않은 포인트
    }
}
