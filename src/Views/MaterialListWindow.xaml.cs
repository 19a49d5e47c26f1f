/*
 * Hosts the material list control in its own window with the detach button hidden, and re-raises
 * the control's double-click event with the control as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UValueCalculator.Classes;

namespace UValueCalculator.Views
{
    public partial class MaterialListWindow : Window
    {
        public event EventHandler<MaterialElement> MaterialDoubleClicked;

        public MaterialListWindow()
        {
            InitializeComponent();
            
            // Configure and subscribe to the child control
            MaterialListPanel.IsDetached = true;
            MaterialListPanel.MaterialDoubleClicked += (s, m) => MaterialDoubleClicked?.Invoke(s, m);
        }
    }
}
