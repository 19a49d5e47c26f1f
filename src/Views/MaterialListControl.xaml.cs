/*
 * Shows the shared material catalogue as either a flat sortable list or a grouped tree, and lets
 * the user search it, drag an entry out or double-click it. LoadMaterials fills both views from
 * CurrentData.Instance's cache when it has materials, otherwise from the MasterMaterials.el file,
 * and writes the results back to that cache. A search replaces the flat list's source and rebuilds
 * the tree from the same filtered subset, while sorting reorders whatever the flat list currently
 * shows. Both views share one drag start point, put the chosen MaterialElement on the drag data
 * under its type, and report double-clicks through MaterialDoubleClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using UValueCalculator.Classes;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Data;
using System.IO;


namespace UValueCalculator.Views
{
    public partial class MaterialListControl : UserControl
    {
        /// <summary>
        /// The control only raises this from the detach button and does nothing else when
        /// detaching.
        /// </summary>
        public event EventHandler DetachRequested;
        /// <summary>
        /// Raised with the material under a double-click in either the flat list or the tree.
        /// </summary>
        public event EventHandler<MaterialElement> MaterialDoubleClicked;

        /// <summary>
        /// Write-only: true hides the detach button and false shows it; the null check covers calls
        /// made before the button exists.
        /// </summary>
        public bool IsDetached { set { if (BtnDetach != null) BtnDetach.Visibility = value ? Visibility.Collapsed : Visibility.Visible; } }

        /// <summary>
        /// Mouse-down position in root coordinates, shared by both views and compared on mouse move
        /// to detect a drag.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Full unfiltered list; every search filters from this, so narrowing a search never loses
        /// entries.
        /// </summary>
        private List<MaterialElement> _allMaterials = new List<MaterialElement>();
        private ObservableCollection<MaterialNode> _groupedMaterials = new ObservableCollection<MaterialNode>();

        #region Sorting

        /// <summary>
        /// Header and direction of the last sort, used to flip the direction when the same header
        /// is clicked again.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        #endregion

        public MaterialListControl()
        {
            InitializeComponent();
            this.Loaded += MaterialListControl_Loaded;
        }

        /// <summary>
        /// Loaded can fire more than once; loading only while the list is empty stops later firings
        /// from reloading and resetting a search.
        /// </summary>
        private void MaterialListControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_allMaterials.Count == 0)
                LoadMaterials();
        }

        /// <summary>
        /// Cache first: cached materials are reused as the same list object, and a missing grouped
        /// cache is built once and stored. Otherwise the file under the application's Material
        /// folder is parsed and both results are cached; if that file is absent nothing changes and
        /// both views keep their previous sources.
        /// </summary>
        public void LoadMaterials()
        {
            if (CurrentData.Instance.CachedMaterials != null && CurrentData.Instance.CachedMaterials.Count > 0)
            {
                _allMaterials = CurrentData.Instance.CachedMaterials;
                LvMasterList.ItemsSource = _allMaterials;
                if (CurrentData.Instance.CachedGroupedMaterials != null && CurrentData.Instance.CachedGroupedMaterials.Count > 0)
                {
                    _groupedMaterials = CurrentData.Instance.CachedGroupedMaterials;
                    TvMasterList.ItemsSource = _groupedMaterials;
                }
                else
                {
                    _groupedMaterials = MaterialLoader.BuildGroupedMaterials(_allMaterials);
                    CurrentData.Instance.CachedGroupedMaterials = _groupedMaterials;
                    TvMasterList.ItemsSource = _groupedMaterials;
                }
                return;
            }

            string path = System.IO.Path.Combine(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Material"), "MasterMaterials.el");
            if (System.IO.File.Exists(path))
            {
                _allMaterials = MaterialLoader.LoadMaterials(path);
                CurrentData.Instance.CachedMaterials = _allMaterials;
                LvMasterList.ItemsSource = _allMaterials;
                _groupedMaterials = MaterialLoader.BuildGroupedMaterials(_allMaterials);
                CurrentData.Instance.CachedGroupedMaterials = _groupedMaterials;
                TvMasterList.ItemsSource = _groupedMaterials;
            }
        }

        /// <summary>
        /// Rebuilds the tree from the given subset without touching the shared cache, so a filtered
        /// grouping never replaces the cached full one.
        /// </summary>
        private void BuildGroupedMaterials(List<MaterialElement> materials)
        {
            _groupedMaterials = MaterialLoader.BuildGroupedMaterials(materials);
            TvMasterList.ItemsSource = _groupedMaterials;
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterMaterials(TxtSearch.Text);
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            TxtSearch.Text = string.Empty;
            FilterMaterials(string.Empty);
        }

        /// <summary>
        /// Case-insensitive substring match on Description, ElementName and ElementType, where a
        /// null field simply doesn't match. A blank or whitespace term restores the full list and
        /// regroups the tree from it.
        /// </summary>
        private void FilterMaterials(string term)
        {
            if (string.IsNullOrWhiteSpace(term))
            {
                LvMasterList.ItemsSource = _allMaterials;
                BuildGroupedMaterials(_allMaterials);
                return;
            }

            // For example the term "Brick" becomes "brick" and matches an ElementName of "Facing
            // Brick".
            term = term.ToLower();
            var filtered = _allMaterials.Where(m =>
                (m.Description?.ToLower().Contains(term) == true) ||
                (m.ElementName?.ToLower().Contains(term) == true) ||
                (m.ElementType?.ToLower().Contains(term) == true)).ToList();

            LvMasterList.ItemsSource = filtered;
            BuildGroupedMaterials(filtered);
        }

        /// <summary>
        /// Shows exactly one of the two views; the null checks cover the handler running before the
        /// named lists are created.
        /// </summary>
        private void ChkGroupMaterials_Changed(object sender, RoutedEventArgs e)
        {
            bool isGrouped = ChkGroupMaterials.IsChecked == true;
            if (LvMasterList != null)
                LvMasterList.Visibility = isGrouped ? Visibility.Collapsed : Visibility.Visible;
            if (TvMasterList != null)
                TvMasterList.Visibility = isGrouped ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnDetach_Click(object sender, RoutedEventArgs e)
        {
            DetachRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ChkShowAll_Changed(object sender, RoutedEventArgs e)
        {
            UpdateColumns();
        }

        /// <summary>
        /// Columns from index 2 onward are collapsed to width 0 unless Show All is ticked, when
        /// they get 80 and column 3 then gets 200; the first two columns are left alone.
        /// </summary>
        private void UpdateColumns()
        {
            if (LvMasterList.View is GridView gridView)
            {
                bool showAll = ChkShowAll.IsChecked == true;

                for (int i = 2; i < gridView.Columns.Count; i++)
                {
                    gridView.Columns[i].Width = showAll ? 80 : 0;
                }

                // Restore Type column width if showing all
                if (showAll)
                {
                    gridView.Columns[3].Width = 200;
                }

                // Re-calculate Name column to fill space
                AdjustNameColumnWidth();
            }
        }

        private void LvMasterList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustNameColumnWidth();
        }

        /// <summary>
        /// Applies only in the compact layout: column 0 takes the list's width minus column 1, the
        /// scrollbar and a 10-unit margin. With a 500 wide list, a 120 wide column 1 and a 17 wide
        /// scrollbar, column 0 becomes 353; a result of 100 or less leaves its width unchanged.
        /// </summary>
        private void AdjustNameColumnWidth()
        {
            if (ChkShowAll.IsChecked == true) return;

            if (LvMasterList.View is GridView gridView && gridView.Columns.Count > 0)
            {
                double totalWidth = LvMasterList.ActualWidth;
                double otherColumnsWidth = gridView.Columns[1].ActualWidth + SystemParameters.VerticalScrollBarWidth + 10;

                double nameWidth = totalWidth - otherColumnsWidth;
                if (nameWidth > 100)
                {
                    gridView.Columns[0].Width = nameWidth;
                }
            }
        }

        private void LvMasterList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(null);
        }

        /// <summary>
        /// A drag starts only once the pointer has moved beyond the system drag threshold on either
        /// axis with the left button held, so plain clicks still select.
        /// </summary>
        private void LvMasterList_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(null);
                if (Math.Abs(position.X - _dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - _dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    var lv = sender as ListView;
                    // The event source is usually an element inside the row, so walk up to its
                    // ListViewItem; presses on empty space or headers find none and start no drag.
                    var item = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                    if (item != null)
                    {
                        var material = lv.ItemContainerGenerator.ItemFromContainer(item) as MaterialElement;
                        if (material != null)
                        {
                            DataObject dragData = new DataObject(typeof(MaterialElement), material);
                            // DoDragDrop blocks until the drop ends; Copy leaves the item in this
                            // list.
                            DragDrop.DoDragDrop(lv, dragData, DragDropEffects.Copy);
                        }
                    }
                }
            }
        }

        private void LvMasterList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (LvMasterList.SelectedItem is MaterialElement m)
            {
                MaterialDoubleClicked?.Invoke(this, m);
            }
        }

        private void TvMasterList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(null);
        }

        private void TvMasterList_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(null);
                if (Math.Abs(position.X - _dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - _dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    var tv = sender as TreeView;
                    var item = FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);
                    if (item != null)
                    {
                        // Only leaf nodes carrying a material are draggable; group nodes are
                        // ignored.
                        var node = item.DataContext as MaterialNode;
                        if (node != null && node.IsElement && node.Material != null)
                        {
                            DataObject dragData = new DataObject(typeof(MaterialElement), node.Material);
                            DragDrop.DoDragDrop(tv, dragData, DragDropEffects.Copy);
                        }
                    }
                }
            }
        }

        private void TvMasterList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Group nodes are skipped here too, so double-clicking a group raises nothing.
            if (TvMasterList.SelectedItem is MaterialNode node && node.IsElement && node.Material != null)
            {
                MaterialDoubleClicked?.Invoke(this, node.Material);
            }
        }

        /// <summary>
        /// A new header sorts ascending and clicking the same header again flips the direction. The
        /// sort key is the column's binding path, or the header text for columns without a
        /// DisplayMemberBinding.
        /// </summary>
        private void LvMasterList_ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                string header = (headerClicked.Column.DisplayMemberBinding as Binding)?.Path.Path ?? headerClicked.Content as string;
                Sort(header, direction);

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }

        /// <summary>
        /// Sorts only when the flat list's source is a List of MaterialElement, which both loading
        /// and filtering produce, and replaces it with a new sorted list. The key is read by
        /// reflection from the property named sortBy; if MaterialElement has no such property,
        /// ElementName is used instead. The order lasts until the next search or clear resets the
        /// source.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            if (string.IsNullOrEmpty(sortBy)) return;

            var shownMaterials = LvMasterList.ItemsSource as List<MaterialElement>;
            if (shownMaterials == null) return;

            Func<MaterialElement, object> sortKeySelector = m =>
            {
                var prop = typeof(MaterialElement).GetProperty(sortBy);
                return prop != null ? prop.GetValue(m) : m.ElementName;
            };

            if (direction == ListSortDirection.Ascending)
                LvMasterList.ItemsSource = shownMaterials.OrderBy(sortKeySelector).ToList();
            else
                LvMasterList.ItemsSource = shownMaterials.OrderByDescending(sortKeySelector).ToList();
        }

        /// <summary>
        /// Walks visual parents starting at current itself and returns the first T, or null once
        /// past the root.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T) return (T)current;
                current = System.Windows.Media.VisualTreeHelper.GetParent(current);
            } while (current != null);
            return null;
        }
    }
}
