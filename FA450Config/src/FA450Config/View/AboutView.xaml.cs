using System.Windows;

namespace FA450Config.View
{
  /// <summary>
  /// About box; shows AboutVM (its DataContext, set in the XAML).
  /// </summary>
  public partial class AboutView : Window
  {
    public AboutView()
    {
      InitializeComponent();
    }
  }
}
