// Stand-in for the foreign namespaces Ixvirio.Product and Ixvirio.Utils that Appenv.cs imports (their library is not in the
// repo or the registry): the types Appenv names from them, without members (nothing reads one).
namespace Ixvirio.Product
{
    public class Casting
    {
    }
}

namespace Ixvirio.Utils
{
    public delegate void VideoModeChangedEventHandler(int mode);

    public class VisualChanel
    {
    }

    public class VisualLibColorConvert
    {
    }
}
