using System.Windows;

namespace Cryplix
{
    /// <summary>
    /// Приложение.
    /// </summary>
    public partial class App : Application
    {
    }
}
