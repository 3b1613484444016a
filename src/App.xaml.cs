using System.Windows;

namespace FromImageToVideo {
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application {
  }
}
