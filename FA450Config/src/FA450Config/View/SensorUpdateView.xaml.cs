using System.Windows;
using FA450Config.ViewModel;
using FA450Config;
namespace FA450Config.View
{
  /// <summary>
  /// SensorUpdateView.xaml の相互作用ロジック
  /// </summary>
  public partial class SensorUpdateView : Window
  {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SensorUpdateView(object mainVM)
    {
      InitializeComponent();
      // The main view model from the caller is handed to the ViewModel unchanged.
      this.DataContext = new SensorUpdateVM(mainVM);
      // No closing while the update runs; else the main view model gets the port back.
      Closing += (s, e) => e.Cancel = !((SensorUpdateVM)DataContext).TryClose();
    }
  }
}
