using System.Windows;
using FA450Config.ViewModel;
using FA450Config;

namespace FA450Config.View
{
  /// <summary>
  /// AdvOptView.xaml の相互作用ロジック
  /// </summary>
  public partial class AdvOptView : Window
  {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public AdvOptView()
    {
      InitializeComponent();

      // パスワードウィンドウを閉じる
      App.Messenger.Register("PwClose", CloseView);

      AdvOptVM myVM = new AdvOptVM();
      this.DataContext = myVM;
    }

    // ViewのClose
    private void CloseView()
    {
      Close();
    }
  }
}
