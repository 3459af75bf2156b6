using System.Windows;

namespace Noise_Cancellation_M;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
