/*
 * Language update dialog whose view model gets the caller's reference unchanged.
 */
using System.Windows;
using FA450Config;
using FA450Config.ViewModel;
namespace FA450Config.View
{
  /// <summary>
  /// UpdateLanguageV.xaml の相互作用ロジック
  /// </summary>
  public partial class UpdateLanguageV : Window
  {
    public UpdateLanguageV(object reference)
    {
      InitializeComponent();
      this.DataContext = new UpdateLanguageVM(reference);
      // The window stays open while the view model's TryClose returns false.
      Closing += (s, e) => e.Cancel = !((UpdateLanguageVM)DataContext).TryClose();
    }
  }
}
