/*
 * Mutable record of a string, two integers, a double and a WPF point list that starts null.
 */
using System.Collections.Generic;
using System.Windows;

namespace SolvoDor.Insp
{
    public class PositionItem
    {
        public string mpo { get; set; }
        public int idx { get; set; }
        public int type { get; set; }
        public double um { get; set; }
        public List<Point> pl { get; set; }
    }
}
