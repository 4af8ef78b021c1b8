/*
 * Two nested enums, DNAME and DTYPE, each holding one zero-valued member.
 */
namespace SolvoDor.Collections
{
    public static class Senum
    {
        public enum DNAME
        {
            EMPTY = 0
        }

        public enum DTYPE
        {
            WINUSB = 0
        }
    }
}
