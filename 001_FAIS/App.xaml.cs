using System.Windows;

namespace WelraRex
{
    public partial class App : Application
    {
    }
}
