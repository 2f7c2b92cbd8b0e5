/*
 * Drives an open-file dialog from settings received over App.Messenger: "OpenFileDialogSet"
 * supplies title, filter and a previous path, and "OpenFileDialogEnable" toggles UpdatePathSelEn.
 * A chosen or preselected file is stored in SelectedPath, which also broadcasts it as
 * "FilePathSelected". The dialog reads the stored settings, so they need to arrive before
 * OpenCommand runs.
 */
using Microsoft.Win32;
using MvvmFoundation.Wpf;
using System.IO;
using FA450Config;

namespace FA450CalDev.UserControls.ViewModel
{
  /// <summary>
  /// OpenFileDialog ViewModel (FirmwareUpdate-xml入力ファイル)
  /// </summary>
  public class OpenFileDialogVM : ObservableObject
  {
    // コマンド定義
    public static RelayCommand OpenCommand { get; set; }

    // 選択したファイルパス
    private string _selectedPath;
    public string SelectedPath
    {
      get { return _selectedPath; }
      set
      {
        _selectedPath = value;
        // Listeners get the new path before the property change is raised.
        App.Messenger.NotifyColleagues("FilePathSelected", _selectedPath);
        RaisePropertyChanged("SelectedPath");
      }
    }

    // defaultファイルパス
    private string _defaultPath = @"";
    
    // set file dialog
    private OpenFileDialogSet set;

    // ファイル選択の有効/無効
    private bool _UpdatePathSelEn = true;
    public bool UpdatePathSelEn
    {
      get { return _UpdatePathSelEn; }
      private set
      {
        _UpdatePathSelEn = value;
        RaisePropertyChanged("UpdatePathSelEn");
      }
    }

    // コンストラクタ
    public OpenFileDialogVM()
    {
      RegisterCommands();
      App.Messenger.Register<OpenFileDialogSet>("OpenFileDialogSet", SetFileDialogSetting);
      App.Messenger.Register<bool>("OpenFileDialogEnable", EnableFileDialog);
    }

    // コマンド定義
    private void RegisterCommands()
    {
      // OpenCommand is static, so each new instance replaces it and the command runs the dialog of
      // the instance constructed last.
      OpenCommand = new RelayCommand(ExecuteOpenFileDialog);
    }

    // ファイルを開くダイアログボックス
    private void ExecuteOpenFileDialog()
    {
      //ダイアログのインスタンスを生成
      OpenFileDialog ofd = new OpenFileDialog();

      // Start folder, replaced below by the previous file's folder when that folder exists.
      ofd.InitialDirectory = _defaultPath;

      if(this.set.Title != null)
      {
        ofd.Title = this.set.Title;
      }

      if (this.set.Filter != null)
      {
        ofd.Filter = this.set.Filter;
      }

      if (this.set.OldFilePath != null)
      {
        if (Directory.Exists(Path.GetDirectoryName(this.set.OldFilePath)))
        {
          ofd.InitialDirectory = Path.GetDirectoryName(this.set.OldFilePath);
        }
      }
      //ダイアログを表示する
      ofd.ShowDialog();

      //OKボタンがクリックされたとき
      if (ofd.FileName != "")
      {
        // The ShowDialog result is not checked; a cancelled dialog leaves FileName empty, so only
        // a picked file changes SelectedPath.
        SelectedPath = ofd.FileName;
      }
    }
		
    /// <summary>
    /// ファイルダイアログ設定(View)
    /// </summary>
    private void SetFileDialogSetting(OpenFileDialogSet set)
    { 
      this.set = set;
      // File.Exists is false for a null or missing path, so only an existing previous file is
      // preselected, which also broadcasts it.
      if (File.Exists(set.OldFilePath))
      {
        SelectedPath = set.OldFilePath;
      }
    }
    
    /// <summary>
    /// ファイルダイアログ有効/無効(View)
    /// </summary>
    private void EnableFileDialog(bool stat)
    {
      UpdatePathSelEn = stat;
    }
  }
}
