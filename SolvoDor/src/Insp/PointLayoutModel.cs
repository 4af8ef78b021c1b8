/*
 * Holds three init-only doubles that are fixed after object initialization, so a built model
 * cannot change.
 */
namespace SolvoDor.Insp
{
    /// <summary>
    /// Layout 모델
    /// </summary>
    public class PointLayoutModel
    {
        public double MedianPitch { get; init; }
        public double MedianY { get; init; }
        public double BaseX { get; init; }
    }
}
