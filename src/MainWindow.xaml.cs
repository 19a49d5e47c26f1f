/*
 * Hosts the main editing window: a list of U-value elements, an editor view for the selected
 * element in MainContent, a material panel, and a status bar. Projects mirrors
 * CurrentData.Instance.Uproj.SAPUValues, and the list's selection drives everything else.
 * Selecting an item stores it as CurrentData.Instance.SelectedUinfo, builds a fresh view model and
 * view for its type, and subscribes to the model's PropertyChanged so that edits schedule status
 * bar refreshes through a short debounce timer. File handlers serialize the whole project to JSON,
 * keep a recent-files list, and hand the selected element to PDF report generators.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using UValueCalculator.Classes;
using UValueCalculator.Report;
using UValueCalculator.Views;

namespace UValueCalculator;

public partial class MainWindow : Window
{
    /// <summary>
    /// The model object whose PropertyChanged is currently hooked to OnConstructionPropertyChanged.
    /// SubscribeToChanges is the only place that changes it, and it unhooks the previous object
    /// first, so at most one model feeds the status bar.
    /// </summary>
    private System.ComponentModel.INotifyPropertyChanged _currentSubscription;
    /// <summary>
    /// Debounce timer for status bar refreshes. RequestStatusBarUpdate restarts it, and its Tick
    /// stops it and redraws once, so a burst of property changes within 50 ms costs a single
    /// UpdateStatusBar call.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer _statusBarTimer;
    /// <summary>
    /// The detached material list window, or null. Its own Closed handler clears this field, so
    /// OnMaterialListDetach knows when to create a new one.
    /// </summary>
    private MaterialListWindow _floatingWindow;
    /// <summary>
    /// Hides the notification toast. It is created on the first ShowNotification call and reused
    /// afterwards.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer _notificationTimer;
    /// <summary>
    /// Must be set by the opener before the window loads. MainWindow_Loaded reads it once to show
    /// the select button. Exit_Click uses it to close this window as a dialog instead of shutting
    /// down the application.
    /// </summary>
    public bool IsSelectionMode { get; set; }
    /// <summary>
    /// Set only by SelectCurrentUValue_Click, just before the window closes with DialogResult true;
    /// otherwise it stays null.
    /// </summary>
    public UValueInfo SelectedUValueResult { get; private set; }
    /// <summary>
    /// List bound to LvUValues. It holds the same UValueInfo objects as
    /// CurrentData.Instance.Uproj.SAPUValues. The add, copy, delete, move and load handlers change
    /// both, keeping their contents and order in step.
    /// </summary>
    public ObservableCollection<UValueInfo> Projects { get; set; } = new ObservableCollection<UValueInfo>();

    public MainWindow()
    {
        InitializeComponent();
        // ItemsSource is assigned in code so that the list shows exactly the collection the
        // handlers below edit.
        LvUValues.ItemsSource = Projects;

        // Background priority lets the debounced refresh run after pending input and layout work
        // on the dispatcher.
        _statusBarTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background);
        _statusBarTimer.Interval = TimeSpan.FromMilliseconds(50);
        // The timer is one-shot: Tick stops it before redrawing, and RequestStatusBarUpdate starts
        // it again. It reads the list selection at tick time, not the item that was selected when
        // the request was made.
        _statusBarTimer.Tick += (s, e) =>
        {
            _statusBarTimer.Stop();
            UpdateStatusBar(LvUValues.SelectedItem as UValueInfo);
        };
        // IsSelectionMode is read in the Loaded handler instead of here, because a property the
        // caller sets in an object initializer only takes effect after this constructor returns.
        this.Loaded += MainWindow_Loaded;

        // Default to Home View
        NavigateToHome();
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Selection mode turns the window into a picker: the select button appears and the recent
        // projects menu is hidden.
        if (IsSelectionMode)
        {
            Title = "U-Value Calculator - Select U-Value";
            if (BtnSelectUValue != null) BtnSelectUValue.Visibility = Visibility.Visible;
            if (MenuRecentProjects != null) MenuRecentProjects.Visibility = Visibility.Collapsed; 
        }
    }

    /// <summary>
    /// Replaces the current project and chooses what to show. It first looks for the element whose
    /// UValueId equals selectedId, then for the first element of defaultType, and failing both it
    /// creates a new element of defaultType. With neither argument producing an item, it shows the
    /// home view. For example, asking for Basement in a project with no basements adds "Basement 1"
    /// and selects it.
    /// </summary>
    public void LoadProjectData(UProj project, string selectedId = null, UValueInfo.EntityTypes? defaultType = null)
    {
        // A null project becomes an empty one, so neither the rest of the method nor the global
        // state ever holds null here.
        if (project == null) project = new UProj();

        // Update Global State
        CurrentData.Instance.Uproj = project;
        // Cleared before the list is refilled. It is set again only if an item ends up selected,
        // through LvUValues_SelectionChanged or AddUValue.
        CurrentData.Instance.SelectedUinfo = null;

        // Refresh UI Collection
        Projects.Clear();
        // Projects is filled from the project's own list, so both hold the same element objects
        // and edits made in the editors reach the project that gets saved.
        if (project.SAPUValues != null)
        {
            foreach (var item in project.SAPUValues) Projects.Add(item);
        }

        // Selection Logic
        UValueInfo targetItem = null;
        if (!string.IsNullOrEmpty(selectedId))
        {
            // The UValueId comparison is ordinal and exact. An id that matches nothing falls
            // through to the lookup by type.
            targetItem = Projects.FirstOrDefault(p => p.UValueId == selectedId);
        }

        if (targetItem == null && defaultType != null)
        {
            // Find an existing element of the requested type to display
            targetItem = Projects.FirstOrDefault(p => p.EntityType == defaultType);
        }

        // If STILL no item (e.g. clicked Basement but none exist), Create one!
        if (targetItem == null && defaultType != null)
        {
            AddUValue(defaultType.Value);
            targetItem = LvUValues.SelectedItem as UValueInfo; // Relies on AddUValue setting selection
        }
        else if (targetItem != null)
        {
            // Setting SelectedItem raises SelectionChanged, which builds the editor view and sets
            // SelectedUinfo.
            LvUValues.SelectedItem = targetItem;
            LvUValues.ScrollIntoView(targetItem);
        }
        else
        {
            // Reached only when defaultType is null and no id matched. Nothing is selected, so
            // SelectedUinfo stays null.
            NavigateToHome();
        }
    }

    /// <summary>
    /// The timer is restarted, not just started, so every call pushes the redraw back by 50 ms and
    /// only the last request in a burst fires.
    /// </summary>
    private void RequestStatusBarUpdate()
    {
        if (_statusBarTimer != null)
        {
            _statusBarTimer.Stop();
            _statusBarTimer.Start();
        }
    }

    // --- Add Items ---
    private void Walls_Click(object sender, RoutedEventArgs e) => AddUValue(UValueInfo.EntityTypes.Wall);
    /// <summary>
    /// Each toolbar button adds a new, empty element of one type with a generated name. AddUValue
    /// also selects it, which opens its editor.
    /// </summary>
    private void Floors_Click(object sender, RoutedEventArgs e) => AddUValue(UValueInfo.EntityTypes.Floor);
    private void Roofs_Click(object sender, RoutedEventArgs e) => AddUValue(UValueInfo.EntityTypes.Roof);
    private void Windows_Click(object sender, RoutedEventArgs e) => AddUValue(UValueInfo.EntityTypes.Window);
    private void Basement_Click(object sender, RoutedEventArgs e) => AddUValue(UValueInfo.EntityTypes.Basement);

    /// <summary>
    /// Opens the material library modally. A chosen material goes to whichever editor is open.
    /// Nothing is added while the home view or a window editor is showing, because
    /// AddMaterialToActiveView has no branch for either.
    /// </summary>
    private void BtnOpenMaterialLibrary_Click(object sender, RoutedEventArgs e)
    {
        var window = new UValueCalculator.Views.MaterialLibraryWindow();
        window.Owner = this;
        if (window.ShowDialog() == true && window.SelectedMaterial != null)
            AddMaterialToActiveView(window.SelectedMaterial);
    }

    // --- Drop Handling ---
    private void LvUValues_Drop(object sender, DragEventArgs e)
    {
        // Handle Material Drop (Create New U-Value)
        if (e.Data.GetDataPresent(typeof(MaterialElement)))
        {
            // The drop creates a new element from the material. Its type comes from the first of
            // Floor, Roof, Window or Basement found anywhere in ElementType, ignoring case, with
            // Wall as the fallback. For example, "Flat Roof Deck" gives Roof, and an empty
            // ElementType gives Wall.
            var material = e.Data.GetData(typeof(MaterialElement)) as MaterialElement;
            if (material != null)
            {
                // Determine Type based on ElementType string
                UValueInfo.EntityTypes type = UValueInfo.EntityTypes.Wall;
                if (!string.IsNullOrEmpty(material.ElementType))
                {
                    if (material.ElementType.IndexOf("Floor", StringComparison.OrdinalIgnoreCase) >= 0) type = UValueInfo.EntityTypes.Floor;
                    else if (material.ElementType.IndexOf("Roof", StringComparison.OrdinalIgnoreCase) >= 0) type = UValueInfo.EntityTypes.Roof;
                    else if (material.ElementType.IndexOf("Window", StringComparison.OrdinalIgnoreCase) >= 0) type = UValueInfo.EntityTypes.Window;
                    else if (material.ElementType.IndexOf("Basement", StringComparison.OrdinalIgnoreCase) >= 0) type = UValueInfo.EntityTypes.Basement;
                }

                // If Description is blank, the new element is named from ElementName instead.
                var dropName = !string.IsNullOrWhiteSpace(material.Description) ? material.Description : material.ElementName;
                AddUValue(type, dropName); // AddUValue handles Add + Select + Scroll

                // Now add the layer to the active ViewModel
                if (LvUValues.SelectedItem is UValueInfo newItem)
                {
                    // By this point AddUValue's selection change has already swapped MainContent
                    // to the new element's editor, so the material goes into that editor. For a
                    // Window element, AddMaterialToActiveView finds no matching view and no layer
                    // is added.
                    if (MainContent.Content is UserControl uc && uc.DataContext != null)
                    {
                        AddMaterialToActiveView(material);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates an element, attaches one empty construction object that matches its type, appends
    /// the element to both the project and Projects, and selects it. Callers depend on the
    /// selection it leaves behind: LoadProjectData and the drop handler read LvUValues.SelectedItem
    /// straight after calling it.
    /// </summary>
    private void AddUValue(UValueInfo.EntityTypes type, string customName = null)
    {
        // Without a custom name, the element is named after its type plus one more than the count
        // of that type. With two walls already present, the next one is "Wall 3".
        var newItem = new UValueInfo
        {
            Name = customName ?? $"{type} {Projects.Count(p => p.EntityType == type) + 1}",
            EntityType = type
        };

        // Only the property for the chosen type is set. The editors, status bar and reports read
        // only the property that matches EntityType.
        switch (type)
        {
            case UValueInfo.EntityTypes.Wall: newItem.Wall = new UWall(); break;
            case UValueInfo.EntityTypes.Floor: newItem.Floor = new UFloor(); break;
            case UValueInfo.EntityTypes.Roof: newItem.Roof = new URoof(); break;
            case UValueInfo.EntityTypes.Window: newItem.Window = new UWindow(); break;
            case UValueInfo.EntityTypes.Basement: newItem.Basement = new Classes.Basement(); break;
        }
        // A missing project is created on demand, so an element can be added before any file is
        // opened or New is used.
        if (CurrentData.Instance.Uproj == null) CurrentData.Instance.Uproj = new UProj();
        CurrentData.Instance.Uproj.SAPUValues.Add(newItem);
        // Set here as well as through the selection change below, so the global state is already
        // correct before SelectionChanged runs.
        CurrentData.Instance.SelectedUinfo = newItem;

        Projects.Add(newItem);
        // Selecting the item raises SelectionChanged, which builds the editor and requests a
        // status bar refresh.
        LvUValues.SelectedItem = newItem;
        LvUValues.ScrollIntoView(newItem);
    }

    private void ChkGlobalBre_Changed(object sender, RoutedEventArgs e)
    {
        // Returns early if the checkbox field is still null when the event fires.
        if (ChkGlobalBre == null) return;
        bool isChecked = ChkGlobalBre.IsChecked == true;
        CurrentData.Instance.IsBreDefaultsMode = isChecked;

        // Sync global checkbox into the currently displayed view/viewmodel
        if (MainContent.Content is UserControl uc)
        {
            var dc = uc.DataContext;
            if (dc != null)
            {
                // The property is found by name through reflection, so any view model with a
                // writable IsBreTestMode follows the checkbox. A DataContext without such a
                // property is left alone.
                var prop = dc.GetType().GetProperty("IsBreTestMode");
                if (prop != null && prop.CanWrite)
                    prop.SetValue(dc, isChecked);
            }
        }
        // Called directly instead of through the timer, so the BRE badge changes at once.
        UpdateStatusBar(LvUValues.SelectedItem as UValueInfo);
    }

    // --- Selection & Navigation ---
    private void LvUValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Every selection builds a new view model and view around the element's model object, so
        // state held only in a view model is not kept between selections. The model then becomes
        // the one object whose PropertyChanged is watched, replacing whatever was watched before.
        if (LvUValues.SelectedItem is UValueInfo item)
        {
            // Sync
            CurrentData.Instance.SelectedUinfo = item;

            // Switch View
            bool isBreMode = CurrentData.Instance.IsBreDefaultsMode;
            // Each case passes the global BRE flag to the new view model before the view is shown,
            // so an element opened after the checkbox changed starts in the same mode. A type with
            // no case leaves the previous view and header in place.
            switch (item.EntityType)
            {
                case UValueInfo.EntityTypes.Wall:
                    var wallVM = new ViewModels.WallViewModel(item.Wall);
                    wallVM.IsBreTestMode = isBreMode;
                    MainContent.Content = new WallView { DataContext = wallVM };
                    HeaderTitle.Text = item.Name;
                    break;
                case UValueInfo.EntityTypes.Floor:
                    var floorVM = new ViewModels.FloorViewModel(item.Floor);
                    floorVM.IsBreTestMode = isBreMode;
                    MainContent.Content = new FloorView { DataContext = floorVM };
                    HeaderTitle.Text = item.Name;
                    break;
                case UValueInfo.EntityTypes.Roof:
                    var roofVM = new ViewModels.RoofViewModel(item.Roof);
                    roofVM.IsBreTestMode = isBreMode;
                    MainContent.Content = new RoofView { DataContext = roofVM };
                    HeaderTitle.Text = item.Name;
                    break;
                case UValueInfo.EntityTypes.Window:
                    var windowVM = new ViewModels.WindowViewModel(item.Window);
                    windowVM.IsBreTestMode = isBreMode;
                    MainContent.Content = new WindowView { DataContext = windowVM };
                    HeaderTitle.Text = item.Name;
                    break;
                case UValueInfo.EntityTypes.Basement:
                    var basementVM = new ViewModels.BasementViewModel(item.Basement);
                    basementVM.IsBreTestMode = isBreMode;
                    MainContent.Content = new BasementView { DataContext = basementVM };
                    HeaderTitle.Text = item.Name;
                    break;
            }

            // Setup Status Bar
            RequestStatusBarUpdate();

            // Subscription
            if (item.EntityType == UValueInfo.EntityTypes.Wall) { SubscribeToChanges(item.Wall); }
            else if (item.EntityType == UValueInfo.EntityTypes.Roof) { SubscribeToChanges(item.Roof); }
            else if (item.EntityType == UValueInfo.EntityTypes.Floor) { SubscribeToChanges(item.Floor); }
            else if (item.EntityType == UValueInfo.EntityTypes.Basement) { SubscribeToChanges(item.Basement); }
            else if (item.EntityType == UValueInfo.EntityTypes.Window) { SubscribeToChanges(item.Window); }
            else { SubscribeToChanges(null); }
        }
        else
        {
            // With nothing selected, the status bar still refreshes to show no selection, and the
            // previous model is unhooked so its edits no longer trigger refreshes.
            RequestStatusBarUpdate();
            SubscribeToChanges(null);
        }
    }

    /// <summary>
    /// Confirms a pick in picker mode: stores the selected element in SelectedUValueResult and
    /// closes with DialogResult true. WPF allows DialogResult only on a window shown with
    /// ShowDialog, so this path expects the window to have been opened that way.
    /// </summary>
    private void SelectCurrentUValue_Click(object sender, RoutedEventArgs e)
    {
        if (LvUValues.SelectedItem is UValueInfo item)
        {
            SelectedUValueResult = item;
            this.DialogResult = true;
            this.Close();
        }
        else
        {
            MessageBox.Show("Please select a U-Value from the list first.", "No Selection", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// Moves the single PropertyChanged subscription to obj; a null obj only unhooks. Unhooking
    /// first matters: otherwise an element viewed earlier would keep a reference to this window in
    /// its handler list and keep requesting refreshes for a different selection.
    /// </summary>
    private void SubscribeToChanges(System.ComponentModel.INotifyPropertyChanged obj)
    {
        // Unsubscribe old
        if (_currentSubscription != null)
            _currentSubscription.PropertyChanged -= OnConstructionPropertyChanged;

        _currentSubscription = obj;

        // Subscribe new
        if (_currentSubscription != null)
            _currentSubscription.PropertyChanged += OnConstructionPropertyChanged;
    }

    private void OnConstructionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these three property names schedule a refresh; other model changes do not. WallType
        // is included because the Method text depends on it.
        if (e.PropertyName == "WallType" || e.PropertyName == "RoofType" || e.PropertyName == "UValue")
        {
            RequestStatusBarUpdate();
        }
    }

    // --- Status Bar ---
    private static readonly System.Windows.Media.Brush _breOnBg = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(232, 240, 254));
    /// <summary>
    /// Status bar colours, built once and shared: blue on light blue while BRE mode is on, grey on
    /// light grey while it is off, and red for an unsaved project. The grey foreground is also
    /// reused for a saved project's name.
    /// </summary>
    private static readonly System.Windows.Media.Brush _breOnFg = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(26, 115, 232));
    private static readonly System.Windows.Media.Brush _breOffBg = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(241, 243, 244));
    private static readonly System.Windows.Media.Brush _breOffFg = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(95, 99, 104));
    private static readonly System.Windows.Media.Brush _unsavedRed = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(231, 76, 60));

    /// <summary>
    /// Redraws every status bar field from Projects, CurrentData and the given selection. It also
    /// writes the model's U-value back into the UValueInfo wrapper when the two differ, so anything
    /// bound to the wrapper's UValue catches up with the editor.
    /// </summary>
    private void UpdateStatusBar(UValueInfo selected)
    {
        // Header Count
        if (TxtItemCount != null) TxtItemCount.Text = $"{Projects.Count} Element{(Projects.Count == 1 ? "" : "s")}";

        // BRE Status
        if (TxtBreStatus != null && BrdrBreStatus != null)
        {
            bool isBre = CurrentData.Instance.IsBreDefaultsMode;
            TxtBreStatus.Text = "BRE: " + (isBre ? "On" : "Off");
            if (isBre)
            {
                BrdrBreStatus.Background = _breOnBg;
                TxtBreStatus.Foreground = _breOnFg;
            }
            else
            {
                BrdrBreStatus.Background = _breOffBg;
                TxtBreStatus.Foreground = _breOffFg;
            }
        }

        // Selection Summary
        if (TxtSelectionSummary != null)
        {
            TxtSelectionSummary.Text = selected?.Name ?? "None";
        }

        // Live UValue
        if (TxtLiveUValue != null)
        {
            // Falls back to the list selection when the caller passed null, so the U-value field
            // can show a number while the summary shows None.
            var sel = selected ?? (LvUValues.SelectedItem as UValueInfo);
            // Stays 0 when the element has no construction object for its type.
            double u = 0;
            if (sel != null)
            {
                // Read current UValue directly from the Model, which each view model's Calculate
                // recalculates whenever inputs change. Calling RequestCalculation() here causes an
                // infinite loop because it fires PropertyChanged which loops back into
                // UpdateStatusBar synchronously.
                u = sel.EntityType switch
                {
                    UValueInfo.EntityTypes.Wall => sel.Wall?.UValue ?? 0,
                    UValueInfo.EntityTypes.Roof => sel.Roof?.UValue ?? 0,
                    UValueInfo.EntityTypes.Floor => sel.Floor?.UValue ?? 0,
                    UValueInfo.EntityTypes.Basement => sel.Basement?.UValue ?? 0,
                    UValueInfo.EntityTypes.Window => sel.Window?.UValue ?? 0,
                    _ => 0
                };

                // Also sync the wrapper UValue if it changed
                if (Math.Abs(sel.UValue - u) > 0.0001)
                {
                    // Reached only when the difference exceeds 0.0001. A wrapper value of 0.2800
                    // against a model value of 0.28005 is left alone, while 0.2800 against 0.2802
                    // is overwritten and announced.
                    sel.UValue = u;
                    sel.OnPropertyChanged(nameof(UValueInfo.UValue));
                }
            }
            // N2 rounds to two decimals using the current culture's separators, so 0.2849 shows as
            // 0.28 and 0.2851 as 0.29. With no selection, a dash placeholder is shown instead of
            // 0.00.
            TxtLiveUValue.Text = sel != null ? $"U-Value: {u:N2} W/m²K" : "U-Value: -.-- W/m²K";
        }

        // Method
        if (selected == null) TxtCalculationMethod.Text = "Method: -";
        else
        {
            // The method text depends only on the element type, except for walls, where the twin
            // skin metal panel bracket wall type selects a different reference. A wall whose Wall
            // object is null gets the default.
            string method = "BS EN ISO 6946"; // Default
            switch (selected.EntityType)
            {
                case UValueInfo.EntityTypes.Wall:
                    method = selected.Wall?.WallType == UWall.WallTypes.TwinSkinMetalPanelBracketSystems
                        ? "SCI Technical Information Sheet P312"
                        : "BS EN ISO 6946";
                    break;
                case UValueInfo.EntityTypes.Floor: method = "BS EN ISO 6946, BS EN ISO 13370"; break;
                case UValueInfo.EntityTypes.Window: method = "BS EN ISO 10077-1"; break;
                case UValueInfo.EntityTypes.Roof: method = "BRE Digest 465, BRE IP 10/02, BS EN ISO 6946"; break;
                case UValueInfo.EntityTypes.Basement: method = "BS EN ISO 6946, BS EN ISO 13370"; break;
            }
            TxtCalculationMethod.Text = $"Method: {method}";
        }

        // Project Status
        var proj = CurrentData.Instance.Uproj;
        // A project counts as unsaved until it has a FileName. LoadProject and a successful SaveAs
        // set one, and New starts a project without one.
        if (proj == null || string.IsNullOrEmpty(proj.FileName))
        {
            TxtProjectStatus.Text = "Project: New Project (Unsaved)";
            TxtProjectStatus.Foreground = _unsavedRed;
        }
        else
        {
            // Only the file name part of the path is shown.
            TxtProjectStatus.Text = $"Project: {System.IO.Path.GetFileName(proj.FileName)}";
            TxtProjectStatus.Foreground = _breOffFg; // Neutral grey
        }
    }

    private void About_Click(object sender, RoutedEventArgs e)
    {
        var win = new UValueCalculator.Views.AboutWindow { Owner = this };
        win.ShowDialog();
    }

    /// <summary>
    /// Toggles the docked materials panel. Collapsing it also sets its grid column to Auto, so the
    /// freed width goes to the rest of the grid. Showing it restores a fixed column 400 units wide.
    /// </summary>
    private void BtnToggleMaterials_Click(object sender, RoutedEventArgs e)
    {
        if (RightPanel.Visibility == Visibility.Visible)
        {
            // Hide panel, show toolbar toggle
            RightPanel.Visibility = Visibility.Collapsed;
            RightPanelCol.Width = GridLength.Auto;
            BtnToggleMaterials.Content = "Materials >";
        }
        else
        {
            // Show panel, hide toolbar toggle
            RightPanel.Visibility = Visibility.Visible;
            RightPanelCol.Width = new GridLength(400);
            BtnToggleMaterials.Content = "Materials <";
        }
    }

    /// <summary>
    /// Moves the material list into a separate window. The docked panel is collapsed the same way
    /// the toggle button does it, and at most one floating window exists at a time.
    /// </summary>
    private void OnMaterialListDetach(object sender, EventArgs e)
    {
        // 1. Hide the docked panel (simulate collapse)
        RightPanel.Visibility = Visibility.Collapsed;
        RightPanelCol.Width = GridLength.Auto;
        BtnToggleMaterials.Content = "Materials >";

        // 2. Launch floating window, or activate the existing one
        if (_floatingWindow == null || !_floatingWindow.IsLoaded)
        {
            _floatingWindow = new Views.MaterialListWindow();
            _floatingWindow.Owner = this;
            // Clearing the field on Closed is what lets the next detach create a new window. The
            // double-click event sends materials into the open editor, the same route the library
            // dialog uses.
            _floatingWindow.Closed += (s, args) => _floatingWindow = null; // Clear ref on close
            _floatingWindow.MaterialDoubleClicked += OnMaterialDoubleClicked;
            _floatingWindow.Show();
        }
        else
        {
            _floatingWindow.Activate();
        }
    }

    private void OnMaterialDoubleClicked(object sender, MaterialElement material)
    {
        AddMaterialToActiveView(material);
    }

    /// <summary>
    /// Replaces the editor with a new home view and resets the header. SelectedUinfo is left
    /// unchanged, so callers that remove an element clear it themselves.
    /// </summary>
    private void NavigateToHome()
    {
        MainContent.Content = new HomeView();
        HeaderTitle.Text = "Home";
    }

    /// <summary>
    /// Dispatches on the concrete view type and then checks the view model, so a material reaches
    /// an editor only when its DataContext is the expected view model. Wall, basement, roof and
    /// floor editors accept layers; any other content, including the window editor and the home
    /// view, ignores the call.
    /// </summary>
    private void AddMaterialToActiveView(MaterialElement material)
    {
        // Determine active view type by Content
        if (MainContent.Content is WallView wallView)
        {
            if (wallView.DataContext is ViewModels.WallViewModel wallVM)
            {
                wallVM.AddLayerFromMaterial(material);
            }
        }
        else if (MainContent.Content is BasementView bsmtView)
        {
            if (bsmtView.DataContext is ViewModels.BasementViewModel bsmtVM)
            {
                bsmtVM.AddLayerFromMaterial(material);
            }
        }
        else if (MainContent.Content is RoofView roofView)
        {
            if (roofView.DataContext is ViewModels.RoofViewModel roofVM)
            {
                roofVM.AddLayerFromMaterial(material);
            }
        }
        else if (MainContent.Content is FloorView floorView)
        {
            if (floorView.DataContext is ViewModels.FloorViewModel floorVM)
            {
                floorVM.AddLayerFromMaterial(material);
            }
        }
    }

    /// <summary>
    /// Walks up the visual tree from current and returns the first element of type T, current
    /// itself included, or null if the walk reaches the root without a match.
    /// </summary>
    private static T FindAncestor<T>(System.Windows.DependencyObject current) where T : System.Windows.DependencyObject
    {
        do
        {
            if (current is T) return (T)current;
            current = System.Windows.Media.VisualTreeHelper.GetParent(current);
        } while (current != null);
        return null;
    }

    // --- Project File Operations ---
    private void New_Click(object sender, RoutedEventArgs e)
    {
        // After confirmation, the selection is cleared before the project is replaced, so nothing
        // refers to an element of the old project. The status bar is redrawn straight away to show
        // zero elements and an unsaved project.
        if (MessageBox.Show("Start a new project? Unsaved changes will be lost.", "New Project", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            CurrentData.Instance.SelectedUinfo = null;
            CurrentData.Instance.Uproj = new UProj();
            Projects.Clear();
            NavigateToHome();
            UpdateStatusBar(null);
        }
    }

    private void Open_Click(object sender, RoutedEventArgs e)
    {
        // The .uvp filter comes first, so it is the default; All files allows opening a project
        // saved under another extension.
        OpenFileDialog dlg = new OpenFileDialog { Filter = "U-Value Project (*.uvp)|*.uvp|All files (*.*)|*.*" };
        if (dlg.ShowDialog() == true) LoadProject(dlg.FileName);
    }

    /// <summary>
    /// Reads a project file as JSON using the same options SaveAs writes with. This matters because
    /// ReferenceHandler.Preserve output carries $id and $ref metadata that only a serializer with
    /// Preserve set will resolve, and named floating point literals let NaN or Infinity values
    /// round-trip.
    /// </summary>
    private void LoadProject(string filePath)
    {
        try
        {
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                ReferenceHandler = ReferenceHandler.Preserve,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
            };
            var json = File.ReadAllText(filePath);
            // A file that holds JSON null gives a null project, and the method then returns
            // without changing anything or showing a notification.
            UProj proj = System.Text.Json.JsonSerializer.Deserialize<UProj>(json, options);

            if (proj != null)
            {
                // The path the file was actually opened from replaces any name stored inside it,
                // so a moved or copied file reports its current location.
                proj.FileName = filePath;
                CurrentData.Instance.Uproj = proj;

                Projects.Clear();

                if (proj.SAPUValues != null)
                {
                    foreach (var item in proj.SAPUValues) Projects.Add(item);
                }

                if (Projects.Count > 0)
                {
                    // Selecting the first element raises SelectionChanged, which opens its editor
                    // and sets SelectedUinfo. An empty project shows the home view instead.
                    LvUValues.SelectedItem = Projects[0];
                }
                else
                {
                    CurrentData.Instance.SelectedUinfo = null;
                    NavigateToHome();
                }
                // Called directly because a selection change only queues a delayed refresh.
                UpdateStatusBar(LvUValues.SelectedItem as UValueInfo);

                // Only a successful load is recorded in the recent list.
                AddToRecent(filePath);
                ShowNotification($"Project loaded: {Path.GetFileName(filePath)}");
            }
        }
        catch (Exception ex)
        {
            // A read or parse failure leaves the previous project in place, because CurrentData is
            // replaced only after deserialization succeeds.
            ShowNotification($"Error opening file: {ex.Message}", true);
        }
    }

    /// <summary>
    /// Save always asks for a file name, because it goes through SaveAs.
    /// </summary>
    private void Save_Click(object sender, RoutedEventArgs e) => SaveAs_Click(sender, e);

    private void SaveAs_Click(object sender, RoutedEventArgs e)
    {
        SaveFileDialog dlg = new SaveFileDialog
        {
            Filter = "U-Value Project (*.uvp)|*.uvp|All files (*.*)|*.*"
        };

        // Cancelling the dialog saves nothing and leaves FileName unchanged.
        if (dlg.ShowDialog() == true)
        {
            string previousFileName = CurrentData.Instance.Uproj.FileName;
            try
            {
                var options = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    ReferenceHandler = ReferenceHandler.Preserve,
                    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
                };

                // FileName is set before serializing so the stored project records its own path;
                // a failed write puts the previous name back.
                CurrentData.Instance.Uproj.FileName = dlg.FileName;
                // Serialize the project
                var json = System.Text.Json.JsonSerializer.Serialize(CurrentData.Instance.Uproj, options);
                // WriteAllText creates or overwrites the file. If it throws, the catch below runs
                // and the success toast and recent-file entry are skipped.
                File.WriteAllText(dlg.FileName, json);

                // Refresh status bar to show saved file name
                UpdateStatusBar(LvUValues.SelectedItem as UValueInfo);

                ShowNotification($"File saved: {Path.GetFileName(dlg.FileName)}");
                AddToRecent(dlg.FileName);
            }
            catch (Exception ex)
            {
                CurrentData.Instance.Uproj.FileName = previousFileName;
                ShowNotification($"Error saving file: {ex.Message}", true);
            }
        }
    }

    private void Print_Click(object sender, RoutedEventArgs e)
    {
        PrintReport();
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        // In picker mode, Exit closes only this window with DialogResult false, so the opener sees
        // a cancelled pick. Otherwise, after confirmation, the whole application shuts down.
        if (IsSelectionMode)
        {
            this.DialogResult = false;
            this.Close();
            return;
        }

        if (MessageBox.Show("Are you sure you want to exit?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            Application.Current.Shutdown();
        }
    }

    /// <summary>
    /// The menu is rebuilt from the recent file each time it opens, so entries AddToRecent has
    /// written since the last opening appear. Read errors are swallowed, keeping whatever items
    /// were added before the failure. An empty menu gets a disabled Empty entry, so the submenu
    /// still shows something.
    /// </summary>
    private void MenuRecentProjects_SubmenuOpened(object sender, RoutedEventArgs e)
    {
        MenuRecentProjects.Items.Clear();
        try
        {
            var recentFile = GetRecentFilesPath();
            if (File.Exists(recentFile))
            {
                var lines = File.ReadAllLines(recentFile);
                foreach (var line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    // The full path goes into Tag for RecentFile_Click and into the tooltip; the
                    // header shows only the file name. Blank lines in the file produce no entry.
                    var item = new MenuItem
                    {
                        Header = Path.GetFileName(line),
                        Tag = line,
                        ToolTip = line
                    };
                    item.Click += RecentFile_Click;
                    MenuRecentProjects.Items.Add(item);
                }
            }
        }
        catch { /* Ignore load errors */ }

        if (MenuRecentProjects.Items.Count == 0)
        {
            MenuRecentProjects.Items.Add(new MenuItem { Header = "Empty", IsEnabled = false });
        }
    }

    /// <summary>
    /// An entry whose file no longer exists produces an error toast; the entry itself stays in the
    /// recent list.
    /// </summary>
    private void RecentFile_Click(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem item && item.Tag is string path)
        {
            if (File.Exists(path))
            {
                LoadProject(path);
            }
            else
            {
                ShowNotification($"File not found: {path}", true);
            }
        }
    }

    /// <summary>
    /// Builds the recent-list path under the user's roaming application data folder and creates the
    /// subfolder on each call. CreateDirectory does nothing when the folder already exists.
    /// </summary>
    private string GetRecentFilesPath()
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RalteFen");
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, "recent_projects.txt");
    }

    /// <summary>
    /// Moves path to the top of the recent list and keeps at most ten entries. Matching ignores
    /// case, so opening Project.uvp after PROJECT.UVP from the same folder leaves one entry. With
    /// ten entries and a new path, the list grows to eleven and the oldest, last line is dropped.
    /// </summary>
    private void AddToRecent(string path)
    {
        try
        {
            var recentFile = GetRecentFilesPath();
            var list = File.Exists(recentFile) ? File.ReadAllLines(recentFile).ToList() : new List<string>();

            // Remove if exists to bump to top
            list.RemoveAll(x => x.Equals(path, StringComparison.OrdinalIgnoreCase));
            list.Insert(0, path);

            // Keep max 10
            if (list.Count > 10) list = list.Take(10).ToList();

            // Any failure reading or writing the list is ignored, so an error only loses this
            // update to the recent list.
            File.WriteAllLines(recentFile, list);
        }
        catch { }
    }

    /// <summary>
    /// Opens the help web page in the default browser through the shell. UseShellExecute is needed
    /// because a URL is not an executable. Any failure is ignored.
    /// </summary>
    private void Help_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Launch default browser
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.lorrelin.co.uk/") { UseShellExecute = true });
        }
        catch { }
    }

    /// <summary>
    /// Duplicates the selected element with a JSON round trip, which yields a new object graph, so
    /// editing the copy leaves the source element untouched. The project file's options are used,
    /// so shared references within the element and NaN or Infinity values survive the round trip.
    /// </summary>
    private void CopyUValue_Click(object sender, RoutedEventArgs e)
    {
        if (LvUValues.SelectedItem is UValueInfo current)
        {
            try
            {
                // Deep copy by serialization
                var options = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    ReferenceHandler = ReferenceHandler.Preserve,
                    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
                };
                var json = JsonSerializer.Serialize(current, options);
                var copy = JsonSerializer.Deserialize<UValueInfo>(json, options);

                if (copy != null)
                {
                    // Only the name gets a suffix: "Wall 2" becomes "Wall 2 (Copy)", and copying
                    // that again gives "Wall 2 (Copy) (Copy)".
                    copy.Name += " (Copy)";
                    CurrentData.Instance.Uproj?.SAPUValues.Add(copy);
                    Projects.Add(copy);
                    // Selecting the copy opens its editor through SelectionChanged.
                    LvUValues.SelectedItem = copy;
                    LvUValues.ScrollIntoView(copy);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to copy: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        else
        {
            MessageBox.Show("Please select an item to copy.", "Copy", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// A cancelled or blank entry leaves the name unchanged, since ShowInputBox returns null on
    /// cancel. Items.Refresh regenerates the list rows so the new name shows.
    /// </summary>
    private void RenameUValue_Click(object sender, RoutedEventArgs e)
    {
        if (LvUValues.SelectedItem is UValueInfo current)
        {
            string newName = ShowInputBox("Rename U-Value", "Enter new name:", current.Name);
            if (!string.IsNullOrWhiteSpace(newName))
            {
                current.Name = newName;
                LvUValues.Items.Refresh();
                HeaderTitle.Text = newName; // Update header if it's the current
            }
        }
        else
        {
            MessageBox.Show("Please select an item to rename.", "Rename", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void DeleteUValue_Click(object sender, RoutedEventArgs e)
    {
        if (LvUValues.SelectedItem is UValueInfo current)
        {
            // Confirmation using Modern UI
            bool? result = ShowModernConfirm(
                "Delete U -Value Entry",
                $"Are you sure you want to delete '{current.Name}'?\nThis action cannot be undone.",
                "Delete",
                isWarningOnly: false
            );

            // Only an explicit true from the confirm dialog deletes; Cancel, or closing the
            // dialog, keeps the element.
            if (result == true)
            {
                // The element leaves both the bound list and the project, and then the home view
                // replaces its editor.
                Projects.Remove(current);
                // Also remove from CurrentData if loaded there
                CurrentData.Instance.Uproj?.SAPUValues.Remove(current);
                // As in New, nothing may refer to the deleted element, so the reports find no
                // selection.
                CurrentData.Instance.SelectedUinfo = null;
                NavigateToHome();
            }
        }
        else
        {
            // In warning mode the same dialog serves as a plain message with one OK button, and
            // its result is ignored.
            ShowModernConfirm("Selection Required", "Please select an item to delete.", "OK", isWarningOnly: true);
        }
    }

    /// <summary>
    /// Builds a modal dialog in code: a 60-unit icon column beside a column holding the title,
    /// message and buttons. In normal mode it shows Cancel and a red action button labelled with
    /// actionText, and returns true only for the action button. In warning mode it shows a single
    /// blue OK button. The result is whatever ShowDialog returns.
    /// </summary>
    private bool? ShowModernConfirm(string title, string message, string actionText, bool isWarningOnly = false)
    {
        Window window = new Window
        {
            Width = 480,
            SizeToContent = SizeToContent.Height,
            Title = title,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = this,
            ResizeMode = ResizeMode.NoResize,
            WindowStyle = WindowStyle.ToolWindow,
            Background = System.Windows.Media.Brushes.White,
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI")
        };

        System.Windows.Controls.Grid mainGrid = new System.Windows.Controls.Grid { Margin = new Thickness(24) };
        mainGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(60) });
        mainGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // Icon
        var icon = new System.Windows.Controls.TextBlock
        {
            Text = isWarningOnly ? "\uE7BA" : "\uE74D", // Warning vs Delete
            FontFamily = new System.Windows.Media.FontFamily("Segoe MDL2 Assets"),
            FontSize = 32,
            Foreground = isWarningOnly ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 120, 212)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(209, 52, 56)), // Blue vs Red
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // The icon and the content panel are placed by Grid.Column; both sit in the grid's single
        // default row.
        System.Windows.Controls.Grid.SetColumn(icon, 0);

        // Content
        var contentPanel = new System.Windows.Controls.StackPanel();
        System.Windows.Controls.Grid.SetColumn(contentPanel, 1);

        // Title and Message
        contentPanel.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = title,
            FontSize = 18,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 8),
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(32, 31, 30)) // System Text
        });
        contentPanel.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = message,
            FontSize = 14,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 101, 100)), // System Text Secondary
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 20
        });

        // Buttons
        StackPanel btnPanel = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new Thickness(0, 30, 0, 0)
        };

        // Helper
        System.Windows.Controls.Button CreateBtn(string text, System.Windows.Media.Brush bg, bool isWhite)
        {
            // Gives all of the dialog's buttons the same look. The left margin spaces each button
            // from the one before it in the right-aligned row.
            return new System.Windows.Controls.Button
            {
                Content = text,
                Width = 100,
                Height = 32,
                Cursor = System.Windows.Input.Cursors.Hand,
                Background = bg,
                Foreground = isWhite ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Black,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(12, 0, 0, 0),
                FontWeight = FontWeights.SemiBold
            };
        }

        if (!isWarningOnly)
        {
            // Cancel Button (Gray/White)
            var btnNo = CreateBtn("Cancel", new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(243, 243, 243)), false);
            // Each button sets DialogResult before closing, and that value is what ShowDialog
            // hands back to the caller.
            btnNo.Click += (s, e) => { window.DialogResult = false; window.Close(); };
            btnPanel.Children.Add(btnNo);

            // Delete Button (Red for Destructive)
            var btnYes = CreateBtn(actionText, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(209, 52, 56)), true);
            btnYes.Click += (s, e) => { window.DialogResult = true; window.Close(); };
            btnPanel.Children.Add(btnYes);
        }
        else
        {
            // OK Button (Blue for Standard)
            var btnOk = CreateBtn("OK", new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 120, 212)), true);
            btnOk.Click += (s, e) => { window.DialogResult = true; window.Close(); };
            btnPanel.Children.Add(btnOk);
        }

        // The button row is added only once it is complete. The window content is assigned last,
        // just before ShowDialog blocks until a button or the close box ends the dialog.
        contentPanel.Children.Add(btnPanel);
        mainGrid.Children.Add(icon);
        mainGrid.Children.Add(contentPanel);
        window.Content = mainGrid;

        return window.ShowDialog();
    }

    /// <summary>
    /// Writes an input report PDF for the selected element into a PDF subfolder of the user's
    /// Documents folder and opens it with the default viewer. The generator receives only the
    /// element type, not the element itself. The file name carries a timestamp accurate to the
    /// second.
    /// </summary>
    private void InputReport_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var selected = CurrentData.Instance.SelectedUinfo;
            if (selected == null)
            {
                MessageBox.Show("No calculation data selected", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Use the Input Report Generator
            var reportPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                     "RalteFen", "PDF",
                                                     $"Input_Report_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");

            // CreateDirectory creates every missing folder on the path and does nothing for
            // folders that already exist.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(reportPath));

            var generator = new PdfElementInputReportGenerator();
            generator.GenerateReport(selected.EntityType, reportPath);

            // Auto-open with system default viewer
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(reportPath) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Input report generation failed: {ex.Message}", "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void CalculationPrint_Click(object sender, RoutedEventArgs e)
    {
        PrintReport();
    }

    /// <summary>
    /// Recalculates the selected element's construction object, then hands it to the PDF generator
    /// together with its upper-cased type name, such as WALL or BASEMENT, and opens the result.
    /// Returns false after a message box when nothing is selected, when the object for the
    /// element's type is null, or on any exception. Returns true once the viewer has been started.
    /// </summary>
    private bool PrintReport()
    {
        try
        {
            var current = CurrentData.Instance.SelectedUinfo;
            if (current == null)
            {
                MessageBox.Show("No calculation data selected", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Get the calculation object
            Classes.BaseCalculation calcObject = null;

            // Walls and roofs recalculate through RequestCalculation and the other types through
            // CalculationUValue, so the report reflects the current inputs and not just the last
            // value the editor stored.
            switch (current.EntityType)
            {
                case UValueInfo.EntityTypes.Wall:
                    current.Wall?.RequestCalculation();
                    calcObject = current.Wall;
                    break;
                case UValueInfo.EntityTypes.Floor:
                    current.Floor?.CalculationUValue();
                    calcObject = current.Floor;
                    break;
                case UValueInfo.EntityTypes.Roof:
                    current.Roof?.RequestCalculation();
                    calcObject = current.Roof;
                    break;
                case UValueInfo.EntityTypes.Window:
                    // For windows, a Type string naming one of the four frame kinds is first
                    // copied into Window.FrameType; any other Type leaves FrameType unchanged.
                    if (IsFrameType(current.Type))
                    {
                        SetWindowFrameType(current);
                    }
                    current.Window?.CalculationUValue();
                    calcObject = current.Window;
                    break;
                case UValueInfo.EntityTypes.Basement:
                    current.Basement?.CalculationUValue();
                    calcObject = current.Basement;
                    break;
            }

            // Reached for an element type with no case above, or when the object for its type is
            // null.
            if (calcObject == null)
            {
                MessageBox.Show("Calculation failed or entity not found", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Generate calculation report
            var reportPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                     "RalteFen", "PDF",
                                                     $"UValue_Report_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");

            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(reportPath));

            var pdfGenerator = new PdfReportGenerator();
            pdfGenerator.GenerateReport(calcObject, current.EntityType.ToString().ToUpper(), reportPath);

            // Auto-open with system default viewer
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(reportPath) { UseShellExecute = true });

            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Report generation failed: {ex.Message}", "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    /// <summary>
    /// Maps the four exact, case-sensitive frame labels onto UWindow.FrameTypes. A label in
    /// different casing, such as "wooden frame", matches no case and changes nothing.
    /// </summary>
    private void SetWindowFrameType(UValueInfo current)
    {
        switch (current.Type)
        {
            case "Wooden Frame":
                current.Window.FrameType = UWindow.FrameTypes.WoodenFrame;
                break;
            case "Aluminium Frame":
                current.Window.FrameType = UWindow.FrameTypes.AluminiumFrame;
                break;
            case "Steel Frame":
                current.Window.FrameType = UWindow.FrameTypes.SteelFrame;
                break;
            case "Plastic Frame":
                current.Window.FrameType = UWindow.FrameTypes.PlasticFrame;
                break;
        }
    }

    /// <summary>
    /// Accepts the same four labels that SetWindowFrameType maps, compared exactly; null returns
    /// false.
    /// </summary>
    private bool IsFrameType(string type)
    {
        return type == "Aluminium Frame" ||
               type == "Wooden Frame" ||
               type == "Plastic Frame" ||
               type == "Steel Frame";
    }



    // --- Helpers ---

    private void Rename_Click(object sender, RoutedEventArgs e)
    {
        // Unlike RenameUValue_Click, this rename accepts whitespace-only names because it tests
        // IsNullOrEmpty. It does not refresh the list items, and it updates the header only when
        // the renamed element is the globally selected one.
        if (LvUValues.SelectedItem is UValueInfo current)
        {
            string newName = ShowInputBox("Rename Calculation", "Enter new name:", current.Name);
            if (!string.IsNullOrEmpty(newName))
            {
                current.Name = newName;
                if (CurrentData.Instance.SelectedUinfo == current)
                    HeaderTitle.Text = newName;
            }
        }
    }

    private void MoveUp_Click(object sender, RoutedEventArgs e)
    {
        if (LvUValues.SelectedItem is UValueInfo current)
        {
            // Moves the selected element up one place; the first element stays where it is. After
            // the move, the project's list is replaced by a copy of Projects, so [A, B, C] with C
            // selected becomes [A, C, B] in both.
            int index = Projects.IndexOf(current);
            if (index > 0)
            {
                Projects.Move(index, index - 1);
                // The saved project keeps the order of the list.
                if (CurrentData.Instance.Uproj != null) CurrentData.Instance.Uproj.SAPUValues = Projects.ToList();
                // Re-scroll if needed, though selection stays same
                LvUValues.ScrollIntoView(current);
            }
        }
    }

    private void MoveDown_Click(object sender, RoutedEventArgs e)
    {
        if (LvUValues.SelectedItem is UValueInfo current)
        {
            // The last element stays where it is; any other element swaps with the next one, and
            // the project's list is rebuilt the same way as in MoveUp_Click.
            int index = Projects.IndexOf(current);
            if (index < Projects.Count - 1)
            {
                Projects.Move(index, index + 1);
                if (CurrentData.Instance.Uproj != null) CurrentData.Instance.Uproj.SAPUValues = Projects.ToList();
                LvUValues.ScrollIntoView(current);
            }
        }
    }

    /// <summary>
    /// Shows a modal text prompt prefilled with defaultText. Returns the edited text on Confirm, or
    /// null on Cancel or if the dialog is closed any other way. Enter triggers Confirm through
    /// IsDefault, and Escape triggers Cancel through IsCancel.
    /// </summary>
    private string ShowInputBox(string title, string prompt, string defaultText)
    {
        // Modern Colors
        System.Windows.Media.SolidColorBrush accentBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 120, 212)); // Windows Blue
        System.Windows.Media.SolidColorBrush cancelBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(209, 52, 56)); // Windows Red

        // Local factory that gives both buttons the same size and a hover fade to 0.8 opacity.
        Func<string, System.Windows.Media.Brush, bool, System.Windows.Controls.Button> CreateStyledButton = (content, backColor, isWhiteText) =>
        {
            var btn = new System.Windows.Controls.Button
            {
                Content = content,
                Width = 95,
                Height = 32,
                Cursor = System.Windows.Input.Cursors.Hand,
                Background = backColor,
                Foreground = isWhiteText ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Black,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(10, 0, 0, 0),
                FontWeight = FontWeights.SemiBold
            };

            // Hover Effect
            btn.MouseEnter += (s, e) => btn.Opacity = 0.8;
            btn.MouseLeave += (s, e) => btn.Opacity = 1.0;

            return btn;
        };

        // The window has a fixed 420 by 210 size with resizing turned off; a long prompt wraps
        // within it.
        Window window = new Window
        {
            Width = 420,
            Height = 210,
            Title = title,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = this,
            ResizeMode = ResizeMode.NoResize,
            WindowStyle = WindowStyle.ToolWindow,
            Background = System.Windows.Media.Brushes.White,
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI")
        };

        StackPanel panel = new StackPanel { Margin = new Thickness(24) };

        panel.Children.Add(new TextBlock
        {
            Text = prompt,
            FontSize = 14,
            Margin = new Thickness(0, 0, 0, 12),
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(32, 31, 30)),
            TextWrapping = TextWrapping.Wrap
        });

        System.Windows.Controls.TextBox txt = new System.Windows.Controls.TextBox
        {
            Text = defaultText,
            Padding = new Thickness(8, 6, 8, 6),
            FontSize = 14,
            BorderThickness = new Thickness(1),
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(138, 136, 134))
        };
        panel.Children.Add(txt);

        StackPanel btnPanel = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new Thickness(0, 24, 0, 0)
        };

        // Cancel (Red)
        var btnCancel = CreateStyledButton("Cancel", cancelBrush, true); // White text on red
        btnCancel.IsCancel = true;

        // OK (Blue/Accent)
        var btnOk = CreateStyledButton("Confirm", accentBrush, true); // White text on Blue
        btnOk.IsDefault = true;

        // Events
        btnOk.Click += (s, e) => { window.DialogResult = true; window.Close(); };
        btnCancel.Click += (s, e) => { window.DialogResult = false; window.Close(); };

        btnPanel.Children.Add(btnCancel);
        btnPanel.Children.Add(btnOk);
        panel.Children.Add(btnPanel);

        window.Content = panel;
        // Focus and select-all wait for ContentRendered, when the text box is on screen, so the
        // user can type over the old name at once.
        window.ContentRendered += (s, e) => { txt.Focus(); txt.SelectAll(); };

        if (window.ShowDialog() == true)
        {
            return txt.Text;
        }
        return null;
    }

    /// <summary>
    /// Shows a toast, red for errors and green otherwise, and hides it three seconds after the
    /// latest call. The timer is restarted on every call, so a second message arriving within three
    /// seconds gets its own full display time.
    /// </summary>
    private void ShowNotification(string message, bool isError = false)
    {
        NotificationText.Text = message;
        NotificationToast.Background = isError
            ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#E74C3C"))
            : new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#2ECC71"));

        // Show
        NotificationToast.Visibility = Visibility.Visible;

        // Auto-hide timer
        if (_notificationTimer == null)
        {
            // The timer is created once, on first use, and then reused. Its Tick stops it after
            // hiding the toast, so it fires only once per message.
            _notificationTimer = new System.Windows.Threading.DispatcherTimer();
            _notificationTimer.Interval = TimeSpan.FromSeconds(3);
            _notificationTimer.Tick += (s, e) =>
            {
                NotificationToast.Visibility = Visibility.Collapsed;
                _notificationTimer.Stop();
            };
        }
        _notificationTimer.Stop();
        _notificationTimer.Start();
    }

    /// <summary>
    /// Generates the user guide PDF under a fixed file name in the same Documents PDF folder the
    /// reports use, then opens it. A failure shows a message box and no success toast.
    /// </summary>
    private void GenerateUserGuide_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var fileName = "User_Guide.pdf";
            var outputPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RalteFen", "PDF", fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(outputPath));

            var generator = new Report.UserGuideGenerator();
            generator.GenerateGuide(outputPath);

            // Auto-open with system default viewer
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(outputPath) { UseShellExecute = true });

            ShowNotification("User Guide generated successfully!");
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Failed to generate User Guide: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
