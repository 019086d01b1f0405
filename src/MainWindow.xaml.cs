/*
 * Builds the window and hands its ribbon to the shared ribbon view model; when the window is
 * closing, unloads every tab whose content is an ITab, then saves the user settings.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HUDPClient.Properties;
using HUDPClient.ViewModels;
using HUDPClient.Views.Tabs;

namespace HUDPClient
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            RibbonViewModel.Instance.Initialize(Ribbon);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            foreach (var tab in Tabs.Items.Cast<TabItem>().Select(item => item.Content).OfType<ITab>())
                tab.Unload();

            Settings.Default.Save();
        }
    }
}
