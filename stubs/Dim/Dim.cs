// Stand-in for the foreign namespace Dim that Appenv.cs imports (its library is not in the repo or the registry):
// the type Appenv names from it, without members (nothing reads one).
namespace Dim
{
    public class TolGroup
    {
    }
}
