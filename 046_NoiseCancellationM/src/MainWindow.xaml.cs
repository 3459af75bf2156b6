using System.Windows;

namespace Noise_Cancellation_M;

/// <summary>
/// The window App.xaml starts (StartupUri). No code of the program reads or drives it further.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
