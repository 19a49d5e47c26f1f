/*
 * Code-behind for the home view, which only loads its XAML content.
 */
using System.Windows.Controls;

namespace UValueCalculator.Views
{
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
