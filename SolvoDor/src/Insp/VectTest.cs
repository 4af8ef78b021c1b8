/*
 * Mutable pair of OpenCvSharp Vec4f values with no behaviour.
 */
using OpenCvSharp;

namespace SolvoDor.Insp
{
    public class VectTest
    {
        public Vec4f vec4p1 { get; set; }
        public Vec4f vec4p2 { get; set; }
    }
}
