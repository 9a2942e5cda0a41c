using System.Windows;

namespace BX171;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
