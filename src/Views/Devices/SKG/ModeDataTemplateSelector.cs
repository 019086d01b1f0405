/*
 * Chooses the display template for a BPR_SKG_Modes value: Control gets controlModeDataTemplate,
 * and any other mode gets unknownDataTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using HUDP.Common.Packets.Statuses;

namespace HUDPClient.Views.Devices.SKG {
    public class ModeDataTemplateSelector : DataTemplateSelector {
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            var element = container as FrameworkElement;

            if (element != null && item != null) {
                // A non-null item that is not this enum throws InvalidCastException. Resources are
                // looked up from the container upward.
                var mode = (BPR_SKG_Modes) item;
                if (mode == BPR_SKG_Modes.Control) {
                    return element.FindResource("controlModeDataTemplate") as DataTemplate;
                }
                return element.FindResource("unknownDataTemplate") as DataTemplate;
            }

            return null;
        }
    }
}
