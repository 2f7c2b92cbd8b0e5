using System.Windows;
using FA450Config;
namespace FA450Config.View
{
  /// <summary>
  /// UpdateLanguageV.xaml の相互作用ロジック
  /// </summary>
  public partial class UpdateLanguageV : Window
  {
    /// <summary>
    /// Opened modally by the main window with the object from the "UpdateLanguage" message.
    /// </summary>
    public UpdateLanguageV(object reference)
    {
      InitializeComponent();
    }
  }
}
