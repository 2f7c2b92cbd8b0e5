using System.Windows;
using FA450Config.ViewModel;
using FA450Config;

namespace FA450Config.View
{
  /// <summary>
  /// CalibrationView.xaml の相互作用ロジック
  /// </summary>
  public partial class CalibrationView : Window
  {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public CalibrationView(object calDat)
    {
      InitializeComponent();

      // キャリブレーションウィンドウを閉じる
      App.Messenger.Register("CalibrationClose", CloseView);

      CalibrationVM myVM = new CalibrationVM(calDat);
      
      this.DataContext = myVM;
      // Closed by the window's own close button too: polling stops and the sensor goes back.
      Closed += (s, e) => myVM.ViewClosed();
    }
    
    // ViewのClose
    private void CloseView()
    {
        Close();
    }
  }
}
