/*
 * Mutable data holder for two integer positions, two integer values and an integer state.
 */
namespace SolvoDor.Insp
{
    public class PeakItem
    {
        public int pos1 { get; set; }
        public int pos2 { get; set; }
        public int val1 { get; set; }
        public int val2 { get; set; }
        public int state { get; set; }
    }
}
