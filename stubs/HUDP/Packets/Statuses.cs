// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using HUDP.Common.Packets.Common;
using HUDP.Common.Packets.Statuses;

namespace HUDP.Common.Packets.Statuses
{
    public enum Bpr2TLeds : byte
    {
        [Description("КОМ")] Cmd,
        [Description("ПИТ")] Power,
        [Description("ОШ")] Error,
        [Description("РЕЖ ДУ")] SemMode,
        [Description("Полярность")] PolarityIsEquivalent,
        [Description("ВХ")] In,
        [Description("ПРМ")] RxData,
        [Description("ПРД")] TxData,
        [Description("CRC")] Crc,
        [Description("ЛИН")] Line,
        [Description("Петля +")] CurrentLoopPolarityPositive,
        [Description("Петля -")] CurrentLoopPolarityNegative,
        [Description("USART кадр")] UsartFramingErrorFlag,
        [Description("USART переполнение")] UsartOverrunErrorFlag,
        [Description("USART чётность")] UsartParityErrorFlag,
        [Description("CRC флеш")] FlashCrcState,
        [Description("Перегрузка ЦАП")] DacOverload,
        [Description("Перегрузка ЦП")] CpuOverload,
        [Description("НОРМА")] Normal,
        [Description("ОУ1")] Relay1Error,
        [Description("ОС ОУ1")] Relay1FeedbackError,
        [Description("ОУ2")] Relay2Error,
        [Description("ОС ОУ2")] Relay2FeedbackError,
        [Description("КОНТРОЛЬ")] ControlError,
        [Description("ДАТ НОРМА")] SensorOK,
        [Description("ДАТ ОШИБКА")] SensorError,
        [Description("КЗ")] ShortCircuit,
        [Description("ДАТ")] Sensor,
        [Description("АП")] PitLedGlow,
        [Description("Р1")] Relay0,
        [Description("Р2")] Relay2,
        [Description("Р3")] Relay1,
        [Description("Р4")] Relay3,
        [Description("Р5")] Relay4,
        [Description("Р6")] OutputsEnabled,
        [Description("РЕЖИМ")] Mode
    }

    public enum BPR_2T_LedGlowStatuses : byte
    {
        Off = 0,
        Disabled = Off,
        ActiveConstantly = 1,
        GreenIsOn = ActiveConstantly,
        ActiveBlinking = 2,
        GreenIsBlinking = ActiveBlinking,
        ActiveInSynch = 3,
        ActiveAntiSynch = 4,
        RedIsOn = 5,
        AllLedsGlowBlinkingSequence = 6,
        KZLedGlow = 7,
        BlinkYellow = 8,
        ApplicationStatusOn = 9,
        Undefined = 0xFF
    }

    public enum Amperages : byte
    {
        [Description("Ожидание")] Waiting,
        [Description("Самоконтроль")] SelfcheckMode,
        [Description("КУ")] SemFail,
        [Description("ДУ")] SemOk,
        [Description("КУА")] BplaSemFail,
        [Description("ДУА")] BplaSemOk,
        [Description("40 мА")] I40
    }

    public enum Links : byte
    {
        [Description("Нет связи")] NoLink,
        [Description("Связь есть")] Ok
    }

    public enum BPR_SKG_Modes : byte
    {
        [Description("Контроль")] Control,
        [Description("Отладка")] Debug
    }

    public enum BPR_DPS_9A_Modes : byte
    {
        [Description("Контроль")] ControlMode,
        [Description("Быстрый просмотр")] FastDebugView0,
        [Description("Отладка 1")] DebugView1,
        [Description("Отладка")] Debug
    }

    public enum BPR_MDPS_3_Modes : byte
    {
        [Description("Контроль")] Control,
        [Description("Отладка")] Debug
    }

    public enum BPR_DPS_7V_Modes : byte
    {
        [Description("Контроль")] Control,
        [Description("Отладка")] Debug
    }

    public static class BPR_2T_Status
    {
        public static string GetModeDefaultString(byte mode)
        {
            switch (mode)
            {
                case 0:
                    return "Контроль";
                case 1:
                    return "Отладка";
                default:
                    return $"Режим {mode}";
            }
        }
    }
}

namespace HUDP.Common.Packets.Devices.BPR_2T
{
    public class Led
    {
        public Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses> LedsDictionary { get; set; } = new Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses>();
    }

    public class Adc
    {
        public double SupplyVoltage15v { get; set; }
        public double SensorLine { get; set; }
        public double CurrentLoopVoltage { get; set; }
        public double CurrentLoopCurrent { get; set; }
        public double MCUTemperature { get; set; }
        public double MCUReferenceVoltage { get; set; }
        public double MCUSupplyVoltage { get; set; }
    }

    /// <summary>
    /// The line to the slave device and what is known of that device.
    /// </summary>
    public class LineAndSensor
    {
        public Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses> Leds { get; set; } = new Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses>();
        public Amperages Amperage { get; set; }
        public Links Link { get; set; }
        public byte Mode { get; set; }
        public Info SlaveDeviceInfo { get; set; }
        public double CurrentLoopAmperage { get; set; }
    }

    /// <summary>
    /// Configuration code: bit i switches relay output i + 1 (Р1..Р6).
    /// </summary>
    public class Config
    {
        public static readonly Bpr2TLeds[] Outputs =
        {
            Bpr2TLeds.Relay0, Bpr2TLeds.Relay2, Bpr2TLeds.Relay1, Bpr2TLeds.Relay3, Bpr2TLeds.Relay4, Bpr2TLeds.OutputsEnabled
        };

        public ushort Code { get; set; }

        public Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses> Leds =>
            Outputs.Where((led, i) => (Code >> i & 1) != 0).ToDictionary(led => led, led => BPR_2T_LedGlowStatuses.Off);

        public bool IsEquals(Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses> leds)
        {
            var own = Leds;
            return own.Count == leds.Count && leds.All(l => own.TryGetValue(l.Key, out var status) && status == l.Value);
        }

        public override string ToString() => $"0x{Code:X4}";
    }

    [Packet(3, 1)]
    public class Status : Packet
    {
        public Led Led { get; set; } = new Led();
        public Dictionary<Bpr2TLeds, string> LedDescriptions { get; set; } = new Dictionary<Bpr2TLeds, string>();
        public LineAndSensor LineAndSensor { get; set; } = new LineAndSensor();
        public Config Config { get; set; } = new Config();
        public Adc Adc { get; set; } = new Adc();
        public bool IsSlaveDeviceInfoEnabled { get; set; }
    }

    /// <summary>
    /// Current-loop calibration points of the BPR, or, with one value, a current in 0.1 mA.
    /// </summary>
    [Packet(3, 2)]
    public class SetCurrentLoopAmperage : Packet
    {
        public ushort Current6Ma { get; set; }
        public ushort Current18Ma { get; set; }

        private SetCurrentLoopAmperage()
        {
        }

        public SetCurrentLoopAmperage(ushort current6Ma, ushort current18Ma)
        {
            Current6Ma = current6Ma;
            Current18Ma = current18Ma;
        }
    }

    [Packet(3, 5)]
    public class SetConfig : Packet
    {
        public ushort Code { get; set; }

        private SetConfig()
        {
        }

        public SetConfig(ushort code)
        {
            Code = code;
        }
    }

    [Packet(3, 6)]
    public class BPRSetMode : Packet
    {
        public byte Mode { get; set; }
    }
}

namespace HUDP.Common.Clients.Devices.Common
{
    using HUDP.Common.Packets;

    [Packet(3, 3)]
    public class GetCurrentLoopAmperage : Packet
    {
    }

    /// <summary>
    /// The BPR's current-loop calibration points.
    /// </summary>
    [Packet(3, 4)]
    public class CurrentLoopAmperage : Packet
    {
        public uint Current6Ma { get; set; }
        public uint Current18Ma { get; set; }
    }
}

namespace HUDP.Common.Packets.Devices.BPR_2T_Debug
{
    [Packet(7, 1)]
    public class OpenTest : Packet
    {
    }

    [Packet(7, 2)]
    public class ShortCircuitTest : Packet
    {
    }

    [Packet(7, 3)]
    public class ControlTest : Packet
    {
    }

    [Packet(7, 4)]
    public class GetCurrentLoopAmperage : Packet
    {
    }

    /// <summary>
    /// The loop current the board measures, in mA.
    /// </summary>
    [Packet(7, 5)]
    public class CurrentLoopAmperage : Packet
    {
        public double Value { get; set; }
    }
}

namespace HUDP.Common.Packets.Devices.Sensor_CurrentLoop_Debug
{
    public enum LineCodes : byte
    {
        [Description("Норма")] Normal,
        [Description("Обрыв")] Open,
        [Description("Короткое замыкание")] ShortCircuit,
        [Description("Контроль")] Control
    }

    /// <summary>
    /// Loop current to set, in 0.1 mA.
    /// </summary>
    [Packet(6, 1)]
    public class SetCurrentLoopAmperage : Packet
    {
        public ushort Value { get; set; }

        private SetCurrentLoopAmperage()
        {
        }

        public SetCurrentLoopAmperage(ushort value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Status the board reports as its slave device: the relays to switch on.
    /// </summary>
    public class SlaveDeviceStatus
    {
        public uint Code { get; set; }
        public Bpr2TLeds[] Leds { get; set; }

        private SlaveDeviceStatus()
        {
        }

        public SlaveDeviceStatus(uint code, Bpr2TLeds[] leds)
        {
            Code = code;
            Leds = leds;
        }
    }

    [Packet(6, 2)]
    public class SetStatus : Packet
    {
        public SlaveDeviceStatus Status { get; set; }

        private SetStatus()
        {
        }

        public SetStatus(SlaveDeviceStatus status)
        {
            Status = status;
        }
    }

    [Packet(6, 3)]
    public class EnableCommunication : Packet
    {
    }

    [Packet(6, 4)]
    public class LineCode : Packet
    {
        public LineCodes Code { get; set; }

        private LineCode()
        {
        }

        public LineCode(LineCodes code)
        {
            Code = code;
        }
    }

    [Packet(6, 5)]
    public class GetDigitalInputs : Packet
    {
    }

    [Packet(6, 6)]
    public class DigitalInputs : Packet
    {
        public Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses> Leds { get; set; } = new Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses>();
    }
}
