using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UValueCalculator.ViewModels;

namespace UValueCalculator.Views
{
    /// <summary>
    /// Represents the view for managing window configurations within the U-Value Calculator application.
    /// </summary>
    /// <remarks>
    /// This user control extends from <see cref="UserControl"/> and initializes components defined in its XAML.
    /// </remarks>
    public partial class WindowView
    {
        /// <summary>
        /// Initializes a new instance of the WindowView class.
        /// </summary>
        /// <remarks>
        /// The constructor initializes the view components and sets up default data context
        /// if one is not provided, ensuring that the view is always linked to a valid view model.
        /// </remarks>
        public WindowView()
        {
            InitializeComponent();

            // Opcjonalne: Jeśli ViewModel jest tworzony asynchronicznie lub wymaga przypisania po inicjalizacji
            this.Loaded += (s, e) =>
            {
                // The view model comes from the parent, set or inherited; a default one is made
                // only when none has arrived by load time.
                if (this.DataContext == null)
                {
                    this.DataContext = new WindowViewModel(null);
                }
            };
        }
    }
}
