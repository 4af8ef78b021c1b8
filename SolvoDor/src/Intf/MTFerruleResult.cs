/*
 * Holds measurement values as plain read-write properties: scalar doubles, one string and four
 * lists of doubles, with no logic tying them together.
 */
using System.Collections.Generic;

namespace SolvoDor.Intf
{
    public class MTFerruleResult
    {
        /// <summary>
        /// The four lists start empty, so a fresh instance returns empty lists rather than null
        /// until a setter replaces one.
        /// </summary>
        private List<double> fiberHeights = new();
        private List<double> adjacentHeights = new();
        private List<double> coreDips = new();
        private List<double> fiberRadii = new();
        private double sx;
        public double Sx { set => sx = value; get => sx; }
        private double sy;
        public double Sy { set => sy = value; get => sy; }
        /// <summary>
        /// The list setters store the given reference itself, so later changes made through either
        /// reference are seen by both.
        /// </summary>
        public List<double> FiberHeights { set => fiberHeights = value; get => fiberHeights; }
        public List<double> AdjacentHeights { set => adjacentHeights = value; get => adjacentHeights; }
        private double ha;
        public double HA { set => ha = value; get => ha; }
        private double hb;
        public double HB { set => hb = value; get => hb; }
        private double rx;
        public double Rx { set => rx = value; get => rx; }
        private double ry;
        public double Ry { set => ry = value; get => ry; }
        public List<double> CoreDips { set => coreDips = value; get => coreDips; }
        public List<double> FiberRadii { set => fiberRadii = value; get => fiberRadii; }
        private double geometryLimit;
        public double GeometryLimit { set => geometryLimit = value; get => geometryLimit; }
        private double cd;
        public double CD { set => cd = value; get => cd; }
        /// <summary>
        /// Unlike the lists, this string has no initial value and reads as null until it is set.
        /// </summary>
        private string h;
        public string H { set => h = value; get => h; }
    }
}
