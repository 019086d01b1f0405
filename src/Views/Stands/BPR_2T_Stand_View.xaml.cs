/*
 * Code-behind for the BPR_2T stand user control; it only loads the control's XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace HUDPClient.Views.Stands
{
    /// <summary>
    /// Логика взаимодействия для BPR_2T_Stand_View.xaml
    /// </summary>
    public partial class BPR_2T_Stand_View : UserControl
    {
        public BPR_2T_Stand_View()
        {
            InitializeComponent();
        }
    }
}
