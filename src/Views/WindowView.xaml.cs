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

            // Zapewnienie, że DataContext jest ustawiony, jeśli nie został ustawiony w XAML
            if (DataContext == null)
            {
                // The view model is built with null; a parent assigning DataContext afterwards
                // replaces this default.
                DataContext = new WindowViewModel(null);
            }

            // Opcjonalne: Jeśli ViewModel jest tworzony asynchronicznie lub wymaga przypisania po inicjalizacji
            this.Loaded += (s, e) =>
            {
                // DataContext is inherited and can be cleared after construction; a fresh view
                // model is assigned at load time only when it is null then.
                if (this.DataContext == null)
                {
                    this.DataContext = new WindowViewModel(null);
                }
            };
        }
    }
}
