/*
 * Wraps a file tree for binding through the File, Files and SelectedItem dependency properties.
 * When the tree's selection changes, the control stores the new item in SelectedItem and raises
 * its own SelectedItemChanged event with that item.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.IO;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace HUDPClient.Views.Tabs.Viewer
{
    /// <summary>
    /// Interaction logic for FileTreeView.xaml
    /// </summary>
    public partial class FileTreeView : UserControl, INotifyPropertyChanged
    {
        private ICommand _closeFileCommand;

        public ProjFileViewModel File
        {
            get => (ProjFileViewModel)GetValue(FileProperty);
            set => SetValue(FileProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so the default is null and there is no change callback.
        /// </summary>
        public static readonly DependencyProperty FileProperty =
            DependencyProperty.Register("File", typeof(ProjFileViewModel), typeof(FileTreeView), null);

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(FileTreeView), null);

        public ObservableCollection<ProjFileViewModel> Files
        {
            get => (ObservableCollection<ProjFileViewModel>)GetValue(FilesProperty);
            set => SetValue(FilesProperty, value);
        }

        public static readonly DependencyProperty FilesProperty =
            DependencyProperty.Register("Files", typeof(ObservableCollection<ProjFileViewModel>), typeof(FileTreeView), null);

        public FileTreeView()
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Created on first read and then cached, so bindings share one instance.
        /// </summary>
        public ICommand CloseFileCommand => _closeFileCommand ?? (_closeFileCommand = new RelayCommand(CloseFile));

        private void CloseFile(object parameter)
        {
            Debug.Write("ads");
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Subscribers receive the newly selected item itself instead of event args.
        /// </summary>
        public delegate void SelectedItemChangedEventHandler(object sender, object item);

        public event SelectedItemChangedEventHandler SelectedItemChanged;
        
        /// <summary>
        /// Sets SelectedItem before raising the event, so bound targets already hold the new item
        /// when subscribers run. The item is null when the selection is cleared.
        /// </summary>
        private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedItem = e.NewValue;
            OnSelectedItemChanged(e.NewValue);
        }

        /// <summary>
        /// Virtual, so a derived control can add work or suppress the event.
        /// </summary>
        protected virtual void OnSelectedItemChanged(object item)
        {
            SelectedItemChanged?.Invoke(this, item);
        }
    }
}
