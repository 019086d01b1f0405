/*
 * Runs an ordered sequence of checks against a BPR-2T on its stand, using a sensor debug device
 * and a BPR debug device to drive inputs and read results back. Each step is a Test whose body
 * throws to fail and may write a Note. Timing relies on fixed sleeps and on polling the BPR LED
 * panel. Readings taken at 6 mA and 18 mA are kept in fields and later written to the BPR as
 * calibration. StartCommand resets every step and runs them in order on a background task,
 * stopping at the first step that does not pass.
 */
using System;
using System.Threading;
using HUDP.Common.Packets;
using System.Collections.Generic;
using Helpers.Enums;
using System.Threading.Tasks;
using System.Windows.Input;
using HUDP.Common.Packets.Devices.Sensor_CurrentLoop_Debug;
using HUDP.Common.Packets.Devices.BPR_2T_Debug;
using HUDP.Common.Packets.Devices.BPR_2T;
using HUDP.Common.Packets.Statuses;
using HUDP.Common.Packets.Storage;
using HUDPClient.Helpers;
using HUDP.Common.Clients;
using HUDPClient.ViewModels.Stands;
using HUDP.Common.Packets.Common;
using HUDPClient.Views;
using System.Windows;
using HUDPClient.ViewModels.Clients.Devices.BPR;

namespace HUDPClient.ViewModels.Tests
{
    public class TesterViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// The stand is read when each test body runs, not when the list is built.
        /// </summary>
        BPR_2T_Stand_ViewModel _stand;

        /// <summary>
        /// Order matters: later steps rely on state left by earlier ones, such as communication
        /// enabled, a configuration set, and the stored 6 mA and 18 mA readings.
        /// </summary>
        public List<Test> Tests { get; }

        public TesterViewModel(BPR_2T_Stand_ViewModel stand)
        {
            _stand = stand;

            Tests = new List<Test>
            {
                new Test("Перезагрузка", t =>
                {
                    // Sends the reboot without waiting for a reply, sleeps 3 s, then checks only
                    // the client state at that moment.
                    _stand.BPR.SendOneWay<Reboot>();
                    Thread.Sleep(3000);

                    if (_stand.Client.State != ClientStates.Online)
                        throw new Exception();
                }),

                new Test("Проверка флеш-памяти", t =>
                {
                    // The id text goes into the Note before the validity check, so it is shown
                    // even when the step fails.
                    var id = _stand.BPR.Send<GetId, Id>();

                    t.Note = id.ToString();

                    if (!id.IsValid)
                        throw new Exception();
                }),

                CreateCheckPropertyTest("SupplyVoltage15V", "Питание", "В", 14.5, 15.5),
                CreateCheckPropertyTest("MCUSupplyVoltage", "Питание МК", "В", 3.20, 3.35),
                CreateCheckPropertyTest("MCUReferenceVoltage", "Опорное", "В", 1.15, 1.30),
                CreateCheckPropertyTest("SensorLine", "Дат. линия", "мА", 39, 41),

                new Test("Установка конфигурации \"0\"", t =>
                {
                    // The expected configuration here is an empty map; SetConfig is sent only when
                    // the current configuration differs, and the result is checked again after
                    // DefaultDelay.
                    var config = new Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses>();

                    if (!_stand.BPR.Configuration.IsEquals(config))
                    {
                        _stand.BPR.SendOneWay(new SetConfig(0));
                        Thread.Sleep(DefaultDelay);

                        if(!_stand.BPR.Configuration.IsEquals(config))
                            throw new Exception();
                    }
                }),

                new Test("Сброс калибровки 6мА и 18мА", t =>
                {
                    // Sends zero for both calibration values; the step has no check and passes
                    // once the delay ends.
                    _stand.BPR.SendOneWay(new HUDP.Common.Packets.Devices.BPR_2T.SetCurrentLoopAmperage(0, 0));
                    Thread.Sleep(DefaultDelay);
                }),

                CreateEnableConnectionTest(),

                new Test("Реле ОУ2 сработало (и только оно)", t =>
                {
                    // Every LED reported in the digital inputs must read KZLedGlow, except
                    // ControlError, which must read Off; any other value fails the step.
                    var dio = _stand.SensorDebug.Send<GetDigitalInputs, DigitalInputs>(DefaultLongDelay);

                    foreach (var led in dio.Leds)
                    {
                        if ((led.Key == Bpr2TLeds.ControlError &&
                             led.Value != BPR_2T_LedGlowStatuses.Off) ||
                            (led.Key != Bpr2TLeds.ControlError && led.Value != BPR_2T_LedGlowStatuses.KZLedGlow))
                            throw new Exception();
                    }
                }),

                CreateRelayTest(Bpr2TLeds.SensorOK),
                CreateRelayTest(Bpr2TLeds.SensorError),
                CreateRelayTest(Bpr2TLeds.ShortCircuit),

                new Test("Тест датчик Х.Х. Светодиоды АП и ДАТ горят. Ток = 40мА", t =>
                {
                    // Starts the open-line test, waits up to DefaultLongDelay for Sensor and
                    // ShortCircuit to read Off, then sleeps again before requiring the sensor line
                    // status to be I40.
                    _stand.BPRDebug.SendOneWay<OpenTest>();

                    WaitForStatus(new Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses>()
                    {
                        { Bpr2TLeds.Sensor, BPR_2T_LedGlowStatuses.Off },
                        { Bpr2TLeds.ShortCircuit, BPR_2T_LedGlowStatuses.Off }
                    }, DefaultLongDelay);

                    Thread.Sleep(DefaultLongDelay);

                    if (_stand.BPR.SensorLineStatus != Amperages.I40)
                        throw new Exception();
                }),

                CreateEnableConnectionTest(),

                CreateSetAndCheckCurrentLoopAmperageTest(6, 1),
                CreateSetAndCheckCurrentLoopAmperageTest(18, 17, 19),

                new Test("Установка калибровки 6мА и 18мА", t =>
                {
                    // Writes the stored 6 mA and 18 mA readings scaled by 1000 and truncated to
                    // ushort, so 6.5 becomes 6500. A run stops at the first failing step, so
                    // reaching this step means both readings were stored earlier in the same run.
                    _stand.BPR.SendOneWay(new HUDP.Common.Packets.Devices.BPR_2T.SetCurrentLoopAmperage(
                        (ushort)(_current6mA * 1000),
                        (ushort)(_current18mA * 1000)));

                    Thread.Sleep(DefaultDelay);
                }),

                CreateEnableConnectionTest(),

                CreateSetAndCheckCurrentLoopAmperageTest(4, 0.1),
                CreateSetAndCheckCurrentLoopAmperageTest(6, 0.1),

CreateSetAndCheckCurrentLoopAmperageTest(8, 0.1),
                CreateSetAndCheckCurrentLoopAmperageTest(10, 0.1),

                CreateSetAndCheckCurrentLoopAmperageTest(12, 0.1),

                 CreateSetAndCheckCurrentLoopAmperageTest(14, 0.1),

                CreateSetAndCheckCurrentLoopAmperageTest(16, 0.1),

                CreateSetAndCheckCurrentLoopAmperageTest(18, 0.1),

                CreateSetAndCheckCurrentLoopAmperageTest(20, 0.1),

                new Test("Тест датчик К.З. Светодиод АП горит, ДАТ - не горит. Ток = 40мА", t =>
                {
                    // Same pattern as the open-line step, but Sensor must read KZLedGlow.
                    _stand.BPRDebug.SendOneWay<ShortCircuitTest>();

                    WaitForStatus(new Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses>()
                    {
                        { Bpr2TLeds.Sensor, BPR_2T_LedGlowStatuses.KZLedGlow },
                        { Bpr2TLeds.ShortCircuit, BPR_2T_LedGlowStatuses.Off }
                    }, DefaultLongDelay);

                    Thread.Sleep(DefaultLongDelay);

                    if (_stand.BPR.SensorLineStatus != Amperages.I40)
                        throw new Exception();
                }),

                new Test("Тест вход КОНТРОЛЬ. Светодиод ПИТ горит, ДАТ - мигает. Ток = 40мА", t =>
                {
                    // Same pattern again, with PitLedGlow expected Off and Sensor BlinkYellow.
                    _stand.BPRDebug.SendOneWay<ControlTest>();

                    WaitForStatus(new Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses>()
                    {
                        { Bpr2TLeds.PitLedGlow, BPR_2T_LedGlowStatuses.Off },
                        { Bpr2TLeds.Sensor, BPR_2T_LedGlowStatuses.BlinkYellow }
                    }, DefaultLongDelay);

                    Thread.Sleep(DefaultLongDelay);

                    if (_stand.BPR.SensorLineStatus != Amperages.I40)
                        throw new Exception();
                }),

                new Test("Установка конфигурации Р1, Р3, Р4, Р6", t =>
                {
                    // Expected configuration after SetConfig with bits 0, 2, 3 and 5 set (value
                    // 45); as above, it is set only when the current configuration differs.
                    var config = new Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses>()
                        {
                            {Bpr2TLeds.Relay3, BPR_2T_LedGlowStatuses.Off},
                            {Bpr2TLeds.Relay0, BPR_2T_LedGlowStatuses.Off},
                            {Bpr2TLeds.Relay1, BPR_2T_LedGlowStatuses.Off},
                            {Bpr2TLeds.OutputsEnabled, BPR_2T_LedGlowStatuses.Off}
                        };

                    if (!_stand.BPR.Configuration.IsEquals(config))
                    {
                        _stand.BPR.SendOneWay(new SetConfig(0b0000_0000_0010_1101));
                        Thread.Sleep(DefaultDelay);

                        if(!_stand.BPR.Configuration.IsEquals(config))
                            throw new Exception();
                    }
                }),

                new Test("Ожидание действия пользователя", t =>
                {
                    // The window is created and shown on the UI thread through the dispatcher
                    // while this background task polls; w is captured so the same window can be
                    // closed below.
                    MessageBoxWindow w = null;

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                         w = new MessageBoxWindow(
                            $"Для продолжения нажмите кнопку Режим на {DeviceTypes.BPR_2T.GetDescription()}",
                            "Требуется действие пользователя",
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);

                        w.Show();
                    }));

                    // The int.MaxValue timeout at 250 ms per poll is about 24.8 days, so the wait
                    // effectively ends only when the Mode LED reads Off.
                    WaitForStatus(new Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses>()
                    {
                        { Bpr2TLeds.Mode, BPR_2T_LedGlowStatuses.Off },
                    }, int.MaxValue);

                    // BeginInvoke calls at the same priority run in the order they were queued, so
                    // this close runs after the show queued above has assigned w.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        w.Close();
                    }));
                }),

                new Test("Перезагрузка", t =>
                {
                    _stand.BPR.SendOneWay<Reboot>();
                    Thread.Sleep(3000);

                    if (_stand.Client.State != ClientStates.Online)
                        throw new Exception();
                })
            };
        }

        /// <summary>
        /// Polls every 250 ms and returns as soon as all listed LEDs match. Timeout drops by 250
        /// per poll, so 5000 gives 20 checks over about 5 s. A timeout of 0 or less throws without
        /// checking.
        /// </summary>
        void WaitForStatus(Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses> ledStatuses, int timeout)
        {
            var delay = 250;

            while (timeout > 0)
            {
                if (IsLedPanelEquals(ledStatuses))
                    return;

                timeout -= delay;

                Thread.Sleep(delay);
            }

            throw new Exception();
        }

        /// <summary>
        /// Only LEDs in the given map are compared and the rest of the panel is ignored; an empty
        /// map always matches.
        /// </summary>
        bool IsLedPanelEquals(Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses> ledStatuses)
        {
            foreach (var led in ledStatuses)
            {
                if (_stand.BPR.LedPanel.LedDictionary[led.Key].Status != led.Value)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Turns a symmetric tolerance into a range: amp 6 with delta 1 gives 5 to 7.
        /// </summary>
        Test CreateSetAndCheckCurrentLoopAmperageTest(ushort amp, double checkDelta)
        {
            return CreateSetAndCheckCurrentLoopAmperageTest(amp, amp - checkDelta, amp + checkDelta);
        }

        Test CreateSetAndCheckCurrentLoopAmperageTest(ushort amp, double min, double max)
        {
            var units = "мА";

            return new Test($"Установка тока {amp} {units}. Проверка: {min} {units} ≤ Ток. петля ≤ {max} {units}", t =>
            {
                // The sensor debug device is sent amp * 10, so 18 is sent as 180. A missing or
                // non-Ok Acknowledge fails the step.
                var result = _stand.SensorDebug.Send(new HUDP.Common.Packets.Devices.Sensor_CurrentLoop_Debug.SetCurrentLoopAmperage((ushort)(amp * 10)), DefaultLongDelay)
                    as Acknowledge;
                if (result == null || result.Result != AcknowledgeResults.Ok)
                    throw new Exception();

                Thread.Sleep(1000);

                // The loop current is read back through the BPR debug device; the Note also shows
                // the BPR's own sensor line reading for comparison.
                var result2 = _stand.BPRDebug.Send<GetCurrentLoopAmperage, CurrentLoopAmperage>(DefaultLongDelay).Value;

                t.Note = $"Ток. петля: {result2:F2} {units}" +
                    $",  Дат. линия: {_stand.BPR.SensorLine:F2} {units}";

                // Both bounds are inclusive.
                if (!(min <= result2 && result2 <= max))
                    throw new Exception();

                // Stores the readings for the calibration step. The later 6 and 18 mA steps
                // overwrite them, but only after the calibration has been written.
                if (amp == 6)
                    _current6mA = result2;

                if (amp == 18)
                    _current18mA = result2;
            });
        }

        Test CreateEnableConnectionTest()
        {
            var deviceName = DeviceTypes.Sensor_CurrentLoop_Debug.GetDescription();

            return new Test(
                $"Включение связи. Устройство \"{deviceName}\" обнаружено в системе",
                t =>
            {
                // Sends EnableCommunication, waits DefaultLongDelay, then requires the BPR to
                // report the sensor debug device type as its slave.
                _stand.SensorDebug.SendOneWay<EnableCommunication>();
                Thread.Sleep(DefaultLongDelay);

                if (_stand.BPR.SlaveDeviceInfo.DeviceType != DeviceTypes.Sensor_CurrentLoop_Debug)
                    throw new Exception();
            });
        }

        Test CreateRelayTest(Bpr2TLeds led)
        {
            return new Test($"Реле {led.GetDescription()} установлено и сработало", t =>
            {
                // The slave status carries just this one LED, so each relay is set on its own.
                var status = new SlaveDeviceStatus(0, new[] { led });
                var result = _stand.SensorDebug.Send(new SetStatus(status), DefaultLongDelay)
                    as Acknowledge;

                if (result == null || result.Result != AcknowledgeResults.Ok)
                    throw new Exception();

                var result2 = _stand.SensorDebug.Send<GetDigitalInputs, DigitalInputs>(DefaultLongDelay);
                // The step passes only when the input for the selected relay reads Off after the
                // status is set.
                if (result2.Leds[led] != BPR_2T_LedGlowStatuses.Off)
                    throw new Exception();
            });
        }

        Test CreateCheckPropertyTest(string name, string description, string units, double min, double max)
        {
            return new Test($"Проверка: {min} {units} ≤ {description} ≤ {max} {units}", t =>
            {
                // Looks up a BPR property by name through reflection. A missing property or a
                // value that is not a double makes the lookup or the unboxing cast throw.
                var result = (double)GetPropValue(_stand.BPR, name);

                t.Note = $"{result:F2} {units}";

                if (!(min <= result && result <= max))
                    throw new Exception();
            });
        }

        object GetPropValue(object src, string propName)
        {
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        #region commands

        /// <summary>
        /// Delays in milliseconds, used for Thread.Sleep and passed to Send and WaitForStatus.
        /// </summary>
        const int DefaultDelay = 2000;
        const int DefaultLongDelay = 5000;

        /// <summary>
        /// Set by the 6 mA and 18 mA amperage steps and read by the calibration step; the values
        /// carry over from one run to the next.
        /// </summary>
        double _current6mA;
        double _current18mA;
        /// <summary>
        /// The current background run; Start checks it to ignore a second press while a run is
        /// unfinished.
        /// </summary>
        Task _run;

        RelayCommand _startCommand;
        public ICommand StartCommand =>
            _startCommand ?? (_startCommand = new RelayCommand(Start));

        /// <summary>
        /// Every step is reset first, then all of them run in order on a background task so the UI
        /// stays responsive. A press while a run is going on is ignored.
        /// </summary>
        void Start(object parameter)
        {
            if (_run != null && !_run.IsCompleted)
                return;

            foreach (var t in Tests)
            {
                // Resetting happens on the calling thread before the task starts, so no step shows
                // a stale state while the run begins.
                t.Reset();
            }

            _run = Task.Factory.StartNew(() =>
            {
                foreach (var t in Tests)
                {
                    // Any result other than Passed stops the run, leaving the remaining steps in
                    // their reset state.
                    if (t.Execute() != TestStates.Passed)
                        break;
                }
            });
        }

        #endregion
    }
}
