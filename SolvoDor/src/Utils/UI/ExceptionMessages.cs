/*
 * Holds one constant error message for a surface fit with too few valid points.
 */
namespace SolvoDor.Utils.UI
{
    public static class ExceptionMessages
    {
        public const string eImage = "Not enough valid points in the image for the surface fit.";
    }
}
