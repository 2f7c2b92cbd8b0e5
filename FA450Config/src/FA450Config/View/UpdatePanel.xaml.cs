using System.Windows.Controls;

namespace FA450Config.View
{
  /// <summary>
  /// File picker, file header, progress and buttons of an update window.
  /// </summary>
  public partial class UpdatePanel : UserControl
  {
    public UpdatePanel()
    {
      InitializeComponent();
    }
  }
}
