namespace FA450_ModBusLib
{
    /// <summary>
    /// Header of a firmware file, as SensorUpdate.getBootHdr reads it.
    /// </summary>
    public class BootHeader
    {
        public uint Length { get; set; }
        public uint Crc { get; set; }
        public uint CodeSig { get; set; }
        /// <summary>
        /// Shown as SensorUpdate.Codeversion2String does.
        /// </summary>
        public uint CodeVers { get; set; }
        public uint PackDate { get; set; }
        public string ProjectName { get; set; }
        public string CompileDate { get; set; }
        public string CompileTime { get; set; }
        public string CopyRight { get; set; }
    }

    /// <summary>
    /// Header of a font (language) file, as FA500UpdateSerial.getFontHdr reads it.
    /// </summary>
    public class FontHeader
    {
        public uint Length { get; set; }
        public uint Crc { get; set; }
        public uint Signature { get; set; }
        public uint Version { get; set; }
    }
}
