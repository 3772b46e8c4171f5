using System.Windows;

namespace XamTreeExample
{
    /// <summary>
    /// The example application; it opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
