/*
 * Mutable record of two OpenCvSharp Vec4f values, two doubles and an integer, with no behaviour.
 */
using OpenCvSharp;

namespace SolvoDor.Insp
{
    public class VectorItem
    {
        public Vec4f vec4 { get; set; }
        public double wid { get; set; }
        public double dist { get; set; }
        public Vec4f vec4ext { get; set; }
        public int chk { get; set; }
    }
}
