/*
 * Chooses the display template for a BPR_DPS_9A_Modes value by looking up a fixed resource key for
 * each mode among the resources visible from the container, and falls back to an unknown-mode
 * template for any other value.
 */
using System.Windows;
using System.Windows.Controls;
using HUDP.Common.Packets.Statuses;

namespace HUDPClient.Views.Devices.DPS9A
{
    public class ModeDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            if (element != null && item != null)
            {
                // A non-null item that is not a boxed BPR_DPS_9A_Modes throws on this cast; a null
                // item or a container that is not a FrameworkElement yields null.
                switch ((BPR_DPS_9A_Modes) item)
                {
                    case BPR_DPS_9A_Modes.ControlMode:
                        return element.FindResource("controlModeDataTemplate") as DataTemplate;
                    case BPR_DPS_9A_Modes.FastDebugView0:
                        return element.FindResource("fastDebugView0ModeDataTemplate") as DataTemplate;
                        case BPR_DPS_9A_Modes.DebugView1:
                        return element.FindResource("debugView1ModeDataTemplate") as DataTemplate;
                    default:
                        return element.FindResource("unknownDataTemplate") as DataTemplate;
                }
            }
            return null;
        }
    }
}
