/*
 * Backs a floor U-value editor. It holds a UFloor and keeps its layer list in a set shape: an
 * internal surface layer first and, for most floor types, an external surface layer last. It also
 * decides which input sections and layer panels show for the chosen floor type, validates the
 * inputs and runs the floor's own calculation. Floor property changes are validated and then
 * queued on a debouncer, while element edits and structural list changes calculate at once. The
 * shared _isApplyingDefaults flag makes every handler ignore changes while batches of defaults or
 * surface-layer corrections are written. Turning on IsBreTestMode, or changing type while it is
 * on, replaces inputs and layers with a fixed preset for that type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using UValueCalculator.Classes;
using UValueCalculator.Helpers;
using UValueCalculator.Views;
using FloorTypes = UValueCalculator.Classes.UFloor.FloorTypes;

namespace UValueCalculator.ViewModels
{
    /// <summary>
    /// Implements INotifyDataErrorInfo through a dictionary of messages per property, which
    /// ValidateAll rebuilds whole. It also raises change notices for every state that the view
    /// shows.
    /// </summary>
    public class FloorViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// Maps a property name to its current messages. A key exists only while that property has
        /// at least one error, so HasErrors is simply whether any key exists.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        /// <summary>
        /// While true, Floor_PropertyChanged, Elements_ListChanged, Element_PropertyChanged and
        /// Calculate return at once, so a batch of writes does not start one calculation per write.
        /// ApplyBreDefaults and the Rse correction in UpdateFixedLayers set it.
        /// </summary>
        private bool _isApplyingDefaults;

        private UFloor _floor;
        public UFloor Floor
        {
            get => _floor;
            // Handlers are removed from the old floor, its list and each of its elements before
            // the field changes, so edits to a floor that is no longer shown do not reach this
            // view model.
            set
            {
                if (_floor != value)
                {
                    if (_floor != null)
                    {
                        _floor.PropertyChanged -= Floor_PropertyChanged;
                        if (_floor.Elements != null)
                        {
                            _floor.Elements.ListChanged -= Elements_ListChanged;
                            foreach (var el in _floor.Elements)
                            {
                                el.PropertyChanged -= Element_PropertyChanged;
                            }
                        }
                    }
                    _floor = value;
                    OnPropertyChanged(nameof(Floor));

                    // The new floor's events and elements are subscribed only after the field is
                    // set, because both helpers read _floor.
                    if (_floor != null)
                    {
                        SubscribeToFloorEvents();
                        InitializeElementsSubscription();
                    }
                    // Visibility flags and error state are rebuilt for the new floor's type and
                    // values.
                    UpdateVisibilityProperties();
                    ValidateAll();
                }
            }
        }

        public bool IsSuspendedFloor
        {
            get => _isSuspendedFloor;
            set { if (_isSuspendedFloor != value) { _isSuspendedFloor = value; OnPropertyChanged(nameof(IsSuspendedFloor)); } }
        }
        private bool _isSuspendedFloor;

        public bool IsExposedFloor
        {
            get => _isExposedFloor;
            set { if (_isExposedFloor != value) { _isExposedFloor = value; OnPropertyChanged(nameof(IsExposedFloor)); } }
        }
        private bool _isExposedFloor;

        /// <summary>
        /// Each of these flags notifies only on a real change of value. UpdateVisibilityProperties
        /// is the only code here that writes them.
        /// </summary>
        public bool IsGeometryVisible
        {
            get => _isGeometryVisible;
            set { if (_isGeometryVisible != value) { _isGeometryVisible = value; OnPropertyChanged(nameof(IsGeometryVisible)); } }
        }
        private bool _isGeometryVisible;

        public bool IsEdgeInsulationVisible
        {
            get => _isEdgeInsulationVisible;
            set { if (_isEdgeInsulationVisible != value) { _isEdgeInsulationVisible = value; OnPropertyChanged(nameof(IsEdgeInsulationVisible)); } }
        }
        private bool _isEdgeInsulationVisible;

        public bool IsTemperaturesVisible
        {
            get => _isTemperaturesVisible;
            set { if (_isTemperaturesVisible != value) { _isTemperaturesVisible = value; OnPropertyChanged(nameof(IsTemperaturesVisible)); } }
        }
        private bool _isTemperaturesVisible;

        public bool IsUnderfloorVisible
        {
            get => _isUnderfloorVisible;
            set { if (_isUnderfloorVisible != value) { _isUnderfloorVisible = value; OnPropertyChanged(nameof(IsUnderfloorVisible)); } }
        }
        private bool _isUnderfloorVisible;

        public bool IsJoistOffGroundVisible
        {
            get => _isJoistOffGroundVisible;
            set { if (_isJoistOffGroundVisible != value) { _isJoistOffGroundVisible = value; OnPropertyChanged(nameof(IsJoistOffGroundVisible)); } }
        }
        private bool _isJoistOffGroundVisible;

        public bool IsFloorDeckVisible
        {
            get => _isFloorDeckVisible;
            set { if (_isFloorDeckVisible != value) { _isFloorDeckVisible = value; OnPropertyChanged(nameof(IsFloorDeckVisible)); } }
        }
        private bool _isFloorDeckVisible;

        /// <summary>
        /// Unlike the other flags, this one returns to true on every refresh. It is switched off
        /// only for the steel joist type with insulation above only.
        /// </summary>
        public bool IsJoistDimensionsEnabled
        {
            get => _isJoistDimensionsEnabled;
            set { if (_isJoistDimensionsEnabled != value) { _isJoistDimensionsEnabled = value; OnPropertyChanged(nameof(IsJoistDimensionsEnabled)); } }
        }
        private bool _isJoistDimensionsEnabled;

        public bool IsFixingDetailVisible
        {
            get => _isFixingDetailVisible;
            set { if (_isFixingDetailVisible != value) { _isFixingDetailVisible = value; OnPropertyChanged(nameof(IsFixingDetailVisible)); } }
        }
        private bool _isFixingDetailVisible;

        /// <summary>
        /// Computed on each read from the selected layer and the type-level IsFixingDetailVisible
        /// flag, so it has no field. SelectedLayer and UpdateVisibilityProperties raise its change
        /// notice by name.
        /// </summary>
        public bool IsFixingDetailsVisible
        {
            get
            {
                if (SelectedLayer == null) return false;
                string layerName = SelectedLayer.Name ?? "";
                // Surface resistance layers are recognised here by category, while IsFixedLayer
                // recognises them by name.
                bool isFixedSurfaceLayer = string.Equals(SelectedLayer.Category, "ESA", StringComparison.OrdinalIgnoreCase) ||
                                           string.Equals(SelectedLayer.Category, "ISA", StringComparison.OrdinalIgnoreCase);

                // Air and cavity layers get the air gap panel instead. The match is a
                // case-insensitive substring, so any name containing either word counts.
                bool isAirLayer = layerName.Contains("Air", StringComparison.OrdinalIgnoreCase) ||
                                  layerName.Contains("Cavity", StringComparison.OrdinalIgnoreCase);

                if (isFixedSurfaceLayer || isAirLayer) return false;

                // When the floor type has no fixing section, a layer still shows fixing details if
                // its conductivity is below 0.1. An insulation layer at 0.04 qualifies; a screed
                // at 1.15 does not.
                if (IsFixingDetailVisible) return true;
                return SelectedLayer.ThermalConductivity < 0.1;
            }
        }

        /// <summary>
        /// Uses the same name test that IsFixingDetailsVisible rejects on, so a layer never shows
        /// both panels at once.
        /// </summary>
        public bool IsAirGapDetailsVisible
        {
            get
            {
                if (SelectedLayer == null) return false;
                string layerName = SelectedLayer.Name ?? "";

                return layerName.Contains("Air", StringComparison.OrdinalIgnoreCase) ||
                       layerName.Contains("Cavity", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Every flag is first reset to its default and then switched on per floor type, so
        /// sections from a previous type never linger. InternalIntermediateFloor, and any type
        /// without a case, keeps all sections hidden.
        /// </summary>
        private void UpdateVisibilityProperties()
        {
            if (Floor == null) return;

            FloorTypes type = Floor.FloorType;
            string typeName = type.ToString();

            IsGeometryVisible = false;
            IsEdgeInsulationVisible = false;
            IsTemperaturesVisible = false;
            IsUnderfloorVisible = false;
            IsJoistOffGroundVisible = false;
            IsFixingDetailVisible = false;
            IsFloorDeckVisible = false;
            IsJoistDimensionsEnabled = true;

            switch (type)
            {
                case FloorTypes.SlabOnGroundFloor:
                    IsGeometryVisible = true;
                    IsEdgeInsulationVisible = true;
                    break;

                case FloorTypes.SuspendedTimberFloor:
                case FloorTypes.SuspendedBeamAndBlockFloor:
                case FloorTypes.SuspendedConcreteBeamFloor:
                case FloorTypes.SuspendedPrecastConcretePlanks:
                case FloorTypes.SuspendedCompositeSteelAndConcrete:
                case FloorTypes.OtherGroundFloorType:
                    IsGeometryVisible = true;
                    IsEdgeInsulationVisible = true;
                    IsTemperaturesVisible = true;
                    IsUnderfloorVisible = true;
                    break;

                case FloorTypes.SuspendedNumericalValueForFloorDeck:
                    IsGeometryVisible = true;
                    IsEdgeInsulationVisible = true;
                    IsTemperaturesVisible = true;
                    IsUnderfloorVisible = true;
                    IsFloorDeckVisible = true;
                    break;

                case FloorTypes.SuspendedSteelJoistsInsulationBetween:
                    IsJoistOffGroundVisible = true;
                    IsFixingDetailVisible = true;
                    IsJoistDimensionsEnabled = true;
                    // For both steel joist types, geometry and underfloor inputs appear only when
                    // SuspenedSteelJoistHeldOn is true. Floor_PropertyChanged reruns this method
                    // when either held-on flag changes.
                    if (Floor.SuspenedSteelJoistHeldOn)
                    {
                        IsGeometryVisible = true;
                        IsUnderfloorVisible = true;
                    }
                    break;

                case FloorTypes.SuspendedSteelJoistsInsulationAboveOnly:
                    IsFixingDetailVisible = true;
                    IsJoistOffGroundVisible = true;
                    IsJoistDimensionsEnabled = false;
                    if (Floor.SuspenedSteelJoistHeldOn)
                    {
                        IsGeometryVisible = true;
                        IsUnderfloorVisible = true;
                    }
                    break;

                case FloorTypes.ExposedFloor:
                    IsFixingDetailVisible = true;
                    break;

                case FloorTypes.InternalIntermediateFloor:
                    break;
            }
            // The selected layer's fixing panel follows the type's fixing section.
            OnPropertyChanged(nameof(IsFixingDetailsVisible));
        }

        /// <summary>
        /// Lists every value of the enum, in declaration order, for the type picker.
        /// </summary>
        public IEnumerable<FloorTypes> FloorTypesList => Enum.GetValues(typeof(FloorTypes)).Cast<FloorTypes>();

        /// <summary>
        /// This list and FloorDeckDetailFloorTypeList build a new array on each read, while the
        /// three lists below are created once per view model.
        /// </summary>
        public IEnumerable<string> GroundTypesList => new[] { "Clay/Silt", "Sand/Gravel", "Rock", "User Defined" };

        public IEnumerable<string> FloorDeckDetailFloorTypeList => new[] { "Chipboard", "OSB", "Plywood", "Softwood", "Concrete", "Screed" };

        public List<string> AirOrientationList { get; } = new List<string> { "Horizontal", "Vertical" };
        public List<string> AirVentilationList { get; } = new List<string> { "Unventilated", "Slightly Ventilated", "Well Ventilated" };
        public List<string> EmissivityPresetsList { get; } = new List<string> { "0.90", "0.80", "0.60", "0.20", "0.10", "0.05" };

        /// <summary>
        /// The move and delete commands are paired with Can methods that keep the fixed surface
        /// layers in place. SelectedLayer asks CommandManager to re-query them whenever the
        /// selection changes.
        /// </summary>
        public ICommand CalculateCommand { get; }
        public ICommand MoveLayerUpCommand { get; }
        public ICommand MoveLayerDownCommand { get; }
        public ICommand DeleteLayerCommand { get; }
        public ICommand AddAirLayerCommand { get; }
        public ICommand AddLayerCommand { get; }
        public ICommand SelectMaterialCommand { get; }
        public ICommand SelectHorizontalEdgeInsulationCommand { get; }
        public ICommand SelectVerticalEdgeInsulationCommand { get; }

        /// <summary>
        /// Without a floor argument, a new floor is created as a slab on ground; a given floor
        /// keeps its own type. The field is set directly rather than through Floor, so
        /// subscriptions are made explicitly below.
        /// </summary>
        public FloorViewModel(UFloor floor = null)
        {
            _floor = floor ?? new UFloor();
            if (floor == null)
            {
                _floor.FloorType = FloorTypes.SlabOnGroundFloor;
            }

            // The selected UValueInfo entry, when there is one, gets the display label for this
            // floor type.
            UValueInfo uinfo = CurrentData.Instance?.SelectedUinfo;
            if (uinfo != null)
            {
                uinfo.Type = GetFloorTypeString(_floor.FloorType);
            }

            // An element list is guaranteed before any subscription or surface-layer work, all of
            // which read Elements.
            if (_floor.Elements == null)
            {
                _floor.Elements = new BindingList<UElement>();
            }

            CalculateCommand = new RelayCommand(Calculate, null);
            MoveLayerUpCommand = new RelayCommand(MoveLayerUp, CanMoveLayerUp);
            MoveLayerDownCommand = new RelayCommand(MoveLayerDown, CanMoveLayerDown);
            DeleteLayerCommand = new RelayCommand(DeleteLayer, CanDeleteLayer);
            AddAirLayerCommand = new RelayCommand(AddAirLayer, null);
            AddLayerCommand = new RelayCommand(AddLayer, null);
            SelectMaterialCommand = new RelayCommand(SelectMaterial, null);
            SelectHorizontalEdgeInsulationCommand = new RelayCommand(SelectHorizontalEdgeInsulation, null);
            SelectVerticalEdgeInsulationCommand = new RelayCommand(SelectVerticalEdgeInsulation, null);

            // Subscribing before UpdateFixedLayers lets the Reset it raises reach
            // Elements_ListChanged. UpdateFixedLayers also ends with a calculation, so the floor
            // has results before visibility and errors are set.
            InitializeElementsSubscription();
            SubscribeToFloorEvents();
            UpdateFixedLayers();
            UpdateVisibilityProperties();
            ValidateAll();
        }

        /// <summary>
        /// Both edge-insulation commands open the insulation picker. Only a confirmed (true) result
        /// copies its conductivity into the horizontal or vertical edge lambda; cancelling leaves
        /// the floor unchanged.
        /// </summary>
        private void SelectHorizontalEdgeInsulation(object parameter)
        {
            InsulationMaterialWindow dialog = new InsulationMaterialWindow();
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                Floor.EdgeInsulation_Horizontal_Lambda = dialog.SelectedLambda;
            }
        }

        private void SelectVerticalEdgeInsulation(object parameter)
        {
            InsulationMaterialWindow dialog = new InsulationMaterialWindow();
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                Floor.EdgeInsulation_Vertical_Lambda = dialog.SelectedLambda;
            }
        }

        private UElement _selectedLayer;
        public UElement SelectedLayer
        {
            get => _selectedLayer;
            set
            {
                // The handler is detached from the old layer and attached to the new one. Removing
                // it first keeps a single handler when the same layer is assigned again, as
                // MoveLayerUp and MoveLayerDown do.
                if (_selectedLayer != null)
                {
                    _selectedLayer.PropertyChanged -= SelectedLayer_PropertyChanged;
                }

                _selectedLayer = value;

                if (_selectedLayer != null)
                {
                    _selectedLayer.PropertyChanged -= SelectedLayer_PropertyChanged;
                    _selectedLayer.PropertyChanged += SelectedLayer_PropertyChanged;
                }

                // There is no equality check, so assigning the current layer again still raises
                // all four notices and re-queries command availability.
                OnPropertyChanged(nameof(SelectedLayer));
                OnPropertyChanged(nameof(IsLayerSelected));
                OnPropertyChanged(nameof(IsFixingDetailsVisible));
                OnPropertyChanged(nameof(IsAirGapDetailsVisible));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Only IsBridged is forwarded, by re-raising SelectedLayer so that bindings through it
        /// read the layer again.
        /// </summary>
        private void SelectedLayer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UElement.IsBridged))
            {
                OnPropertyChanged(nameof(SelectedLayer));
            }
        }

        public bool IsLayerSelected => SelectedLayer != null;

        #region Event Handlers

        /// <summary>
        /// Created with 300 and shared: Floor_PropertyChanged queues calculations through it, and a
        /// Calculate call with a non-null parameter flushes it.
        /// </summary>
        private DebounceTimer _calculationDebouncer = new DebounceTimer(300);

        private void SubscribeToFloorEvents()
        {
            // Removing before adding keeps exactly one handler even if this runs more than once
            // for the same floor.
            if (_floor == null) return;
            _floor.PropertyChanged -= Floor_PropertyChanged;
            _floor.PropertyChanged += Floor_PropertyChanged;
        }

        /// <summary>
        /// Input changes on the floor arrive here. Output properties are skipped so that writing
        /// results does not start another calculation. A type or held-on change refreshes
        /// visibility; then surface layers are rechecked, errors rebuilt and a calculation queued.
        /// </summary>
        private void Floor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // While defaults are being written, every floor change is ignored here.
            // ApplyBreDefaults finishes with its own surface-layer pass, calculation and
            // validation instead.
            if (_isApplyingDefaults) return;

            if (e.PropertyName == nameof(UFloor.UValue) ||
                e.PropertyName == nameof(UFloor.UValueRounded) ||
                e.PropertyName == nameof(UFloor.TotalHeatCapacity) ||
                e.PropertyName == nameof(UFloor.RUpper) ||
                e.PropertyName == nameof(UFloor.RLower) ||
                e.PropertyName == nameof(UFloor.Rse) ||
                e.PropertyName == nameof(UFloor.DeltaStud) ||
                e.PropertyName == nameof(UFloor.DeltaUFixing))
            {
                // Ignore output changes
                return;
            }

            // A type change also relabels the selected UValueInfo entry. In the test mode, it
            // replaces inputs and layers with that type's preset.
            if (e.PropertyName == nameof(UFloor.FloorType))
            {
                UpdateVisibilityProperties();

                // Update part names in UInfo for display
                UValueInfo uinfo = CurrentData.Instance?.SelectedUinfo;
                if (uinfo != null)
                {
                    uinfo.Type = GetFloorTypeString(_floor.FloorType);
                }

                if (IsBreTestMode)
                {
                    ApplyBreDefaults();
                }
            }

            if (e.PropertyName == nameof(UFloor.SuspenedSteelJoistHeldOn) ||
                e.PropertyName == nameof(UFloor.SuspenedSteelJoistHeldOFF))
            {
                UpdateVisibilityProperties();
            }

            // Runs for every input change, not only type changes, so the surface layers' position
            // and resistance are reasserted each time. UpdateFixedLayers also calculates at once,
            // ahead of the debounced call.
            UpdateFixedLayers();
            ValidateAll();

            // Debounce calculation to avoid UI freeze during rapid typing
            _calculationDebouncer.Debounce(() => Calculate(null));
        }

        /// <summary>
        /// Removes and then adds the list handler and each element handler, so calling it again
        /// does not double them.
        /// </summary>
        private void InitializeElementsSubscription()
        {
            if (_floor?.Elements == null) return;

            // Unsubscribe first to avoid double subscription
            _floor.Elements.ListChanged -= Elements_ListChanged;
            foreach (var el in _floor.Elements)
            {
                el.PropertyChanged -= Element_PropertyChanged;
            }

            // Then subscribe
            _floor.Elements.ListChanged += Elements_ListChanged;
            foreach (var el in _floor.Elements)
            {
                el.PropertyChanged += Element_PropertyChanged;
            }
        }

        /// <summary>
        /// Keeps element subscriptions in step with the list. An added item is subscribed, and a
        /// Reset, which UpdateFixedLayers and ApplyBreDefaults raise through ResetBindings,
        /// resubscribes every element.
        /// </summary>
        private void Elements_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (_isApplyingDefaults) return;

            if (_floor?.Elements == null) return;

            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                // The new index is range-checked before use, and a null entry is skipped.
                if (e.NewIndex >= 0 && e.NewIndex < _floor.Elements.Count)
                {
                    UElement newElement = _floor.Elements[e.NewIndex];
                    if (newElement != null)
                    {
                        newElement.PropertyChanged += Element_PropertyChanged;
                    }
                }
            }
            else if (e.ListChangedType == ListChangedType.Reset)
            {
                // Re-subscribe to all (unsubscribe first to avoid double subscription)
                foreach (var el in _floor.Elements)
                {
                    if (el != null) el.PropertyChanged -= Element_PropertyChanged;
                }
                foreach (var el in _floor.Elements)
                {
                    if (el != null) el.PropertyChanged += Element_PropertyChanged;
                }
            }

            // Recalculate if structure changed
            if (e.ListChangedType != ListChangedType.ItemChanged)
            {
                // ItemChanged is skipped because element edits already reach
                // Element_PropertyChanged. Adds, removals and resets calculate here at once,
                // without the debouncer.
                Calculate(null);
            }
        }

        private void Element_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isApplyingDefaults) return;

            // Ignore cosmetic property changes
            if (e.PropertyName == nameof(UElement.Name) ||
                e.PropertyName == nameof(UElement.Description))
            {
                return;
            }

            // Any element property other than Name and Description recalculates immediately; these
            // calls bypass the debouncer.
            Calculate(null);
        }

        #endregion

        /// <summary>
        /// Puts the surface resistance layers where the floor type needs them. The internal layer
        /// goes first at 0.17; the external layer goes last at 0.04 for exposed and steel joist
        /// types or 0.17 otherwise. A slab on ground has no external layer, and the numerical floor
        /// deck type has neither. Both are found by name, so a user layer with the same name is
        /// treated as the fixed one.
        /// </summary>
        private void UpdateFixedLayers()
        {
            if (Floor?.Elements == null) return;

            // Suspend list change events during fixed-layer management to avoid
            // multiple recalculations when items are added/removed/moved.
            bool previousState = Floor.Elements.RaiseListChangedEvents;
            Floor.Elements.RaiseListChangedEvents = false;
            // The early returns for the floor deck and slab types still pass through finally, so
            // list events are restored and the calculation runs on every path.
            try
            {
                // Special case: Floor Deck type has no internal/external surface resistance layers
                if (Floor.FloorType == FloorTypes.SuspendedNumericalValueForFloorDeck)
                {
                    // The floor deck type removes both surface layers by name and returns, leaving
                    // only user layers in its list.
                    var intLayer = Floor.Elements.FirstOrDefault(e => e.Name == "Internal Surface Resistance");
                    if (intLayer != null) Floor.Elements.Remove(intLayer);
                    var extLayer = Floor.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
                    if (extLayer != null) Floor.Elements.Remove(extLayer);
                    return;
                }

                // --- Internal Surface Resistance (ISA) ---
                double internalR = 0.17;
                var internalLayer = Floor.Elements.FirstOrDefault(e => e.Name == "Internal Surface Resistance");
                if (internalLayer == null)
                {
                    internalLayer = new UElement { Name = "Internal Surface Resistance", Category = "ISA", ThermalResistance = internalR, IsSurfaceLayer = true };
                    Floor.Elements.Insert(0, internalLayer);
                }
                else
                {
                    // An internal layer found anywhere else is moved back to index 0 and its
                    // resistance reset to 0.17, undoing any move or edit.
                    if (Floor.Elements.IndexOf(internalLayer) != 0)
                    {
                        Floor.Elements.Remove(internalLayer);
                        Floor.Elements.Insert(0, internalLayer);
                    }
                    internalLayer.ThermalResistance = internalR;
                }

                // --- External Surface Resistance (ESA) ---
                bool isExposed = Floor.FloorType == FloorTypes.ExposedFloor ||
                                 Floor.FloorType == FloorTypes.SuspendedSteelJoistsInsulationBetween ||
                                 Floor.FloorType == FloorTypes.SuspendedSteelJoistsInsulationAboveOnly;

                // A slab on ground loses any external layer and stops here, before Rse is touched.
                if (Floor.FloorType == FloorTypes.SlabOnGroundFloor)
                {
                    var extLayerGround = Floor.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
                    if (extLayerGround != null) Floor.Elements.Remove(extLayerGround);
                    return;
                }
                // Example: an exposed floor gets 0.04, while a suspended timber floor gets 0.17.
                double externalR = isExposed ? 0.04 : 0.17;

                // Update Rse property to match
                if (Floor.Rse != 0.04)
                {
                    // Set without triggering recursion; Rse is always 0.04
                    bool prev = _isApplyingDefaults;
                    _isApplyingDefaults = true;
                    Floor.Rse = 0.04;
                    // Restoring the saved value, not false, leaves the flag set for a caller that
                    // had already set it.
                    _isApplyingDefaults = prev;
                }

                var externalLayer = Floor.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
                if (externalLayer == null)
                {
                    externalLayer = new UElement { Name = "External Surface Resistance", Category = "ESA", ThermalResistance = externalR, IsSurfaceLayer = true };
                    Floor.Elements.Add(externalLayer);
                }
                else
                {
                    // An external layer found anywhere but last is moved to the end, keeping it
                    // outermost.
                    if (Floor.Elements.IndexOf(externalLayer) != Floor.Elements.Count - 1)
                    {
                        Floor.Elements.Remove(externalLayer);
                        Floor.Elements.Add(externalLayer);
                    }
                    externalLayer.ThermalResistance = externalR;
                }
            }
            finally
            {
                // If events were enabled beforehand, ResetBindings raises one Reset covering all
                // changes. The calculation then runs unless a batch of defaults is being written.
                Floor.Elements.RaiseListChangedEvents = previousState;
                if (previousState)
                    Floor.Elements.ResetBindings();

                if (!_isApplyingDefaults)
                    Calculate(null);
            }
        }

        /// <summary>
        /// Appends an air layer with thickness 25 and resistance 0.17 and selects it. Unlike
        /// AddLayer, Add puts it after any external layer; UpdateFixedLayers moves the external
        /// layer back to the end the next time it runs.
        /// </summary>
        private void AddAirLayer(object parameter)
        {
            UElement airLayer = new UElement
            {
                Name = "Air Layer",
                IsAirLayer = true,
                Thickness = 25,
                ThermalResistance = 0.17,
                Category = "Air"
            };

            Floor.Elements.Add(airLayer);
            SelectedLayer = airLayer;
        }

        /// <summary>
        /// Builds a layer 100 thick at conductivity 0.04, so its resistance is 100 / 1000 / 0.04 =
        /// 2.5. It goes just before the external layer so that layer stays last, or is appended
        /// when there is none. The insert raises ItemAdded, which subscribes it and calculates.
        /// </summary>
        private void AddLayer(object parameter)
        {
            UElement newLayer = new UElement
            {
                Name = "New Layer",
                Category = "Floor",
                Thickness = 100,
                ThermalConductivity = 0.04
            };
            newLayer.ThermalResistance = newLayer.Thickness / 1000.0 / newLayer.ThermalConductivity;

            var externalLayer = Floor.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
            if (externalLayer != null)
            {
                Floor.Elements.Insert(Floor.Elements.IndexOf(externalLayer), newLayer);
            }
            else
            {
                Floor.Elements.Add(newLayer);
            }
        }

        /// <summary>
        /// Adds a layer to the floor based on material properties (from MaterialDatabaseWindow).
        /// </summary>
        public void AddLayerFromMaterial(MaterialElement material)
        {
            if (material == null) return;

            var layer = LayerFromMaterial(material, "Floor");

            // Placed before the external layer, as in AddLayer, and followed by a calculation.
            var externalLayer = Floor.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
            if (externalLayer != null)
            {
                Floor.Elements.Insert(Floor.Elements.IndexOf(externalLayer), layer);
            }
            else
            {
                Floor.Elements.Add(layer);
            }

            Calculate(null);
        }

        /// <summary>
        /// The layer that a material becomes, in the given category; the basement view model
        /// builds its layers the same way.
        /// </summary>
        internal static UElement LayerFromMaterial(MaterialElement material, string category)
        {
            // Missing values fall back: the name to ElementName, then Description, then "Unknown
            // Material"; thickness to 100, conductivity to 0.04 and other numbers to 0. A layer is
            // bridged only with a positive BridgeWidth. It is an air layer when ElementName,
            // ElementType or Description contains "Air" in any case.
            var layer = new UElement
            {
                Name = !string.IsNullOrWhiteSpace(material.ElementName) ? material.ElementName :
                       (!string.IsNullOrWhiteSpace(material.Description) ? material.Description : "Unknown Material"),
                Description = material.Description ?? material.ElementName,
                Thickness = material.Thickness ?? 100.0,
                ThermalConductivity = material.Conductivity ?? 0.04,
                ThermalResistance = material.ThermalResistance ?? 0.0,
                Category = category,
                Density = material.Density ?? 0.0,
                HeatFlow = material.SpecificHeatCapacity ?? 0.0,
                IsBridged = material.BridgeWidth.HasValue && material.BridgeWidth.Value > 0,
                BridgeName = material.BridgeName,
                BridgeConductivity = material.BridgeConductivity ?? 0.0,
                BridgeResistance = material.BridgeResistance ?? 0.0,
                BridgeWidth = material.BridgeWidth ?? 0.0,
                Width = material.NonBridgeWidth ?? 0.0,
                Height = material.NonBridgeHeight ?? 0.0,
                IsAirLayer = (material.ElementName != null && material.ElementName.Contains("Air", StringComparison.OrdinalIgnoreCase)) ||
                             (material.ElementType != null && material.ElementType.Contains("Air", StringComparison.OrdinalIgnoreCase)) ||
                             (material.Description != null && material.Description.Contains("Air", StringComparison.OrdinalIgnoreCase))
            };

            // Recalculate resistance if not directly provided
            if (layer.ThermalConductivity > 0 && layer.Thickness > 0 && layer.ThermalResistance == 0)
            {
                // Only a zero resistance is replaced. Thickness 50 and conductivity 0.025 give 50
                // / 1000 / 0.025 = 2.0, while a positive stored resistance is kept as given.
                layer.ThermalResistance = layer.Thickness / 1000.0 / layer.ThermalConductivity;
            }
            return layer;
        }

        /// <summary>
        /// Applies the picker's choice only after a confirmed result, and never to a surface layer.
        /// A null material name keeps the layer's old name.
        /// </summary>
        private void SelectMaterial(object parameter)
        {
            InsulationMaterialWindow dialog = new InsulationMaterialWindow();
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                if (SelectedLayer != null && !IsFixedLayer(SelectedLayer))
                {
                    SelectedLayer.Name = dialog.SelectedMaterialName ?? SelectedLayer.Name;
                    SelectedLayer.ThermalConductivity = dialog.SelectedLambda;

                    // Resistance is recomputed only when thickness and the new conductivity are
                    // both positive; otherwise the previous resistance stays.
                    if (SelectedLayer.Thickness > 0 && SelectedLayer.ThermalConductivity > 0)
                    {
                        SelectedLayer.ThermalResistance = (SelectedLayer.Thickness / 1000.0) / SelectedLayer.ThermalConductivity;
                    }
                }
            }
        }

        /// <summary>
        /// Used by the command, every event handler and the preset code. It sets DoCalcNow on the
        /// selected UValueInfo for the length of the floor's own calculation and clears it in
        /// finally even on failure. An exception is shown in a message box instead of being
        /// rethrown.
        /// </summary>
        private void Calculate(object parameter)
        {
            // If called directly by a command (parameter != null), flush the debouncer
            // to prevent the pending debounced call from running after this one.
            if (parameter != null)
            {
                _calculationDebouncer.Flush();
            }

            if (_isApplyingDefaults) return;
            try
            {
                if (CurrentData.Instance.SelectedUinfo != null)
                {
                    CurrentData.Instance.SelectedUinfo.DoCalcNow = true;
                }

                _floor.CalculationUValue();
                // Floor is announced again after calculating so that bindings through it read the
                // new results.
                OnPropertyChanged(nameof(Floor));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error calculating: " + ex.Message);
            }
            finally
            {
                if (CurrentData.Instance.SelectedUinfo != null)
                {
                    CurrentData.Instance.SelectedUinfo.DoCalcNow = false;
                }
            }
        }

        #region BRE Mode

        private bool _isBreTestMode;
        public bool IsBreTestMode
        {
            get => _isBreTestMode;
            set
            {
                // Turning the mode on applies the preset for the current type; turning it off
                // keeps the values and layers already written.
                if (_isBreTestMode != value)
                {
                    _isBreTestMode = value;
                    OnPropertyChanged(nameof(IsBreTestMode));
                    if (_isBreTestMode)
                    {
                        ApplyBreDefaults();
                    }
                }
            }
        }

        /// <summary>
        /// Writes fixed inputs: area 100, perimeter 40, wall thickness 300, clay/silt ground with
        /// lambda 1.5 and Rse 0.04. It then removes every non-fixed layer and adds the preset
        /// layers for the current type, all with _isApplyingDefaults set so none of these writes
        /// starts a calculation.
        /// </summary>
        private void ApplyBreDefaults()
        {
            _isApplyingDefaults = true;
            Floor.FloorArea = 100;
            Floor.ExposedPerimeter = 40;
            Floor.WallThickness = 300;
            Floor.GroundType = "Clay/Silt";
            Floor.LambdaGround = 1.5;
            Floor.Rse = 0.04;

            // Clear existing non-fixed layers
            bool previousState = Floor.Elements.RaiseListChangedEvents;
            Floor.Elements.RaiseListChangedEvents = false;
            try
            {
                // The layers to remove are copied out with ToList first, because removing items
                // while enumerating the same list would throw.
                var toRemove = Floor.Elements.Where(e => !IsFixedLayer(e)).ToList();
                foreach (var el in toRemove) Floor.Elements.Remove(el);
            }
            finally
            {
                Floor.Elements.RaiseListChangedEvents = previousState;
                if (previousState)
                    Floor.Elements.ResetBindings();
            }

            // OtherGroundFloorType and SuspendedNumericalValueForFloorDeck have no preset, so only
            // their surface layers remain.
            switch (Floor.FloorType)
            {
                case FloorTypes.SlabOnGroundFloor:
                    AddDefaultLayer("Screed", 50, 1.15, 0.043, 1800, 1000, false, 0, 0, 0);
                    AddDefaultLayer("insulation", 80, 0.036, 2.222, 20, 1030, false, 0, 0, 0);
                    break;
                case FloorTypes.SuspendedTimberFloor:
                    AddDefaultLayer("Chipboard", 19, 0.13, 0.146, 600, 1600, false, 0, 0, 0);
                    AddDefaultLayer("insulation / joists", 150, 0.04, 3.75, 20, 1030, true, 0.13, 0.11, 1.154);
                    break;
                case FloorTypes.SuspendedBeamAndBlockFloor:
                    AddDefaultLayer("Screed-", 65, 1.15, 0.057, 1800, 1000, false, 0, 0, 0);
                    AddDefaultLayer("insulation board", 50, 0.025, 2.0, 20, 1400, false, 0, 0, 0);
                    AddDefaultLayer("AAC (600 kg/m³)/concrete beams", 100, 0.18, 0.556, 600, 1000, true, 1.35, 0.137, 0.0741);
                    break;
                case FloorTypes.SuspendedConcreteBeamFloor:
                    AddDefaultLayer("floor deck (from numerical analysis", 200, 2.5, 2.5, 20, 1030, false, 0, 0, 0);
                    break;
                case FloorTypes.SuspendedPrecastConcretePlanks:
                    AddDefaultLayer("Screed--", 65, 1.15, 0.057, 1800, 1000, false, 0, 0, 0);
                    AddDefaultLayer("insulation board-", 50, 0.037, 1.351, 20, 1450, false, 0, 0, 0);
                    AddDefaultLayer("concrete plank, upper part", 50, 1.13, 0.044, 2000, 1000, false, 0, 0, 0);
                    AddDefaultLayer("concrete plank / air void", 50, 1.13, 0.044, 1, 1000, true, 0.256, 0.5, 0.256);
                    AddDefaultLayer("concrete plank, lower part", 50, 1.13, 0.044, 2000, 1000, false, 0, 0, 0);
                    break;
                case FloorTypes.SuspendedCompositeSteelAndConcrete:
                    AddDefaultLayer("Screed ", 65, 1.15, 0.057, 1800, 1000, false, 0, 0, 0);
                    AddDefaultLayer("profile steel sheet+insulation", 150, 2.5, 2.5, 40, 1450, false, 0, 0, 0);
                    break;
                case FloorTypes.SuspendedSteelJoistsInsulationBetween:
                    AddDefaultLayer("Plywood decking", 19, 0.13, 0.146, 500, 1600, false, 0, 0, 0);
                    AddDefaultLayer("Insulation / joists-", 150, 0.04, 3.75, 15, 1030, true, 50, 0.0058, 0.003);
                    break;
                case FloorTypes.SuspendedSteelJoistsInsulationAboveOnly:
                    AddDefaultLayer("Plywood flooring-", 19, 0.13, 0.146, 500, 1600, false, 0, 0, 0);
                    AddDefaultLayer("PU insulation", 60, 0.023, 2.609, 30, 1400, false, 0, 0, 0);
                    AddDefaultLayer("Air layer unventilated", 150, 2.3, 0.23, 1, 1000, true, 50, 0.0028, 0.003);
                    break;
                case FloorTypes.ExposedFloor:
                    AddDefaultLayer("chipboard flooring-", 19, 0.13, 0.146, 500, 1600, false, 0, 0, 0);
                    AddDefaultLayer("insulation between joists", 150, 0.04, 3.75, 20, 1030, true, 0.13, 0.11, 1.154);
                    AddDefaultLayer("Plasterboard-", 12.5, 0.21, 0.06, 700, 1000, false, 0, 0, 0);
                    AddDefaultLayer("Unheated space - garage", 0, 0.33, 0.33, 1, 1000, false, 0, 0, 0);
                    break;
                case FloorTypes.InternalIntermediateFloor:
                    AddDefaultLayer("Chipboard- I", 19, 0.13, 0.146, 500, 1600, false, 0, 0, 0);
                    AddDefaultLayer("Air layer unventilated-", 150, 2.3, 0.23, 1, 1000, true, 0.13, 0.11, 1.154);
                    AddDefaultLayer("Plasterboard-I", 12.5, 0.21, 0.06, 700, 1000, false, 0, 0, 0);
                    break;
            }
            // The flag is cleared before UpdateFixedLayers so that its Reset and calculation take
            // effect. When list events are enabled, that Reset also subscribes the preset layers,
            // whose ItemAdded events were ignored while the flag was set.
            _isApplyingDefaults = false;
            UpdateFixedLayers();
            Calculate(null);
            ValidateAll();
        }

        /// <summary>
        /// Builds a floor-category layer from raw values and inserts it before any external layer,
        /// keeping that layer last. A given resistance is kept; it is derived only when r is 0 with
        /// positive thickness and conductivity, so the zero-thickness garage layer keeps its 0.33.
        /// </summary>
        private void AddDefaultLayer(string name, double thk, double cond, double r, double density, double heatFlow, bool bridged, double bridgeConductivity, double bridgePortion, double bridgeResistance)
        {
            UElement layer = new UElement
            {
                Name = name,
                Thickness = thk,
                ThermalConductivity = cond,
                ThermalResistance = r,
                Category = "Floor",
                Density = density,
                HeatFlow = heatFlow,
                IsBridged = bridged,
                BridgeConductivity = bridgeConductivity,
                BridgePortion = bridgePortion,
                BridgeResistance = bridgeResistance
            };

            if (r == 0 && cond > 0 && thk > 0)
            {
                layer.ThermalResistance = (thk / 1000.0) / cond;
            }

            var externalLayer = Floor.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
            if (externalLayer != null)
            {
                Floor.Elements.Insert(Floor.Elements.IndexOf(externalLayer), layer);
            }
            else
            {
                Floor.Elements.Add(layer);
            }
        }

        #endregion

        #region Commands Helpers

        /// <summary>
        /// Fixed layers are recognised by name only, matching the names that UpdateFixedLayers
        /// gives them.
        /// </summary>
        private bool IsFixedLayer(UElement element)
        {
            return element.Name == "Internal Surface Resistance" || element.Name == "External Surface Resistance";
        }

        /// <summary>
        /// Index 0 belongs to the internal layer, so only a layer at index 2 or higher may move up;
        /// the layer at index 1 cannot swap with it.
        /// </summary>
        private bool CanMoveLayerUp(object parameter)
        {
            if (SelectedLayer == null || IsFixedLayer(SelectedLayer)) return false;
            int index = Floor.Elements.IndexOf(SelectedLayer);
            return index > 1;
        }

        /// <summary>
        /// Relies on CanMoveLayerUp for bounds. Removing and reinserting raises two list events,
        /// each of which calculates. Reassigning SelectedLayer re-raises its notices and re-queries
        /// commands, so the buttons match the new position.
        /// </summary>
        private void MoveLayerUp(object parameter)
        {
            if (SelectedLayer == null) return;
            int index = Floor.Elements.IndexOf(SelectedLayer);

            Floor.Elements.RemoveAt(index);
            Floor.Elements.Insert(index - 1, SelectedLayer);
            SelectedLayer = SelectedLayer; // Refresh
        }

        private bool CanMoveLayerDown(object parameter)
        {
            if (SelectedLayer == null || IsFixedLayer(SelectedLayer)) return false;
            int index = Floor.Elements.IndexOf(SelectedLayer);
            // Count - 2 keeps a layer from moving past the external layer at the end. With five
            // layers, only 1 and 2 can move down. A floor with no external layer, such as a slab
            // on ground, lets the second-to-last layer move down too.
            return index < Floor.Elements.Count - (Floor.Elements.Count > 0 && IsFixedLayer(Floor.Elements[^1]) ? 2 : 1);
        }

        /// <summary>
        /// Mirrors MoveLayerUp, with CanMoveLayerDown keeping the external layer last.
        /// </summary>
        private void MoveLayerDown(object parameter)
        {
            if (SelectedLayer == null) return;
            int index = Floor.Elements.IndexOf(SelectedLayer);

            Floor.Elements.RemoveAt(index);
            Floor.Elements.Insert(index + 1, SelectedLayer);
            SelectedLayer = SelectedLayer; // Refresh
        }

        private bool CanDeleteLayer(object parameter)
        {
            // The surface layers can never be deleted through the command.
            return SelectedLayer != null && !IsFixedLayer(SelectedLayer);
        }

        private void DeleteLayer(object parameter)
        {
            if (SelectedLayer != null && !IsFixedLayer(SelectedLayer))
            {
                // The removal raises ItemDeleted, which calculates through Elements_ListChanged.
                Floor.Elements.Remove(SelectedLayer);
            }
        }

        #endregion

        #region Validation

        public bool HasErrors => _errors.Any();
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        /// <summary>
        /// Holds the same messages as _errors in the order they were added, as one summary list;
        /// ValidateAll clears both together.
        /// </summary>
        public ObservableCollection<string> FlattenedErrors { get; } = new ObservableCollection<string>();

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name is looked up as an empty key. No key added here is empty, so a request
            // for whole-object errors returns null.
            if (!_errors.ContainsKey(propertyName ?? "")) return null;
            return _errors[propertyName ?? ""];
        }

        /// <summary>
        /// Rebuilds all errors from scratch, so an error that is no longer true disappears.
        /// ErrorsChanged is raised for properties that have errors now or had them before.
        /// </summary>
        private void ValidateAll()
        {
            // The old keys are kept so that a property whose error has gone still gets
            // ErrorsChanged. Example: once FloorArea changes from 0 to 50, FloorArea is only in
            // previousKeys, and the union below still notifies it so the view clears the error.
            var previousKeys = _errors.Keys.ToList();
            _errors.Clear();
            FlattenedErrors.Clear();

            ValidatePositiveDouble(nameof(Floor.FloorArea), Floor.FloorArea, "Floor Area");
            ValidatePositiveDouble(nameof(Floor.ExposedPerimeter), Floor.ExposedPerimeter, "Perimeter");

            // Temperatures at or below -273.0 are rejected; every other value, including 0 and
            // negatives, passes.
            if (Floor.InternalTemp <= -273.0) AddError(nameof(Floor.InternalTemp), "Internal Temp is invalid.");
            if (Floor.ExternalTemp <= -273.0) AddError(nameof(Floor.ExternalTemp), "External Temp is invalid.");

            // Types without a case here, such as InternalIntermediateFloor or the beam-and-block
            // and plank types, get only the area, perimeter, temperature and fixing checks.
            FloorTypes t = Floor.FloorType;
            switch (t)
            {
                case FloorTypes.SlabOnGroundFloor:
                case FloorTypes.OtherGroundFloorType:
                    ValidatePositiveDouble(nameof(Floor.WallThickness), Floor.WallThickness, "Wall Thickness");
                    ValidatePositiveDouble(nameof(Floor.LambdaGround), Floor.LambdaGround, "Lambda Ground");
                    break;

                case FloorTypes.SuspendedTimberFloor:
                case FloorTypes.SuspendedSteelJoistsInsulationBetween:
                case FloorTypes.SuspendedSteelJoistsInsulationAboveOnly:
                    // Joist sizes are optional and are checked only once either is positive.
                    // Example: spacing 600 with depth 0 reports that Joist Depth must be positive.
                    if (Floor.OffGroundJoistSpacing > 0 || Floor.OffGroundJoistDepth > 0)
                    {
                        ValidatePositiveDouble(nameof(Floor.OffGroundJoistSpacing), Floor.OffGroundJoistSpacing, "Joist Spacing");
                        ValidatePositiveDouble(nameof(Floor.OffGroundJoistDepth), Floor.OffGroundJoistDepth, "Joist Depth");
                    }
                    if (Floor.FloorType == FloorTypes.SuspendedSteelJoistsInsulationBetween ||
                        Floor.FloorType == FloorTypes.SuspendedSteelJoistsInsulationAboveOnly)
                    {
                        ValidatePositiveDouble(nameof(Floor.WallThickness), Floor.WallThickness, "Wall Thickness");
                        ValidatePositiveDouble(nameof(Floor.LambdaGround), Floor.LambdaGround, "Lambda Ground");
                    }
                    break;

                case FloorTypes.SuspendedNumericalValueForFloorDeck:
                    ValidatePositiveDouble(nameof(Floor.FloorDeckDetailTranmittance), Floor.FloorDeckDetailTranmittance, "Floor Deck Transmittance");
                    ValidatePositiveDouble(nameof(Floor.WallThickness), Floor.WallThickness, "Wall Thickness");
                    ValidatePositiveDouble(nameof(Floor.LambdaGround), Floor.LambdaGround, "Lambda Ground");
                    break;

                case FloorTypes.ExposedFloor:
                    // Simply no checks
                    break;
            }

            // Fixing inputs are all-or-nothing in the same way, and NumLayer must then index an
            // existing element. With four elements, 0 to 3 pass and 4 fails.
            if (Floor.LambdaFixing > 0 || Floor.NumFixing > 0 || Floor.CrossSectionFixing > 0)
            {
                ValidatePositiveDouble(nameof(Floor.LambdaFixing), Floor.LambdaFixing, "Lambda Fixing");
                ValidatePositiveDouble(nameof(Floor.NumFixing), Floor.NumFixing, "Number of Fixings");
                ValidatePositiveDouble(nameof(Floor.CrossSectionFixing), Floor.CrossSectionFixing, "Cross Section Fixing");

                if (Floor.NumLayer < 0 || Floor.NumLayer >= Floor.Elements.Count)
                {
                    AddError(nameof(Floor.NumLayer), "Layer number is invalid. Select a valid layer from the list.");
                }
            }

            foreach (string prop in _errors.Keys.Union(previousKeys).ToList()) OnErrorsChanged(prop);
            OnPropertyChanged(nameof(HasErrors));
        }

        private void ValidatePositiveDouble(string prop, double val, string name)
        {
            // Zero counts as invalid, as does any negative value.
            if (val <= 0) AddError(prop, name + " must be positive.");
        }

        private void AddError(string prop, string err)
        {
            // Several messages can build up under one property name; each is also added to
            // FlattenedErrors.
            if (!_errors.ContainsKey(prop)) _errors[prop] = new List<string>();
            _errors[prop].Add(err);
            FlattenedErrors.Add(err);
        }

        private void OnErrorsChanged(string prop)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(prop));
        }
        #endregion

        #region Helpers

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling member's name when none is passed, though every
        /// call in this class passes one with nameof.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string prop = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// Supplies display labels for the UValueInfo Type; a type not listed falls back to its
        /// enum name.
        /// </summary>
        private string GetFloorTypeString(FloorTypes type)
        {
            switch (type)
            {
                case FloorTypes.SlabOnGroundFloor: return "Slab on Ground";
                case FloorTypes.SuspendedTimberFloor: return "Suspended Timber";
                case FloorTypes.SuspendedBeamAndBlockFloor: return "Beam & Block";
                case FloorTypes.SuspendedConcreteBeamFloor: return "Concrete Beam";
                case FloorTypes.SuspendedPrecastConcretePlanks: return "Precast Planks";
                case FloorTypes.SuspendedCompositeSteelAndConcrete: return "Composite Steel/Concrete";
                case FloorTypes.SuspendedSteelJoistsInsulationBetween: return "Steel Joists (Between)";
                case FloorTypes.SuspendedSteelJoistsInsulationAboveOnly: return "Steel Joists (Above)";
                case FloorTypes.SuspendedNumericalValueForFloorDeck: return "Custom Analysis";
                case FloorTypes.ExposedFloor: return "Exposed Floor";
                case FloorTypes.InternalIntermediateFloor: return "Intermediate Floor";
                case FloorTypes.OtherGroundFloorType: return "Other Ground Floor";
                default: return type.ToString();
            }
        }

        #endregion
    }
}
