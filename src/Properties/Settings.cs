// Settings of the program: each value src/ reads or writes, with its default; user-scoped, so
// Save() keeps the changed ones for the next start.
using System.Configuration;

namespace HUDPClient.Properties
{
    /// <summary>
    /// Each property reads and writes the base class's value bag under its own name through nameof,
    /// so renaming a property changes its stored key and a value saved under the old name is no
    /// longer found; a value never saved comes from the DefaultSettingValue string, converted to
    /// the property's type.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks the instance so that access to its values is locked, and returns the
        /// same object, which is why the cast to Settings holds; this one shared instance serves
        /// the whole program.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Like the storage extension, it includes its leading dot.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue(".bin")]
        public string BinaryFileExtension
        {
            get => (string)this[nameof(BinaryFileExtension)];
            set => this[nameof(BinaryFileExtension)] = value;
        }

        /// <summary>
        /// A time stamp that can go in a file name: it uses dots and an underscore instead of
        /// slashes and colons, and HH gives a 24-hour clock. ClientChartView puts it first in each
        /// recording file name.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("yyyy.MM.dd_HH.mm.ss")]
        public string DefaultDateTimeFormat
        {
            get => (string)this[nameof(DefaultDateTimeFormat)];
            set => this[nameof(DefaultDateTimeFormat)] = value;
        }

        /// <summary>
        /// Includes the leading dot, so it is appended right after the name; ClientChartView builds
        /// &lt;time stamp&gt;_&lt;index&gt;.stor with it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue(".stor")]
        public string StorageFileExtension
        {
            get => (string)this[nameof(StorageFileExtension)];
            set => this[nameof(StorageFileExtension)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastSelectedSerialPort
        {
            get => (string)this[nameof(LastSelectedSerialPort)];
            set => this[nameof(LastSelectedSerialPort)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastSelectedMainContentViewModel
        {
            get => (string)this[nameof(LastSelectedMainContentViewModel)];
            set => this[nameof(LastSelectedMainContentViewModel)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string RemoteTcpHost
        {
            get => (string)this[nameof(RemoteTcpHost)];
            set => this[nameof(RemoteTcpHost)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("49050")]
        public int RemoteTcpPort
        {
            get => (int)this[nameof(RemoteTcpPort)];
            set => this[nameof(RemoteTcpPort)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string DataRecordingTab_Host
        {
            get => (string)this[nameof(DataRecordingTab_Host)];
            set => this[nameof(DataRecordingTab_Host)] = value;
        }

        /// <summary>
        /// Empty by default; ClientChartView creates this folder if it does not exist and writes
        /// each recording into it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string DataRecordingTab_RecordingPath
        {
            get => (string)this[nameof(DataRecordingTab_RecordingPath)];
            set => this[nameof(DataRecordingTab_RecordingPath)] = value;
        }

        /// <summary>
        /// TimeSpan text in d.hh:mm:ss form, so 1.00:00:00 is one day, or 24 hours.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1.00:00:00")]
        public System.TimeSpan StorageComponent_ReadTimeInterval
        {
            get => (System.TimeSpan)this[nameof(StorageComponent_ReadTimeInterval)];
            set => this[nameof(StorageComponent_ReadTimeInterval)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("60")]
        public double ViewerTab_XRangeNew
        {
            get => (double)this[nameof(ViewerTab_XRangeNew)];
            set => this[nameof(ViewerTab_XRangeNew)] = value;
        }

        /// <summary>
        /// Together with ViewerTab_YMax, the default span runs from -5000 to 5000, which is 10000
        /// wide and centred on zero.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("-5000")]
        public double ViewerTab_YMin
        {
            get => (double)this[nameof(ViewerTab_YMin)];
            set => this[nameof(ViewerTab_YMin)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("5000")]
        public double ViewerTab_YMax
        {
            get => (double)this[nameof(ViewerTab_YMax)];
            set => this[nameof(ViewerTab_YMax)] = value;
        }

        /// <summary>
        /// Serialized as XML in the form XmlSerializer writes for a double[]: an ArrayOfDouble
        /// element with one double child per value. The default here is the pair 1 and 10000.
        /// </summary>
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml), DefaultSettingValue("<ArrayOfDouble><double>1</double><double>10000</double></ArrayOfDouble>")]
        public double[] SKG_FFTPlotYRange
        {
            get => (double[])this[nameof(SKG_FFTPlotYRange)];
            set => this[nameof(SKG_FFTPlotYRange)] = value;
        }

        /// <summary>
        /// Holds the pair 0 and 100, in the same XML form.
        /// </summary>
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml), DefaultSettingValue("<ArrayOfDouble><double>0</double><double>100</double></ArrayOfDouble>")]
        public double[] SKG_FFTPlot1YRange
        {
            get => (double[])this[nameof(SKG_FFTPlot1YRange)];
            set => this[nameof(SKG_FFTPlot1YRange)] = value;
        }

        /// <summary>
        /// Holds two entries, both 70000, in the same XML form.
        /// </summary>
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml), DefaultSettingValue("<ArrayOfDouble><double>70000</double><double>70000</double></ArrayOfDouble>")]
        public double[] SKG_SignalPlotYRanges
        {
            get => (double[])this[nameof(SKG_SignalPlotYRanges)];
            set => this[nameof(SKG_SignalPlotYRanges)] = value;
        }

        /// <summary>
        /// The default is an enum member's name, which is parsed as text when no saved value
        /// exists.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Hann")]
        public HUDP.Processing.FFT.WindowFunctions DPS9A_FFT_WindowFunction
        {
            get => (HUDP.Processing.FFT.WindowFunctions)this[nameof(DPS9A_FFT_WindowFunction)];
            set => this[nameof(DPS9A_FFT_WindowFunction)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("1")]
        public double DPS9A_FFT_Divider
        {
            get => (double)this[nameof(DPS9A_FFT_Divider)];
            set => this[nameof(DPS9A_FFT_Divider)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("256")]
        public int DPS9A_FFT_Size
        {
            get => (int)this[nameof(DPS9A_FFT_Size)];
            set => this[nameof(DPS9A_FFT_Size)] = value;
        }

        /// <summary>
        /// With the defaults, the step of 32 is one eighth of the size of 256.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("32")]
        public int DPS9A_FFT_Step
        {
            get => (int)this[nameof(DPS9A_FFT_Step)];
            set => this[nameof(DPS9A_FFT_Step)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double DPS9A_FFT_Offset
        {
            get => (double)this[nameof(DPS9A_FFT_Offset)];
            set => this[nameof(DPS9A_FFT_Offset)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DPS9A_FFT_IsAutoOffset
        {
            get => (bool)this[nameof(DPS9A_FFT_IsAutoOffset)];
            set => this[nameof(DPS9A_FFT_IsAutoOffset)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("50")]
        public double DPS9A_Signal_XAxisOffset
        {
            get => (double)this[nameof(DPS9A_Signal_XAxisOffset)];
            set => this[nameof(DPS9A_Signal_XAxisOffset)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("50")]
        public double DPS9A_Signal_Start
        {
            get => (double)this[nameof(DPS9A_Signal_Start)];
            set => this[nameof(DPS9A_Signal_Start)] = value;
        }

        /// <summary>
        /// With the defaults, Start is 50 and End is 450, a span of 400.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("450")]
        public double DPS9A_Signal_End
        {
            get => (double)this[nameof(DPS9A_Signal_End)];
            set => this[nameof(DPS9A_Signal_End)] = value;
        }

        /// <summary>
        /// Stored as a byte, so the value stays within 0..255; the default is 1.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public byte DPS9A_Signal_Averaging
        {
            get => (byte)this[nameof(DPS9A_Signal_Averaging)];
            set => this[nameof(DPS9A_Signal_Averaging)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DPS9A_Signal_Filter
        {
            get => (bool)this[nameof(DPS9A_Signal_Filter)];
            set => this[nameof(DPS9A_Signal_Filter)] = value;
        }
    }
}
