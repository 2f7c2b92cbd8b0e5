/*
 * Main window code-behind: builds its view model as DataContext, runs its CloseCommand when the
 * window closes, and opens modal dialogs for about, advanced options and Ethernet search. The
 * language update dialog opens on the "UpdateLanguage" message, with the message payload passed
 * into it.
 */
using FA450Config.View;
using FA450Config.ViewModel;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using FA450Config;

namespace FA450Config
{
  /// <summary>
  /// FA450ConfigView.xaml の相互作用ロジック
  /// </summary>
  public partial class FA450ConfigView : Window
  {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public FA450ConfigView()
    {
      InitializeComponent();

      FA450ConfigVM myVM = new FA450ConfigVM();

      this.DataContext = myVM;
      // Closing the window saves the settings and releases the link.
      Closed += (s, e) => myVM.CloseCommand.Execute(null);
      App.Messenger.Register<Object>("UpdateLanguage", OpenUpdateLanguageView);

      // Otherwise WPF formats bound values as en-US; the current culture's tag makes number and
      // date formatting follow the user's settings.
      this.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
    }

    private void OpenUpdateLanguageView(Object mainVM)
    {
      // ShowDialog blocks until the language window closes.
      new UpdateLanguageV(mainVM).ShowDialog();
    }

    /// <summary>
    /// ヘルプ//バージョン情報
    /// </summary>
    private void miAboutBox_Click(object sender, RoutedEventArgs e)
    {
      AboutView aboutBox = new AboutView();
      try
      {
        // Errors raised while the about window runs are shown in a message box instead of leaving
        // the click handler.
        aboutBox.ShowDialog();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// ツール//詳細メニュー
    /// </summary>    
    private void miAdvanced_Click(object sender, RoutedEventArgs e)
    {
      // Owner makes the dialog belong to the main window.
      AdvOptView dialog = new AdvOptView
      {
        Owner = this
      };
      dialog.ShowDialog();
    }

    /// <summary>
    /// テキストボックスのNumericOnly!
    /// </summary>    
    private void NumericOnly(object sender, TextCompositionEventArgs e)
    {
      // Input is marked handled, and so discarded, when any character is not 0-9: "7" passes, "7a"
      // or "-" is dropped.
      e.Handled = IsTextNonNumeric(e.Text);
    }
    private static bool IsTextNonNumeric(string str)
    {
      return new Regex("[^0-9]").IsMatch(str);
    }

    /// <summary>
    /// SearchButton_Click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SearchButton_Click(object sender, RoutedEventArgs e)
    {
      EthernetSearchView EtherentSearchWindow = new EthernetSearchView();
      try
      {
        // Same error handling as the about box.
        EtherentSearchWindow.ShowDialog();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }
  }
}
