/*
 * Shows the advanced options window with a new AdvOptVM as its data, and closes it when any
 * colleague sends "PwClose" through the application messenger.
 */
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

      this.DataContext = new AdvOptVM();
    }

    // ViewのClose
    private void CloseView()
    {
      Close();
    }
  }
}
