using FA450_ModBusLib;
using FA450Config.Settings;
using FAxxCommon;

namespace FA450Config.ViewModel
{
    /// <summary>
    /// Firmware update of the connected device with the updater that fits its CPU.
    /// </summary>
    public class SensorUpdateVM : UpdateVM<SensorUpdate>
    {
        /// <param name="mainVM">The main view model (FA450ConfigVM) of the connected device.</param>
        public SensorUpdateVM(object mainVM)
            : base(CreateUpdater((FA450ConfigVM)mainVM), "Select firmware file",
                "Firmware (*.bin)|*.bin|All files (*.*)|*.*", ProgramSettings.Instance.FirmwarePath)
        {
        }

        /// <summary>
        /// An STM32F103 device is updated by FA500UpdateEthernet over Ethernet and by
        /// FA500UpdateSerial over a serial port; the other CPUs by FA5xxUpdate.
        /// </summary>
        private static SensorUpdate CreateUpdater(FA450ConfigVM mainVM)
        {
            FA450_ModBus sensor = mainVM.getSensor();
            if (SensorType.GetCpuType(mainVM.BasicData.CodeSignature) != TypeDescription.CpuType.STM32F103)
            {
                return new FA5xxUpdate(sensor, mainVM.serialPort);
            }
            if (mainVM.Ethernet)
            {
                return new FA500UpdateEthernet(sensor);
            }
            return new FA500UpdateSerial(sensor, mainVM.serialPort);
        }

        protected override string ReadHeader(string filePath)
        {
            BootHeader header = Updater.getBootHdr(filePath);
            ProgramSettings.Instance.FirmwarePath = filePath;
            return "Project: " + header.ProjectName
                + "\nDevice: " + SensorType.getTypeName(header.CodeSig)
                + "\nVersion: " + SensorUpdate.Codeversion2String(header.CodeVers)
                + "\nCompiled: " + header.CompileDate + " " + header.CompileTime
                + "\n" + header.CopyRight;
        }

        protected override void RunUpdate(string filePath)
        {
            Updater.UpdateSensor(filePath);
        }
    }
}
