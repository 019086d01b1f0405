// Part of the device stand-in: a plain stand-in for the hardware, serving the HUDP replacement's frames on loopback.
using System;
using System.Collections.Generic;
using System.Linq;
using HUDP.Common.Clients.Devices.Common;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Common;
using HUDP.Common.Packets.Devices.BPR_2T;
using HUDP.Common.Packets.Statuses;
using BprDebug = HUDP.Common.Packets.Devices.BPR_2T_Debug;
using Sensor = HUDP.Common.Packets.Devices.Sensor_CurrentLoop_Debug;

namespace DeviceStandIn
{
    /// <summary>
    /// What the boards of one bus put on the BPR's line.
    /// </summary>
    public class StandLine
    {
        /// <summary>
        /// Loop current the sensor board drives, in 0.1 mA.
        /// </summary>
        public ushort LoopCurrent { get; set; } = 40;

        /// <summary>
        /// Info of the device the BPR talks to, or null.
        /// </summary>
        public Info Slave { get; set; }

        /// <summary>
        /// The BPR debug board's last line test (OpenTest, ShortCircuitTest or ControlTest), or null.
        /// </summary>
        public Packet Test { get; set; }

        /// <summary>
        /// The line condition the sensor board was last told to make.
        /// </summary>
        public Sensor.LineCodes LineCode { get; set; }
    }

    /// <summary>
    /// The BPR-2T: a Status a second, current-loop calibration, configuration and the slave's mode.
    /// </summary>
    public class BprDevice : StandInDevice
    {
        private static readonly Dictionary<Bpr2TLeds, string> Descriptions = new Dictionary<Bpr2TLeds, string>
        {
            { Bpr2TLeds.Power, "Питание 15 В в норме" },
            { Bpr2TLeds.Line, "Связь с датчиком" },
            { Bpr2TLeds.Normal, "Работа в норме" }
        };

        private readonly StandLine _line;
        private ushort _current6Ma, _current18Ma, _config;
        private byte _mode;
        private DateTime _modePressedUntil;

        public BprDevice(byte address, StandLine line) : base(address, DeviceTypes.BPR_2T, true)
        {
            _line = line;
        }

        /// <summary>
        /// Holds the Mode button down for three seconds.
        /// </summary>
        public void PressMode() => _modePressedUntil = DateTime.UtcNow.AddSeconds(3);

        protected override Packet Answer(Packet request)
        {
            switch (request)
            {
                case SetCurrentLoopAmperage set:
                    _current6Ma = set.Current6Ma;
                    _current18Ma = set.Current18Ma;
                    return null;
                case GetCurrentLoopAmperage _:
                    return new CurrentLoopAmperage { Current6Ma = _current6Ma, Current18Ma = _current18Ma };
                case SetConfig set:
                    _config = set.Code;
                    return null;
                case BPRSetMode set:
                    _mode = set.Mode;
                    return new Acknowledge { Result = AcknowledgeResults.Success };
                default:
                    return base.Answer(request);
            }
        }

        protected override void OnTick(long n)
        {
            if (n % TicksPerSecond != 0)
                return;
            var test = _line.Test;
            var slave = _line.Slave;
            var wave = Math.Sin(n / 50.0);
            var loop = _line.LoopCurrent / 10.0;
            var leds = Enum.GetValues<Bpr2TLeds>().ToDictionary(led => led, led => BPR_2T_LedGlowStatuses.Off);
            foreach (var led in new[] { Bpr2TLeds.Cmd, Bpr2TLeds.Power, Bpr2TLeds.PolarityIsEquivalent, Bpr2TLeds.CurrentLoopPolarityPositive, Bpr2TLeds.Normal, Bpr2TLeds.PitLedGlow, Bpr2TLeds.Sensor })
                leds[led] = BPR_2T_LedGlowStatuses.ActiveConstantly;
            leds[Bpr2TLeds.RxData] = leds[Bpr2TLeds.TxData] = BPR_2T_LedGlowStatuses.ActiveBlinking;
            leds[Bpr2TLeds.Line] = slave != null ? BPR_2T_LedGlowStatuses.ActiveConstantly : BPR_2T_LedGlowStatuses.ActiveBlinking;
            leds[Bpr2TLeds.Mode] = DateTime.UtcNow < _modePressedUntil ? BPR_2T_LedGlowStatuses.Off
                : _mode == 0 ? BPR_2T_LedGlowStatuses.ActiveConstantly : BPR_2T_LedGlowStatuses.ActiveBlinking;
            if (test is BprDebug.OpenTest)
                leds[Bpr2TLeds.Sensor] = BPR_2T_LedGlowStatuses.Off;
            else if (test is BprDebug.ShortCircuitTest)
                leds[Bpr2TLeds.Sensor] = BPR_2T_LedGlowStatuses.KZLedGlow;
            else if (test is BprDebug.ControlTest)
            {
                leds[Bpr2TLeds.Sensor] = BPR_2T_LedGlowStatuses.BlinkYellow;
                leds[Bpr2TLeds.PitLedGlow] = BPR_2T_LedGlowStatuses.Off;
            }
            var slaveLeds = new Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses>
            {
                { Bpr2TLeds.Power, slave != null ? BPR_2T_LedGlowStatuses.ActiveConstantly : BPR_2T_LedGlowStatuses.Off },
                { Bpr2TLeds.Error, BPR_2T_LedGlowStatuses.Off },
                { Bpr2TLeds.CurrentLoopPolarityPositive, BPR_2T_LedGlowStatuses.ActiveConstantly },
                { Bpr2TLeds.CurrentLoopPolarityNegative, BPR_2T_LedGlowStatuses.Off }
            };
            SendUnasked(new Status
            {
                Led = new Led { LedsDictionary = leds },
                LedDescriptions = Descriptions,
                LineAndSensor = new LineAndSensor
                {
                    Leds = slaveLeds,
                    Amperage = test != null ? Amperages.I40 : _line.LineCode switch
                    {
                        Sensor.LineCodes.Open => Amperages.Waiting,
                        Sensor.LineCodes.ShortCircuit => Amperages.SemFail,
                        Sensor.LineCodes.Control => Amperages.SelfcheckMode,
                        _ => slave != null ? Amperages.SemOk : Amperages.Waiting
                    },
                    Link = slave != null ? Links.Ok : Links.NoLink,
                    Mode = _mode,
                    SlaveDeviceInfo = slave,
                    CurrentLoopAmperage = loop
                },
                Config = new Config { Code = _config },
                Adc = new Adc
                {
                    SupplyVoltage15v = 15.02 + 0.05 * wave,
                    SensorLine = 40 + 0.2 * wave,
                    CurrentLoopVoltage = 12 + 0.1 * wave,
                    CurrentLoopCurrent = loop,
                    MCUTemperature = 36 + wave,
                    MCUReferenceVoltage = 1.21,
                    MCUSupplyVoltage = 3.29 + 0.01 * wave
                },
                IsSlaveDeviceInfoEnabled = slave != null
            });
        }
    }

    /// <summary>
    /// The current-loop sensor debug board: drives the loop current, switches relays, and reports
    /// the BPR's relay outputs as its digital inputs.
    /// </summary>
    public class SensorBoardDevice : StandInDevice
    {
        private static readonly Bpr2TLeds[] Inputs =
        {
            Bpr2TLeds.Relay1Error, Bpr2TLeds.Relay1FeedbackError, Bpr2TLeds.Relay2Error, Bpr2TLeds.Relay2FeedbackError,
            Bpr2TLeds.ControlError, Bpr2TLeds.SensorOK, Bpr2TLeds.SensorError, Bpr2TLeds.ShortCircuit
        };

        private static readonly Bpr2TLeds[] PowerOnRelays = { Bpr2TLeds.ControlError };

        private readonly StandLine _line;
        private Bpr2TLeds[] _relays = PowerOnRelays;

        public SensorBoardDevice(byte address, StandLine line) : base(address, DeviceTypes.Sensor_CurrentLoop_Debug, false)
        {
            _line = line;
        }

        protected override Packet Answer(Packet request)
        {
            switch (request)
            {
                case Sensor.SetCurrentLoopAmperage set:
                    _line.LoopCurrent = set.Value;
                    return new Acknowledge { Result = AcknowledgeResults.Ok };
                case Sensor.SetStatus set:
                    _relays = set.Status?.Leds ?? new Bpr2TLeds[0];
                    return new Acknowledge { Result = AcknowledgeResults.Ok };
                case Sensor.EnableCommunication _:
                    _line.Slave = Info;
                    _line.Test = null;
                    _relays = PowerOnRelays;
                    return null;
                case Sensor.LineCode code:
                    _line.LineCode = code.Code;
                    return null;
                case Sensor.GetDigitalInputs _:
                    return new Sensor.DigitalInputs
                    {
                        Leds = Inputs.Union(_relays).ToDictionary(led => led,
                            led => _relays.Contains(led) ? BPR_2T_LedGlowStatuses.Off : BPR_2T_LedGlowStatuses.KZLedGlow)
                    };
                default:
                    return base.Answer(request);
            }
        }
    }

    /// <summary>
    /// The BPR debug board: line tests, and the loop current it measures.
    /// </summary>
    public class BprDebugBoardDevice : StandInDevice
    {
        private readonly StandLine _line;

        public BprDebugBoardDevice(byte address, StandLine line) : base(address, DeviceTypes.BPR_2T_Debug, false)
        {
            _line = line;
        }

        protected override Packet Answer(Packet request)
        {
            switch (request)
            {
                case BprDebug.OpenTest _:
                case BprDebug.ShortCircuitTest _:
                case BprDebug.ControlTest _:
                    _line.Test = request;
                    return null;
                case BprDebug.GetCurrentLoopAmperage _:
                    return new BprDebug.CurrentLoopAmperage { Value = _line.LoopCurrent / 10.0 };
                default:
                    return base.Answer(request);
            }
        }
    }
}
