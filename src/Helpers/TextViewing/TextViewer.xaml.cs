using System.Windows;
using System.Windows.Controls;

namespace HUDPClient.Helpers.TextViewing
{
    /// <summary>
    /// Interaction logic for TextViewer.xaml
    /// </summary>
    public partial class TextViewer : UserControl
    {
        /// <summary>
        /// Доступ к ScrollViewer-у
        /// </summary>
        public ScrollViewer Scroll => MyScrollViewer;

        public TextViewer()
        {
            InitializeComponent();
        }
    }
}
