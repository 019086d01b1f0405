/*
 * Code-behind for the BPR context view: it keeps the stand view models the view shows, adds one
 * BPR_2T stand built around the view's Client, and lets ribbon split buttons choose the selected
 * view model.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using HUDPClient.ViewModels;
using HUDPClient.ViewModels.Clients;
using HUDPClient.ViewModels.Clients.Devices.BPR;
using HUDPClient.ViewModels.Clients.Devices.DistanceMeter;
using HUDPClient.ViewModels.Plots;
using HUDPClient.ViewModels.Stands;
using HUDPClient.Views.Stands;
using OxyPlot;
using OxyPlot.Series;


namespace HUDPClient.Views.Tabs.Main
{
    /// <summary>
    /// Логика взаимодействия для BPRContextView.xaml
    /// </summary>
    public partial class BPRContextView
    {
        public ObservableCollection<IStandViewModel> Stands { get; } = new ObservableCollection<IStandViewModel>();

        public BPRContextView()
        {
            InitializeComponent();
            
            // The stand is added on a later dispatcher pass, so Client is read then rather than
            // while the constructor runs.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Stands.Add(new BPR_2T_Stand_ViewModel(Client));
            }));

            RibbonViewModel.Instance.Attach(this);
        }
      

        #region Ribbon

        #region Enable/Disable tabs
        private void RibbonSplitButton_Click(object sender, RoutedEventArgs e)
        {
            // The clicked control's DataContext becomes SelectedViewModel; a null DataContext
            // leaves the selection as it was.
            var viewModel = ((Control)sender).DataContext;

            if (viewModel != null)
                SelectedViewModel = viewModel;
        }
        #endregion
        #endregion
    }
}
