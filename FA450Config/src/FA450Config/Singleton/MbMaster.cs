using NModbus;
using NModbus.Serial;
using System.IO.Ports;

namespace FA450Config.Singleton
{
  /// <summary>
  /// グローバルに1インスタンスのModbusMaster
  /// </summary>
  public sealed class MbMaster
  {
    /// <summary>
    /// ModbusMaster
    /// </summary>
    private IModbusMaster _mMaster = null;

    SerialPort sp = null;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    private MbMaster()
    {
    }

    /// <summary>
    /// Modbus Masterのシングルトン
    /// </summary>
    public static MbMaster Instance
    {
      get
      {
        // One instance is created at type initialisation and shared by every window.
        return _instance;
      }

    }

    /// <summary>
    /// ModbusMasterを取得する
    /// </summary>
    /// <param name="sPort"></param>
    public IModbusMaster GetModbusMaster(SerialPort sPort)
    {
      // ModbusMasterがない場合、新規作成する（Openされた状態）
      if (null == _mMaster)
      {
        // 呼出し側のsPortをコピー
        sp = sPort;

        // Only the port of the call that creates the master is kept; later calls ignore sPort and
        // reopen the stored port if it was closed. A port that fails to open makes no master, so
        // the next call starts again with its own port.
        var factory = new ModbusFactory();

        var serialPortAdapter = new SerialPortAdapter(sp);

        // Opened
        sp.Open();

        // ModbusMasterを作成した
        _mMaster = factory.CreateRtuMaster(serialPortAdapter);

        // デフォルトのタイムアウトは変更する
        _mMaster.Transport.ReadTimeout = 100;
        // 100 ms timeouts with no retries make a silent sensor fail after one attempt; InitDefault
        // must restore these same values.
        _mMaster.Transport.WriteTimeout = 100;
        _mMaster.Transport.Retries = 0; //Retry off
      }
      else
      {
        // SerialPortがCloseされていた場合、そのまま再利用できないので、
        // Openするように元のPortを使いまわす
        if (false == sp.IsOpen)
        {
          sp.Open();
        }
      }
      return _mMaster;
    }

    /// <summary>
    /// ModbusMasterとSerialPortを破棄する
    /// </summary>
    public void Dispose()
    {
      if (null != _mMaster)
      {
        _mMaster.Dispose();
        // Once both fields are null, the next GetModbusMaster builds a new master on the port it
        // is then given.
        _mMaster = null;
      }
      if (null != sp)
      {
        sp.Dispose();
        sp = null;
      }
    }

    /// <summary>
    /// ModbusMasterの初期設定値に戻す
    /// </summary>
    public void InitDefault()
    {
      if (_mMaster != null)
      {
        // These must match the values set when the master is created.
        _mMaster.Transport.ReadTimeout = 100;
        _mMaster.Transport.WriteTimeout = 100;
        _mMaster.Transport.Retries = 0; //Retry off
      }
    }

    // インスタンス
    private static readonly MbMaster _instance = new MbMaster();
  }
}
