// Stand-in for the FTDI pin control library (FTDI's driver library is not served here): sets the
// RTS line through System.IO.Ports instead of the FT232R's own driver.
using System.IO.Ports;

namespace FT232R_Pins_Control
{
    /// <summary>
    /// Pin control of an FT232R USB serial converter.
    /// </summary>
    public static class FT232RL
    {
        /// <summary>
        /// Sets the RTS line of the converter behind the named port; the port is opened for it and
        /// closed again.
        /// </summary>
        public static void Set_RTS(string portName, bool state)
        {
            using (SerialPort port = new SerialPort(portName))
            {
                port.RtsEnable = state;
                port.Open();
            }
        }
    }
}
