using System.Windows;
using FAxxCommon.Data;

namespace FA450Config.View
{
  /// <summary>
  /// Ethernet search window; shows EthernetSearchVM (its DataContext, set in the XAML) and closes
  /// when a device is chosen.
  /// </summary>
  public partial class EthernetSearchView : Window
  {
    public EthernetSearchView()
    {
      InitializeComponent();
      App.Messenger.Register<TCPConnect>("EthernetSearchView_Closed", CloseView);
    }

    private void CloseView(TCPConnect chosen)
    {
      // An earlier search window may still be alive (not yet collected) but closed.
      if (IsVisible)
      {
        Close();
      }
    }
  }
}
