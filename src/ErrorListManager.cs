/*
 * Tracks one message per control and shows it three ways: an ErrorProvider icon, a pink control
 * background, and a bulleted list in a panel that is visible only while errors exist. AddError and
 * RemoveError keep the dictionary, provider, Enter handler and list in step, and both rebuild the
 * list after each change.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

public class ErrorListManager
{
    private ErrorProvider _errorProvider;
    private Panel _errorPanel;
    private ListBox _errorListBox;
    /// <summary>
    /// Keyed by control, so each control holds at most one message.
    /// </summary>
    private Dictionary<Control, string> _errors = new Dictionary<Control, string>();

    public ErrorListManager(ContainerControl container, Panel errorPanel)
    {
        _errorProvider = new ErrorProvider(container)
        {
            BlinkStyle = ErrorBlinkStyle.NeverBlink // Zastąpienie miganiu podświetleniem
        };
        _errorPanel = errorPanel;
        InitializeErrorListBox();
    }

    private void InitializeErrorListBox()
    {
        _errorListBox = new ListBox
        {
            Dock = DockStyle.Fill,
            BackColor = Color.LightPink,
            ForeColor = Color.DarkRed,
            Font = new Font("Gadugi", 9),
            BorderStyle = BorderStyle.None
        };
        _errorPanel.Controls.Add(_errorListBox);
        _errorPanel.Visible = false; // Ukrywamy panel, dopóki nie będzie błędów
    }

    public void AddError(Control control, string message)
    {
        // A second AddError for a listed control is ignored, so its first message stays and Enter
        // is subscribed once; to change a message, call RemoveError first.
        if (!_errors.ContainsKey(control))
        {
            _errors.Add(control, message);
            _errorProvider.SetError(control, message);
            UpdateErrorList();

            // Podświetlenie kontrolki na czerwono
            control.BackColor = Color.LightPink;

            // Usunięcie podświetlenia po wejściu do kontrolki; the handler is detached again in
            // RemoveError, so a control never holds more than one.
            control.Enter += Control_Enter;
        }
    }

    /// <summary>
    /// Only the colour is reset here; the message, icon and list entry stay until RemoveError.
    /// </summary>
    private void Control_Enter(object sender, System.EventArgs e)
    {
        ((Control)sender).BackColor = SystemColors.Window; // Przywracamy domyślny kolor
    }

    public void RemoveError(Control control)
    {
        // Remove returns false for a control without an error, leaving it untouched.
        if (_errors.Remove(control))
        {
            control.Enter -= Control_Enter;
            _errorProvider.SetError(control, string.Empty);
            control.BackColor = SystemColors.Window; // Przywracamy domyślny kolor
            UpdateErrorList();
        }
    }

    private void UpdateErrorList()
    {
        // Rebuilt from scratch, so items follow the dictionary's enumeration order.
        _errorListBox.Items.Clear();
        foreach (var error in _errors.Values)
        {
            _errorListBox.Items.Add($"• {error}");
        }
        _errorPanel.Visible = _errors.Count > 0; // Pokazujemy panel tylko, gdy są błędy
    }

    public void ClearAll()
    {
        // The keys are copied first because RemoveError changes the dictionary, and changing it
        // while enumerating Keys would throw.
        foreach (var control in _errors.Keys.ToList())
        {
            RemoveError(control);
        }
    }

    public bool HasErrors => _errors.Count > 0;
}
