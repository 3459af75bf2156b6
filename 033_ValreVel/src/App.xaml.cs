using System.Windows;

namespace ValreVel;

public partial class App : Application
{
}
