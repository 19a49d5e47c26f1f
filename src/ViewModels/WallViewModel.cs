/*
 * View model for editing one wall's layer build-up and construction parameters, exposing option
 * lists, per-wall-type visibility and enabled flags, layer commands and validation errors to WPF
 * bindings. Events from the wrapped UWall's properties and its Elements list drive the main loop.
 * A wall-type change reapplies defaults and syncs the label on the shared SelectedUinfo. Every
 * other handled change revalidates and hands Calculate(null) to a debouncer, and Calculate runs
 * UWall.CalculationUValue with SelectedUinfo.DoCalcNow set for the duration. Layer commands keep
 * the internal and external surface-resistance layers at the two ends of the list, and BRE test
 * mode replaces the normal defaults with a full reset, template layers from WallElements and an
 * immediate calculation.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using UValueCalculator.Classes;
using UValueCalculator.Helpers;
using UValueCalculator.Views;
using System.Windows;
using static UValueCalculator.Classes.UWall;
using static UValueCalculator.Classes.UElement;

namespace UValueCalculator.ViewModels
{
    /// <summary>
    /// Implements INotifyDataErrorInfo over the _errors dictionary, so bound inputs can show
    /// per-member messages alongside the change notifications.
    /// </summary>
    public class WallViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// The constructor assigns this field directly, so the setter's unsubscribe, notify and
        /// validate steps are skipped there and done explicitly instead.
        /// </summary>
        private UWall _wall;
        /// <summary>
        /// Replacing the wall moves the PropertyChanged and ListChanged subscriptions to the new
        /// object and revalidates. It does not apply wall-type defaults, sync SelectedUinfo.Type or
        /// raise the visibility and enabled flags; only the constructor and the WallType branch of
        /// Wall_PropertyChanged do those.
        /// </summary>
        public UWall Wall
        {
            get => _wall;
            set
            {
                if (_wall != value)
                {
                    // The outgoing wall's handlers are detached, so only the wall shown drives
                    // validation and recalculation.
                    if (_wall != null)
                    {
                        _wall.PropertyChanged -= Wall_PropertyChanged;
                        _wall.Elements.ListChanged -= Elements_ListChanged;
                    }
                    _wall = value;
                    if (_wall != null)
                    {
                        // Subscribe to wall property and layer changes, as the constructor does
                        _wall.PropertyChanged += Wall_PropertyChanged;
                        _wall.Elements.ListChanged += Elements_ListChanged;
                    }
                    OnPropertyChanged(nameof(Wall));
                    // Errors are rebuilt for the new wall, so keys left over from the old wall
                    // raise ErrorsChanged and clear.
                    ValidateAll();
                }
            }
        }

        /// <summary>
        /// Built from the enum on each read, minus TwinSkinMetalPanelBracketSystems, so that type
        /// cannot be picked from this list even though the defaults, visibility rules and labels
        /// below still handle it.
        /// </summary>
        public IEnumerable<WallTypes> WallTypesList => Enum.GetValues(typeof(WallTypes)).Cast<WallTypes>().Where(t => t != WallTypes.TwinSkinMetalPanelBracketSystems);
        public IEnumerable<WallTieTypes> WallTieTypesList => Enum.GetValues(typeof(WallTieTypes)).Cast<WallTieTypes>();
        public IEnumerable<WallTieMaterials> WallTieMaterialsList => Enum.GetValues(typeof(WallTieMaterials)).Cast<WallTieMaterials>();
        public IEnumerable<VentilationType> VentilationTypesList => Enum.GetValues(typeof(VentilationType)).Cast<VentilationType>();
        public IEnumerable<EmissivityMode> EmissivityModesList => Enum.GetValues(typeof(EmissivityMode)).Cast<EmissivityMode>();
        /// <summary>
        /// Only "None" is ever tested by name, case-insensitively, in the enabled and visibility
        /// rules; any other value, including "Internal" and "External", counts as insulated.
        /// </summary>
        public List<string> InsulationTypesList { get; } = new List<string> { "None", "Internal", "External" };
        public List<string> ZSpacerDetailTypesList { get; } = new List<string> { "Detail A", "Detail B", "Detail C" };
        
        /// <summary>
        /// Three entries, matching the 0 to 2 range that ValidateAll accepts for AirLevel.
        /// </summary>
        public List<string> AirLevelsList { get; } = new List<string> {
            "Level 0", "Level 1", "Level 2"
        };

        public List<string> AirOrientationList { get; } = new List<string> {
            "Horizontal", "Vertical"
        };

        public List<string> AirVentilationList { get; } = new List<string> {
            "Unventilated", "Slightly Ventilated", "Well Ventilated"
        };

        public List<string> EmissivityPresetsList { get; } = new List<string> {
            "0.90", "0.80", "0.60", "0.20", "0.10", "0.05"
        };

        /// <summary>
        /// Validation messages keyed by UWall member name, or "Elements" for an empty wall, with
        /// distinct messages per key. ValidateAll clears and refills it on every pass, and
        /// HasErrors, GetErrors and FlattenedErrors all read from it.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<string>> _errors = new ConcurrentDictionary<string, List<string>>();

        /// <summary>
        /// Created once in the constructor; the CanExecute checks depend on SelectedElement and are
        /// re-queried when the selection changes.
        /// </summary>
        public ICommand AddLayerCommand { get; }
        public ICommand CalculateCommand { get; }
        public ICommand SelectMaterialCommand { get; }
        public ICommand MoveLayerUpCommand { get; }
        public ICommand MoveLayerDownCommand { get; }
        public ICommand DeleteLayerCommand { get; }
        public ICommand AddAirLayerCommand { get; }

        /// <summary>
        /// With no wall passed, a new UWall is created. Defaults are applied before the handlers
        /// are attached, so the surface layers and values set there trigger neither validation nor
        /// a debounced calculation. IsBreTestMode is still false at this point, so
        /// ApplyWallTypeDefaults does run.
        /// </summary>
        public WallViewModel(UWall? wall = null)
        {
            _wall = wall ?? new UWall();
            // Only an empty wall gets the surface layers and masonry tie defaults; a wall that
            // arrives with layers keeps them as they are. A new empty wall ends with two layers:
            // Internal Surface Resistance at R 0.13 and External Surface Resistance at R 0.04, or
            // 0.13 for an internal partition.
            if (_wall.Elements.Count == 0)
            {
                ApplyWallTypeDefaults();
            }

            // Sync the legacy structure object type to the current wall type
            var uinfo = CurrentData.Instance?.SelectedUinfo;
            // The null-conditional access lets construction go ahead when there is no CurrentData
            // instance or no selected structure.
            if (uinfo != null)
            {
                uinfo.Type = GetWallTypeString(_wall.WallType);
            }

            _wall.PropertyChanged += Wall_PropertyChanged;
            _wall.Elements.ListChanged += Elements_ListChanged;

            // AddLayer, Calculate and AddAirLayer pass no CanExecute, so those three commands stay
            // enabled at all times.
            AddLayerCommand = new RelayCommand(AddLayer, null);
            CalculateCommand = new RelayCommand(Calculate, null);
            SelectMaterialCommand = new RelayCommand(SelectMaterial, CanSelectMaterial);
            MoveLayerUpCommand = new RelayCommand(MoveLayerUp, CanMoveLayerUp);
            MoveLayerDownCommand = new RelayCommand(MoveLayerDown, CanMoveLayerDown);
            DeleteLayerCommand = new RelayCommand(DeleteLayer, CanDeleteLayer);
            AddAirLayerCommand = new RelayCommand(AddAirLayer, null);

            // Runs once with the handlers attached, so the initial error set and HasErrors are
            // published before the view reads them.
            ValidateAll();
            UpdateGroupStates();
        }

        private UElement _selectedElement;
        /// <summary>
        /// Tracks one selected layer and keeps a PropertyChanged subscription on that layer only,
        /// moving it whenever the selection changes.
        /// </summary>
        public UElement SelectedElement
        {
            get => _selectedElement;
            set
            {
                if (_selectedElement != value)
                {
                    if (_selectedElement != null)
                    {
                        _selectedElement.PropertyChanged -= SelectedElement_PropertyChanged;
                    }

                    _selectedElement = value;

                    if (_selectedElement != null)
                    {
                        // Ensure we are subscribed
                        _selectedElement.PropertyChanged -= SelectedElement_PropertyChanged; // Remove if somehow double-subscribed
                        _selectedElement.PropertyChanged += SelectedElement_PropertyChanged;
                    }

                    // The two detail flags and IsLayerSelected read SelectedElement, so they are
                    // raised here. InvalidateRequerySuggested makes WPF ask again for CanExecute
                    // on the move, delete and material commands, whose answers depend on the
                    // selection.
                    OnPropertyChanged(nameof(SelectedElement));
                    OnPropertyChanged(nameof(IsLayerSelected));
                    OnPropertyChanged(nameof(IsAirGapDetailVisible));
                    OnPropertyChanged(nameof(IsFixingDetailVisible));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Re-raises SelectedElement only when IsBridged changes, so bindings on the whole selected
        /// layer re-evaluate; other layer property changes are not forwarded.
        /// </summary>
        private void SelectedElement_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UElement.IsBridged))
            {
                OnPropertyChanged(nameof(SelectedElement));
            }
        }
        public bool IsLayerSelected => SelectedElement != null;

        /// <summary>
        /// Both change handlers give Calculate(null) to this debouncer rather than calling it
        /// directly; Calculate flushes it when invoked with a non-null parameter.
        /// </summary>
        private readonly DebounceTimer _calculationDebouncer = new DebounceTimer(300); // 300ms debounce

        /// <summary>
        /// Enabled for any wall type in the list, which covers every type with an inherent cavity
        /// or gap; for other types it is enabled only when insulation is not "None".
        /// </summary>
        public bool IsAirGapEnabled
        {
            get
            {
                // If wall structure naturally has an air gap, always enable the box
                if (new[] {
                    UWall.WallTypes.TimberFramedInsulationBetweenStuds,
                    UWall.WallTypes.TimberFramedInsulationBetweenBeams,
                    UWall.WallTypes.LightSteelFrameColdFrame,
                    UWall.WallTypes.MasonryFullCavityFillInjected,
                    UWall.WallTypes.MasonryFullCavityFillSlabs,
                    UWall.WallTypes.MasonryPartialCavityFill,
                    UWall.WallTypes.TwinSkinMetalPanelBracketSystems,
                    UWall.WallTypes.TwinSkinMetalPanelSpacer,
                    UWall.WallTypes.LightSteelFrameHybrid,
                    UWall.WallTypes.LightSteelFrameWarmFrame,
                    UWall.WallTypes.InsulatedConcreteFormwork
                }.Contains(Wall.WallType))
                    return true;

                // A null InsulationType is not equal to "None", so it also enables the group.
                return !string.Equals(Wall.InsulationType, "None", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The two steel types and formwork are always enabled; every other type depends on
        /// insulation. For example, MasonrySolidWall with "None" gives false and with "External"
        /// gives true.
        /// </summary>
        public bool IsFixingEnabled
        {
            get
            {
                // If wall structure naturally has fixings (regardless of insulation), always enable
                if (Wall.WallType == UWall.WallTypes.LightSteelFrameHybrid ||
                    Wall.WallType == UWall.WallTypes.LightSteelFrameWarmFrame ||
                    Wall.WallType == UWall.WallTypes.InsulatedConcreteFormwork)
                    return true;

                return !string.Equals(Wall.InsulationType, "None", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The checks run in the reverse order from IsAirGapEnabled: any insulation enables the
        /// group first, then a fixed set of types enables it without insulation. For example,
        /// TimberFramedInsulationBetweenStuds with "None" stays disabled.
        /// </summary>
        public bool IsInsulationEnabled
        {
            get
            {
                // If insulation is explicitly set (Internal/External), always enable the box
                if (!string.Equals(Wall.InsulationType, "None", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return new[] {
                    UWall.WallTypes.MasonrySolidWall,
                    UWall.WallTypes.DiaphragmWall,
                    UWall.WallTypes.InternalPartitionWall,
                    UWall.WallTypes.MasonryFullCavityFillInjected,
                    UWall.WallTypes.TimberFramedWarmFrameOrHybrid,
                    UWall.WallTypes.MasonryFullCavityFillSlabs,
                    UWall.WallTypes.MasonryCavityWallUnfilled,
                    UWall.WallTypes.OtherExternalWallType
                }.Contains(Wall.WallType);
            }
        }

        /// <summary>
        /// The comparison ignores case, so "none" also counts; a null InsulationType reads as not
        /// none.
        /// </summary>
        private bool IsInsulationNone
        {
            get => string.Equals(Wall.InsulationType, "None", StringComparison.OrdinalIgnoreCase);
        }

        // Visibility Properties
        public bool IsVentilationVisible =>
            Wall.WallType != UWall.WallTypes.InternalPartitionWall &&
            Wall.WallType != UWall.WallTypes.StructuralInsulatedPanels &&
            Wall.WallType != UWall.WallTypes.CurtainWall &&
            Wall.WallType != UWall.WallTypes.MetalFacedCompositePanels;
        /// <summary>
        /// Only the three cavity-fill masonry types show wall-tie inputs, and ValidateAll checks
        /// the tie values only under this flag.
        /// </summary>
        public bool IsWallTieVisible => Wall.WallType == UWall.WallTypes.MasonryFullCavityFillInjected || Wall.WallType == UWall.WallTypes.MasonryFullCavityFillSlabs || Wall.WallType == UWall.WallTypes.MasonryPartialCavityFill;
        /// <summary>
        /// Constant false, so the rail inputs stay hidden for every wall type even though
        /// RailWidth, RailSpace and RailThickness remain bindable.
        /// </summary>
        public bool IsRailVisible => false;
        public bool IsBracketVisible => Wall.WallType == UWall.WallTypes.TwinSkinMetalPanelBracketSystems;
        /// <summary>
        /// Hidden for the listed panel, frame, formwork and rainscreen types. The default arm shows
        /// wind posts for the five masonry types, DiaphragmWall, OtherExternalWallType and any
        /// value not named in the switch.
        /// </summary>
        public bool IsWindPostVisible
        {
            get
            {
                return Wall.WallType switch
                {
                    WallTypes.InternalPartitionWall => false,
                    WallTypes.StructuralInsulatedPanels => false,
                    WallTypes.CurtainWall => false,
                    WallTypes.MetalFacedCompositePanels => false,
                    WallTypes.TwinSkinMetalPanelSpacer => false,
                    WallTypes.TwinSkinMetalPanelBracketSystems => false,
                    WallTypes.WallWithRainscreenCladding => false,
                    WallTypes.InsulatedConcreteFormwork => false,
                    WallTypes.TimberFramedInsulationBetweenStuds => false,
                    WallTypes.TimberFramedInsulationBetweenBeams => false,
                    WallTypes.TimberFramedWarmFrameOrHybrid => false,
                    WallTypes.LightSteelFrameColdFrame => false,
                    WallTypes.LightSteelFrameHybrid => false,
                    WallTypes.LightSteelFrameWarmFrame => false,
                    _ => true
                };
            }
        }
        /// <summary>
        /// Hidden only for the spacer twin-skin panels and the composite panels.
        /// </summary>
        public bool IsGridVisible => Wall.WallType != UWall.WallTypes.TwinSkinMetalPanelSpacer && Wall.WallType != UWall.WallTypes.MetalFacedCompositePanels;
        /// <summary>
        /// Studs apply to the cold-frame and hybrid steel types only; LightSteelFrameWarmFrame gets
        /// fixings but no stud inputs.
        /// </summary>
        public bool IsStudVisible => Wall.WallType == UWall.WallTypes.LightSteelFrameColdFrame || Wall.WallType == UWall.WallTypes.LightSteelFrameHybrid;
        public bool IsFormworkVisible => Wall.WallType == UWall.WallTypes.InsulatedConcreteFormwork;
        public bool IsRainscreenVisible => Wall.WallType == UWall.WallTypes.WallWithRainscreenCladding;
        public bool IsSheetProfileVisible => Wall.WallType == UWall.WallTypes.TwinSkinMetalPanelSpacer;
        public bool IsZSpacerVisible => Wall.WallType == UWall.WallTypes.TwinSkinMetalPanelSpacer;

        /// <summary>
        /// Checks run in order and the first match wins: sealed types are excluded, then masonry is
        /// shown only when insulated, then types with a built-in gap are shown. For example,
        /// MasonryCavityWallUnfilled with "None" falls through all three checks to false, and with
        /// "Internal" it is true. MasonryPartialCavityFill is shown regardless of insulation.
        /// </summary>
        public bool IsAirGapVisible
        {
            get
            {
                // Never show for sealed/factory panels or partitions
                if (Wall.WallType == UWall.WallTypes.InternalPartitionWall ||
                    Wall.WallType == UWall.WallTypes.StructuralInsulatedPanels ||
                    Wall.WallType == UWall.WallTypes.CurtainWall ||
                    Wall.WallType == UWall.WallTypes.MetalFacedCompositePanels ||
                    Wall.WallType == UWall.WallTypes.DiaphragmWall)
                    return false;

                // Masonry walls show the air gap group only when insulated
                if ((Wall.WallType == UWall.WallTypes.MasonrySolidWall ||
                     Wall.WallType == UWall.WallTypes.MasonryCavityWallUnfilled) && !IsInsulationNone)
                    return true;
                
                // Full-fill masonry likewise shows the gap only when insulated, even though
                // IsAirGapEnabled treats these types as always enabled.
                if ((Wall.WallType == UWall.WallTypes.MasonryFullCavityFillInjected || Wall.WallType == UWall.WallTypes.MasonryFullCavityFillSlabs) && !IsInsulationNone)
                    return true;

                // Wall structures that inherently contain an air gap
                if (Wall.WallType == UWall.WallTypes.MasonryPartialCavityFill || 
                    Wall.WallType == UWall.WallTypes.OtherExternalWallType || 
                    Wall.WallType == UWall.WallTypes.TwinSkinMetalPanelSpacer || 
                    Wall.WallType == UWall.WallTypes.LightSteelFrameWarmFrame || 
                    Wall.WallType == UWall.WallTypes.LightSteelFrameHybrid || 
                    Wall.WallType == UWall.WallTypes.LightSteelFrameColdFrame || 
                    Wall.WallType == UWall.WallTypes.TimberFramedWarmFrameOrHybrid || 
                    Wall.WallType == UWall.WallTypes.TimberFramedInsulationBetweenBeams || 
                    Wall.WallType == UWall.WallTypes.TimberFramedInsulationBetweenStuds)
                    return true;

                // Reached by uninsulated masonry and by types not named above, such as
                // InsulatedConcreteFormwork, WallWithRainscreenCladding and
                // TwinSkinMetalPanelBracketSystems.
                return false;
            }
        }

        /// <summary>
        /// Follows the same first-match pattern as IsAirGapVisible. The difference is that
        /// InsulatedConcreteFormwork shows fixings, while full-fill masonry, both twin-skin types,
        /// cold-frame steel and the timber stud and beam types are excluded up front.
        /// </summary>
        public bool IsFixingVisible
        {
            get
            {
                // Hide for structural/modern panels (pre-assembled/factory)
                if (Wall.WallType == UWall.WallTypes.InternalPartitionWall ||
                    Wall.WallType == UWall.WallTypes.StructuralInsulatedPanels ||
                    Wall.WallType == UWall.WallTypes.CurtainWall ||
                    Wall.WallType == UWall.WallTypes.MetalFacedCompositePanels ||
                    Wall.WallType == UWall.WallTypes.DiaphragmWall ||
                    Wall.WallType == UWall.WallTypes.TwinSkinMetalPanelSpacer ||
                    Wall.WallType == UWall.WallTypes.TwinSkinMetalPanelBracketSystems ||
                    Wall.WallType == UWall.WallTypes.WallWithRainscreenCladding ||
                    Wall.WallType == UWall.WallTypes.MasonryFullCavityFillInjected ||
                    Wall.WallType == UWall.WallTypes.MasonryFullCavityFillSlabs ||
                    Wall.WallType == UWall.WallTypes.TimberFramedInsulationBetweenStuds ||
                    Wall.WallType == UWall.WallTypes.TimberFramedInsulationBetweenBeams ||
                    Wall.WallType == UWall.WallTypes.LightSteelFrameColdFrame)
                    return false;

                // Solid and unfilled cavity masonry:
                // Show if there is insulation (which typically replaces the cavity/needs ties)
                // Hide if it's a standard cavity wall with no insulation (plain air gap)
                
                if ((Wall.WallType == UWall.WallTypes.MasonrySolidWall ||
                     Wall.WallType == UWall.WallTypes.MasonryCavityWallUnfilled)
                    && !IsInsulationNone)
                {
                    return true;
                }

                if (Wall.WallType == UWall.WallTypes.MasonryPartialCavityFill ||
                    Wall.WallType == UWall.WallTypes.OtherExternalWallType ||
                    Wall.WallType == UWall.WallTypes.InsulatedConcreteFormwork ||
                    Wall.WallType == UWall.WallTypes.LightSteelFrameWarmFrame ||
                    Wall.WallType == UWall.WallTypes.LightSteelFrameHybrid ||
                    Wall.WallType == UWall.WallTypes.TimberFramedWarmFrameOrHybrid)
                {
                    return true;
                }

                // For example, MasonrySolidWall with "None" ends here.
                return false;
            }
        }

        /// <summary>
        /// Depends only on the selected layer's name, not on the wall type; it is raised again
        /// whenever SelectedElement changes.
        /// </summary>
        public bool IsAirGapDetailVisible
        {
            get
            {
                if (SelectedElement == null) return false;
                
                // CAVITY: Explicit "air" in name (covers "air gap", "air layer", and insulation with "air")
                string name = SelectedElement.Name ?? "";
                // Matches "Air" or "Cavity" anywhere in the name, ignoring case, so "Air Layer",
                // "Unventilated air gap" and "Cavity" all qualify. A null name is treated as empty
                // and gives false.
                bool hasAir = name.AsSpan().Contains("Air".AsSpan(), StringComparison.OrdinalIgnoreCase) || 
                              name.AsSpan().Contains("Cavity".AsSpan(), StringComparison.OrdinalIgnoreCase);

                return hasAir;
            }
        }

        /// <summary>
        /// The first rule that fires decides whether fixing detail inputs apply to a layer.
        /// Surfaces and air or cavity layers never get them. Otherwise any layer gets them when the
        /// fixing group is visible, then a layer whose name equals the wall's insulation type, then
        /// any layer with conductivity below 0.1.
        /// </summary>
        public bool IsFixingDetailVisible
        {
            get
            {
                if (SelectedElement == null) return false;
                
                string name = SelectedElement.Name ?? "";
                
                // Exclusion: Explicit Surfaces or Cavities
                bool isSurface = string.Equals(SelectedElement.Category, "Surface", StringComparison.OrdinalIgnoreCase);
                bool hasAir = name.AsSpan().Contains("Air".AsSpan(), StringComparison.OrdinalIgnoreCase) || 
                              name.AsSpan().Contains("Cavity".AsSpan(), StringComparison.OrdinalIgnoreCase);
                
                if (isSurface || hasAir) return false;

                // 1. If the fixing group is generally visible (Standard fixings needed)
                if (IsFixingVisible)
                {
                    return true;
                }

                // 2. If the group is NOT visible, we only show details for SPECIFIC thermally bridging layers
                // (e.g. It IS the insulation layer, or it is a low-conductivity layer)
                
                bool isInsulationName = !string.IsNullOrEmpty(Wall.InsulationType) && 
                                        !string.Equals(Wall.InsulationType, "None", StringComparison.OrdinalIgnoreCase) &&
                                        string.Equals(name, Wall.InsulationType, StringComparison.OrdinalIgnoreCase);

                // With the fixing group hidden, a layer named "External" on a wall whose
                // InsulationType is "External" qualifies here. Layers that fall through to the
                // conductivity test split by value: brick at 0.77 gives false and insulation at
                // 0.04 gives true.
                if (isInsulationName)
                {
                    return true;
                }

                // Fallback: If no explicit name match, show for layers with a low conductivity
                return SelectedElement.ThermalConductivity < 0.1; 
            }
        }

        /// <summary>
        /// Maps onto the wall's stud depth, so the rail and stud inputs edit the same value. The
        /// 0.001 tolerance skips writes for tiny floating-point differences; a real write raises
        /// RailWidth and revalidates.
        /// </summary>
        public double RailWidth
        {
            get => Wall.StudDepth;
            set { if (Math.Abs(Wall.StudDepth - value) > 0.001) { Wall.StudDepth = value; OnPropertyChanged(nameof(RailWidth)); ValidateAll(); } }
        }

        /// <summary>
        /// Same pattern as RailWidth, backed by StudSpace.
        /// </summary>
        public double RailSpace
        {
            get => Wall.StudSpace;
            set { if (Math.Abs(Wall.StudSpace - value) > 0.001) { Wall.StudSpace = value; OnPropertyChanged(nameof(RailSpace)); ValidateAll(); } }
        }

        /// <summary>
        /// FlangeWidth is held as a string on the wall. The getter parses it with the current
        /// culture and shows 0 when it is empty or not a number; the setter writes it back with
        /// ToString in the same culture, so the round trip holds within one culture.
        /// </summary>
        public double RailThickness
        {
            get => double.TryParse(Wall.FlangeWidth, out double val) ? val : 0;
            // Unlike the other two rail setters, this one writes, notifies and revalidates even
            // when the value has not changed.
            set { Wall.FlangeWidth = value.ToString(); OnPropertyChanged(nameof(RailThickness)); ValidateAll(); }
        }

        private bool _isBreTestMode;
        /// <summary>
        /// Turning the mode on applies the full reset, template layers and an immediate
        /// calculation. Turning it off only reapplies the surface layers and masonry tie values, so
        /// values written by the BRE reset stay in place.
        /// </summary>
        public bool IsBreTestMode
        {
            get => _isBreTestMode;
            set
            {
                if (_isBreTestMode != value)
                {
                    _isBreTestMode = value;
                    OnPropertyChanged(nameof(IsBreTestMode));

                    // The field is set before the defaults run, so ApplyWallTypeDefaults already
                    // sees the mode as off when leaving it.
                    if (_isBreTestMode)
                    {
                        ApplyBreDefaults();
                    }
                    else
                    {
                        // Restore current wall type defaults when exiting BRE mode
                        ApplyWallTypeDefaults();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the two surface-resistance layers at the ends of the list and resets the masonry
        /// tie values, leaving every other layer alone. It does nothing in BRE mode, and the early
        /// return below also skips the twin-skin and composite types.
        /// </summary>
        private void ApplyWallTypeDefaults()
        {
            if (IsBreTestMode) return; // Don't apply if in BRE mode
            if (Wall == null) return;

            // Suppress events during batch updates to prevent cascading recalculations
            bool previousState = Wall.Elements.RaiseListChangedEvents;
            // With list events off, the inserts, moves and resistance updates below raise no
            // ListChanged, so Elements_ListChanged does not schedule a calculation for each step.
            Wall.Elements.RaiseListChangedEvents = false;

            try
            {
                // The return inside the try still runs the finally block, so event raising is
                // restored and bindings are reset even when nothing changes.
                if (Wall.WallType == UWall.WallTypes.TwinSkinMetalPanelSpacer || 
                    Wall.WallType == UWall.WallTypes.TwinSkinMetalPanelBracketSystems || 
                    Wall.WallType == UWall.WallTypes.MetalFacedCompositePanels)
                {
                    return; // Do not overwrite existing elements for Twin Skin / Composite Spacer types
                }

                // 1. Internal Surface Resistance
                var innerSurface = Wall.Elements.FirstOrDefault(e => e.Name == "Internal Surface Resistance");
                // Surface layers are found by exact, case-sensitive Name, the same test
                // IsFixedLayer uses.
                if (innerSurface == null)
                {
                    innerSurface = new UElement { Name = "Internal Surface Resistance", Thickness = 0, ThermalResistance = 0.13, Category = "Surface" };
                    Wall.Elements.Insert(0, innerSurface);
                }
                else
                {
                    innerSurface.ThermalResistance = 0.13;
                }

                // 2. External Surface Resistance
                double extRes = 0.04;
                // An internal partition gets 0.13 on both surfaces; every other type gets 0.04 on
                // the outside.
                if (Wall.WallType == UWall.WallTypes.InternalPartitionWall) extRes = 0.13;

                var outerSurface = Wall.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
                if (outerSurface == null)
                {
                    outerSurface = new UElement { Name = "External Surface Resistance", Thickness = 0, ThermalResistance = extRes, Category = "Surface" };
                    Wall.Elements.Add(outerSurface);
                }
                else
                {
                    outerSurface.ThermalResistance = extRes;
                    // Ensure at end
                    if (Wall.Elements.IndexOf(outerSurface) != Wall.Elements.Count - 1)
                    {
                        // Remove then Add moves the layer to the end; for example [Internal,
                        // External, Brick] becomes [Internal, Brick, External].
                        Wall.Elements.Remove(outerSurface);
                        Wall.Elements.Add(outerSurface);
                    }
                }

                // Reset Wall Tie defaults if applicable
                if (Wall.WallType == UWall.WallTypes.MasonrySolidWall || Wall.WallType == UWall.WallTypes.MasonryCavityWallUnfilled)
                {
                    // These are the same tie values SetWallTypeDefaults uses for these two types:
                    // 2.5 per m², cross-section 12.5 and lambda 17.
                    Wall.FixingNumber = 2.5;
                    Wall.FixingCrossSec = 12.5;
                    Wall.FixingLambda = 17.0;
                }
            }
            finally
            {
                // Restore event firing state
                Wall.Elements.RaiseListChangedEvents = previousState;
                
                // Notify binding manually if events were suppressed to ensure UI consistency
                // even though calculation triggers handle the main DataGrid update normally.
                if (previousState == true)
                {
                    // One Reset notification stands in for the suppressed ones, so the grid
                    // refreshes and Elements_ListChanged schedules a single calculation. If events
                    // were already off on entry, they stay off and no reset is sent.
                    Wall.Elements.ResetBindings();
                }
            }
        }

        /// <summary>
        /// The order matters. The property reset and per-type values come first, then WallElements
        /// builds the template layers, then the result is computed at once with a null parameter,
        /// so the debouncer is not flushed.
        /// </summary>
        private void ApplyBreDefaults()
        {
            // Set wall type defaults first
            SetWallTypeDefaults();
            
            ManageWallElements();
            Calculate(null);
        }

        /// <summary>
        /// Sets wall properties to their defaults based on the current wall type.
        /// </summary>
        private void SetWallTypeDefaults()
        {
            // Every common property is zeroed first, then the switch sets only what the current
            // type uses. FixingNumber, FixingCrossSec, SpaceInsulationThickness and
            // SpacerSeperation are not in the reset block, so they keep earlier values for types
            // whose case does not set them.
            if (Wall == null) return;

            // INITIALIZATION: Set a clean-slate state for common properties.
            // This prevents "bleeding" of values from a previous wall type (e.g. manually added shear connectors).
            Wall.InsulationType = "None";
            // Writing "None" here changes the inputs of every enabled and visibility flag that
            // reads InsulationType.
            Wall.NumPerMeterSquared = 0;
            Wall.FixingLambda = 0;
            Wall.FixingLayer = 0;
            Wall.AirLevel = 0;
            Wall.AirLayer = 0;
            Wall.StudSpace = 0;
            Wall.StudDepth = 0;
            Wall.WallTileLayer = 0;
            Wall.WallTilesLambda = 0;
            Wall.WallTilesCrossSection = 0;
            Wall.WallTilesNumber = 0;
            Wall.OffGroundJoistFlange50 = false;
            Wall.BracketsLayer = 0;
            Wall.WallBracketsNumber = 0;
            Wall.WallBracketCrossSection = 0;
            Wall.WallBracketLambda = 0;
            Wall.SheetProfileInsulationCompressed = false;
            Wall.SheetProfileDepth = 0;
            Wall.SheetProfileWidth = 0;
            Wall.SheetProfileSeperation = 0;
            Wall.RailSpace = 0;
            Wall.RailWidth = 0;
            Wall.RailThickness = 0;
            Wall.IncludeAdjFactions = false;
            Wall.ZSpacerDetailType = "";
            Wall.SpacerInsulationLambda = 0;
            Wall.SpacerInnerThickness = 0;
            Wall.SpacerOuterThickness = 0;
            Wall.FixingRecessed = 0;
            Wall.RainScreedArea = 0;
            Wall.RainScreedLength = 0;
            Wall.RainScreedThermalTransmittance = 0;
            Wall.PointThermalTransmittance = 0;

            switch (Wall.WallType)
            {
                case UWall.WallTypes.MasonrySolidWall:
                case UWall.WallTypes.MasonryCavityWallUnfilled:
                    Wall.FixingNumber = 2.5;
                    Wall.FixingCrossSec = 12.5;
                    Wall.FixingLambda = 17.0;
                    break;
                // The three cavity-fill types share the tie values 2.5, 80 and 17 and differ only
                // in layer indexes: tie layer 4, 3 and 4 and air layer 3, 3 and 4 for injected,
                // partial and slabs.
                case UWall.WallTypes.MasonryFullCavityFillInjected:
                    Wall.WallTilesNumber = 2.5;
                    Wall.WallTilesCrossSection = 80;
                    Wall.WallTilesLambda = 17.0;
                    Wall.WallTileLayer = 4;
                    Wall.AirLevel = 1;
                    Wall.AirLayer = 3;
                    break;
                case UWall.WallTypes.MasonryPartialCavityFill:
                    Wall.WallTilesNumber = 2.5;
                    Wall.WallTilesCrossSection = 80;
                    Wall.WallTilesLambda = 17.0;
                    Wall.WallTileLayer = 3;
                    Wall.AirLevel = 1;
                    Wall.AirLayer = 3;
                    break;
                case UWall.WallTypes.MasonryFullCavityFillSlabs:
                    Wall.WallTilesNumber = 2.5;
                    Wall.WallTilesCrossSection = 80;
                    Wall.WallTilesLambda = 17.0;
                    Wall.WallTileLayer = 4;
                    Wall.AirLevel = 1;
                    Wall.AirLayer = 4;
                    break;
                case UWall.WallTypes.DiaphragmWall:
                    Wall.FixingNumber = 2.0;
                    Wall.FixingCrossSec = 10.0;
                    Wall.FixingLambda = 50.0;
                    Wall.FixingLayer = 2;
                    Wall.AirLevel = 1;
                    Wall.AirLayer = 2;
                    break;
                case UWall.WallTypes.TimberFramedInsulationBetweenStuds:
                    Wall.AirLevel = 1;
                    Wall.AirLayer = 3;
                    break;
                case UWall.WallTypes.TimberFramedInsulationBetweenBeams:
                    Wall.AirLevel = 1;
                    Wall.AirLayer = 4;
                    break;
                case UWall.WallTypes.TimberFramedWarmFrameOrHybrid:
                    Wall.FixingNumber = 2.5;
                    Wall.FixingCrossSec = 12.0;
                    Wall.FixingLambda = 17.0;
                    Wall.FixingLayer = 5;
                    Wall.AirLevel = 1;
                    Wall.AirLayer = 3;
                    break;
                case UWall.WallTypes.LightSteelFrameColdFrame:
                    Wall.AirLevel = 1;
                    Wall.AirLayer = 2;
                    // These stud values are what RailSpace and RailWidth display, and the 50 mm
                    // flange flag satisfies the flange check in ValidateAll.
                    Wall.StudSpace = 400;
                    Wall.StudDepth = 150;
                    Wall.OffGroundJoistFlange50 = true;
                    break;
                case UWall.WallTypes.LightSteelFrameHybrid:
                    Wall.AirLevel = 0;
                    Wall.AirLayer = 4;
                    Wall.FixingLayer = 6;
                    Wall.FixingNumber = 3.0;
                    Wall.FixingCrossSec = 10.8;
                    Wall.FixingLambda = 17.0;
                    Wall.StudSpace = 600;
                    Wall.StudDepth = 100;
                    Wall.OffGroundJoistFlange50 = true;
                    break;
                case UWall.WallTypes.LightSteelFrameWarmFrame:
                    Wall.AirLevel = 0;
                    Wall.AirLayer = 6;
                    Wall.FixingLayer = 6;
                    Wall.FixingNumber = 3.0;
                    Wall.FixingCrossSec = 10.8;
                    Wall.FixingLambda = 17.0;
                    break;
                case UWall.WallTypes.TwinSkinMetalPanelBracketSystems:
                    Wall.AirLevel = 1;
                    Wall.AirLayer = 3;
                    Wall.BracketsLayer = 2;
                    Wall.WallBracketsNumber = 0.8;
                    Wall.WallBracketCrossSection = 55;
                    Wall.WallBracketLambda = 60;
                    Wall.SheetProfileInsulationCompressed = true;
                    Wall.SheetProfileDepth = 15;
                    Wall.SheetProfileWidth = 90;
                    Wall.SheetProfileSeperation = 600;
                    // These are the wall's own rail members, separate from the view model's
                    // RailSpace, RailWidth and RailThickness, which are backed by stud and flange
                    // values.
                    Wall.RailSpace = 1200;
                    Wall.RailWidth = 40;
                    Wall.RailThickness = 1.2;
                    Wall.IncludeAdjFactions = true;
                    break;
                case UWall.WallTypes.TwinSkinMetalPanelSpacer:
                    // The spacer type sets no AirLayer, so it stays at the 0 written by the reset
                    // block.
                    Wall.ZSpacerDetailType = "Detail A";
                    Wall.SpacerInsulationLambda = 0.04;
                    Wall.SpaceInsulationThickness = 150;
                    Wall.SpacerInnerThickness = 0.4;
                    Wall.SpacerOuterThickness = 0.7;
                    Wall.SpacerSeperation = 1800;
                    Wall.AirLevel = 1;
                    Wall.SheetProfileInsulationCompressed = true;
                    Wall.SheetProfileDepth = 20;
                    Wall.SheetProfileWidth = 90;
                    Wall.SheetProfileSeperation = 600;
                    break;
                case UWall.WallTypes.InsulatedConcreteFormwork:
                    Wall.AirLevel = 1;
                    Wall.AirLayer = 3;
                    Wall.FixingLayer = 2;
                    Wall.FixingNumber = 4.0;
                    Wall.FixingCrossSec = 10.0;
                    Wall.FixingLambda = 50.0;
                    Wall.FixingRecessed = 0; 
                    break;
                case UWall.WallTypes.WallWithRainscreenCladding:
                    // These non-zero values meet the rainscreen checks in ValidateAll, which apply
                    // only when RainScreedDefault is off.
                    Wall.RainScreedArea = 50;
                    Wall.RainScreedLength = 1;
                    Wall.RainScreedThermalTransmittance = 0.3;
                    Wall.NumPerMeterSquared = 2.8;
                    Wall.PointThermalTransmittance = 0.036;
                    break;
                case UWall.WallTypes.OtherExternalWallType:
                    Wall.FixingNumber = 4.0;
                    Wall.FixingCrossSec = 80;
                    Wall.FixingLambda = 17.0;
                    break;
                case UWall.WallTypes.MetalFacedCompositePanels:
                case UWall.WallTypes.CurtainWall:
                case UWall.WallTypes.StructuralInsulatedPanels:
                // These types, and any value not listed, keep the all-zero state from the reset
                // block.
                default:
                    break;
            }
        }

        /// <summary>
        /// Manages wall elements based on the current wall type.
        /// </summary>
        private void ManageWallElements()
        {
            // Fills the wall with the template layers for its type by calling
            // WallElements.ManageWallElements, with the shared SelectedUinfo set up temporarily
            // around that call.
            if (Wall == null) return;

            // Only manage elements for wall types that have specific element templates
            var wallTypeMap = new Dictionary<UWall.WallTypes, string>
            {
                { UWall.WallTypes.MasonrySolidWall, "Masony Solid Wall" },
                { UWall.WallTypes.MasonryCavityWallUnfilled, "Masony Cavity Wall Unfilled" },
                { UWall.WallTypes.MasonryFullCavityFillInjected, "MasonyFull Cavity fill Injected" },
                { UWall.WallTypes.MasonryFullCavityFillSlabs, "Masony Full Cavity Fill Slabs" },
                { UWall.WallTypes.MasonryPartialCavityFill, "Masony Partial Cavity Fill" },
                { UWall.WallTypes.DiaphragmWall, "Diaphragm Wall" },
                { UWall.WallTypes.TimberFramedInsulationBetweenStuds, "Timber Framed Insulation between Studs" },
                { UWall.WallTypes.TimberFramedInsulationBetweenBeams, "Timber Framed Insulation between Beams" },
                { UWall.WallTypes.TimberFramedWarmFrameOrHybrid, "Timber Framed warm Frame or Hybrid" },
                { UWall.WallTypes.LightSteelFrameColdFrame, "Light Steel Frame Cold Frame" },
                { UWall.WallTypes.LightSteelFrameHybrid, "Light Steel Frame Hybrid" },
                { UWall.WallTypes.LightSteelFrameWarmFrame, "Light Steel Frame Warm Frame" },
                { UWall.WallTypes.TwinSkinMetalPanelBracketSystems, "Twin Skin Metal Panel Bracket Systems" },
                { UWall.WallTypes.TwinSkinMetalPanelSpacer, "Twin Skin Metal Panel Spacer" },
                { UWall.WallTypes.StructuralInsulatedPanels, "Structural Insulated Panels" },
                { UWall.WallTypes.InsulatedConcreteFormwork, "Insulated Concrete FormWork" },
                { UWall.WallTypes.WallWithRainscreenCladding, "Wall with Rainscreen Cladding" },
                { UWall.WallTypes.InternalPartitionWall, "Internal Partition Wall" }
            };

            // OtherExternalWallType, MetalFacedCompositePanels and CurtainWall have no entry, so
            // their layers are left untouched.
            if (!wallTypeMap.ContainsKey(Wall.WallType))
            {
                // For wall types without specific elements (Other, MetalFaced, Curtain),
                // leave the elements untouched
                return;
            }

            // Use the WallElements class to manage wall elements
            var wallElements = new UValueCalculator.Classes.WallElements.WallElements();
            
            var uinfo = UValueCalculator.Classes.CurrentData.Instance.SelectedUinfo;
            
            bool previousState = Wall.Elements.RaiseListChangedEvents;
            Wall.Elements.RaiseListChangedEvents = false;

            try
            {
                // With no selected structure, no template is applied and only the event
                // suppression and reset run.
                if (uinfo != null)
                {
                    // The template key, UseDefault and DoCalcNow are swapped in only for the call
                    // and put back afterwards, so SelectedUinfo ends with the label it had before.
                    // DoCalcNow is false during the call, the opposite of what Calculate sets.
                    string oldType = uinfo.Type;
                    bool oldUseDefault = uinfo.UseDefault;
                    bool oldDoCalcNow = uinfo.DoCalcNow;
                    
                    // These keys are template names, a naming scheme separate from the labels
                    // GetWallTypeString returns.
                    uinfo.Type = wallTypeMap[Wall.WallType];
                    uinfo.UseDefault = true;
                    uinfo.DoCalcNow = false;
                    
                    wallElements.ManageWallElements(Wall);
                    
                    uinfo.Type = oldType;
                    uinfo.UseDefault = oldUseDefault;
                    uinfo.DoCalcNow = oldDoCalcNow;
                }
            }
            finally
            {
                Wall.Elements.RaiseListChangedEvents = previousState;
                if (previousState)
                {
                    Wall.Elements.ResetBindings();
                }
            }
        }
        
        /// <summary>
        /// Builds one layer from explicit values and appends it at the very end of the list, after
        /// any external surface layer. R is derived only when none is given, as thickness in mm
        /// divided by 1000 and then by conductivity: 100 mm at 0.04 gives 2.5.
        /// </summary>
        private void AddDefaultLayer(bool isBridged, string name, string category, double thick, double k, double bridgeK, double bridgePortion, double density, double heatFlow, double r, double bridgeR)
        {
            var layer = new UElement
            {
                IsBridged = isBridged,
                Name = name,
                Category = category,
                Thickness = thick,
                ThermalConductivity = k,
                BridgeConductivity = bridgeK,
                BridgePortion = bridgePortion,
                Density = density,
                HeatFlow = heatFlow,
                ThermalResistance = r,
                BridgeResistance = bridgeR
            };

            // Calculate R if not provided but Size/Lambda are (Standard layer logic)
            if (layer.ThermalResistance == 0 && layer.Thickness > 0 && layer.ThermalConductivity > 0)
            {
                layer.ThermalResistance = layer.Thickness / 1000 / layer.ThermalConductivity;
            }

            Wall.Elements.Add(layer);
        }

        /// <summary>
        /// The two surface layers are recognised by exact name only, and the move, delete and add
        /// commands all rely on this test.
        /// </summary>
        private bool IsFixedLayer(UElement element)
        {
            return element.Name == "Internal Surface Resistance" || element.Name == "External Surface Resistance";
        }

        /// <summary>
        /// For example, with [Internal, Brick, Insulation, External], Brick at index 1 equals
        /// minIndex 1 and cannot move up, while Insulation at index 2 can. Without a surface layer
        /// first, minIndex is 0.
        /// </summary>
        private bool CanMoveLayerUp(object? parameter)
        {
            if (SelectedElement == null) return false;
            if (IsFixedLayer(SelectedElement)) return false;
            
            int index = Wall.Elements.IndexOf(SelectedElement);
            // If Internal Surface Resistance exists, index 0 is that. We need to be > 0.
            
            var firstElement = Wall.Elements.FirstOrDefault();
            int minIndex = (firstElement != null && IsFixedLayer(firstElement)) ? 1 : 0;

            return index > minIndex;
        }

        /// <summary>
        /// RemoveAt then Insert raises two ListChanged events, each handed to the debouncer. The
        /// method relies on CanMoveLayerUp, because at index 0 the Insert would be given -1 and
        /// throw.
        /// </summary>
        private void MoveLayerUp(object? parameter)
        {
            var element = SelectedElement;
            if (element == null) return;
            int index = Wall.Elements.IndexOf(element);
            Wall.Elements.RemoveAt(index);
            Wall.Elements.Insert(index - 1, element);
            // If the grid cleared the selection when the item was removed, this restores it;
            // otherwise the setter sees the same object and does nothing.
            SelectedElement = element; // Keep selection
        }

        /// <summary>
        /// Four layers ending in External give maxIndex 2, so a layer at index 1 can move down and
        /// one at index 2 cannot, which keeps External last.
        /// </summary>
        private bool CanMoveLayerDown(object? parameter)
        {
            if (SelectedElement == null) return false;
            if (IsFixedLayer(SelectedElement)) return false;
            
            int index = Wall.Elements.IndexOf(SelectedElement);
            int count = Wall.Elements.Count;
            
            // If External Surface Resistance exists (last element), we need index < count - 2
            var lastElement = Wall.Elements.LastOrDefault();
            int maxIndex = (lastElement != null && IsFixedLayer(lastElement)) ? count - 2 : count - 1;

            return index < maxIndex;
        }

        /// <summary>
        /// Mirrors MoveLayerUp and relies on CanMoveLayerDown to keep index + 1 within the list
        /// after the removal.
        /// </summary>
        private void MoveLayerDown(object? parameter)
        {
            var element = SelectedElement;
            if (element == null) return;
            int index = Wall.Elements.IndexOf(element);
            Wall.Elements.RemoveAt(index);
            Wall.Elements.Insert(index + 1, element);
            SelectedElement = element; // Keep selection
        }

        private bool CanDeleteLayer(object? parameter)
        {
            if (SelectedElement == null) return false;
            // Protect fixed layers
            return !IsFixedLayer(SelectedElement);
        }

        /// <summary>
        /// Repeats the surface-layer check because Execute can be called without going through
        /// CanExecute first.
        /// </summary>
        private void DeleteLayer(object? parameter)
        {
            if (SelectedElement != null && !IsFixedLayer(SelectedElement))
            {
                Wall.Elements.Remove(SelectedElement);
            }
        }

        private bool CanSelectMaterial(object? parameter)
        {
            return SelectedElement != null;
        }

        /// <summary>
        /// Opens the material picker modally, and only a confirmed dialog changes the layer. It
        /// copies the conductivity and name, then recomputes R from the current thickness; for
        /// example, 150 mm at 0.03 gives R 5.0. A conductivity of 0 or less leaves the old R in
        /// place.
        /// </summary>
        private void SelectMaterial(object? parameter)
        {
            var window = new InsulationMaterialWindow();
            if (window.ShowDialog() == true)
            {
                if (SelectedElement != null)
                {
                    SelectedElement.ThermalConductivity = window.SelectedLambda;
                    SelectedElement.Name = window.SelectedMaterialName;
                    
                    // Refresh R-value
                    if (SelectedElement.ThermalConductivity > 0)
                    {
                         SelectedElement.ThermalResistance = SelectedElement.Thickness / 1000 / SelectedElement.ThermalConductivity;
                    }
                }
            }
        }

        /// <summary>
        /// A new layer starts at 100 mm and 0.04, so R = 100 / 1000 / 0.04 = 2.5. It goes just
        /// before the external surface layer when that layer is last, so [Internal, Brick,
        /// External] becomes [Internal, Brick, New Layer, External].
        /// </summary>
        private void AddLayer(object? parameter)
        {
            var newElement = new UElement
            {
                Name = "New Layer",
                Description = "Description",
                Thickness = 100,
                ThermalConductivity = 0.04,
                Category = "Wall"
            };
            
            // Initial calc
            newElement.ThermalResistance = newElement.Thickness / 1000 / newElement.ThermalConductivity;
            
            // If the last element is a fixed surface layer, insert before it; otherwise append
            if (Wall.Elements.Count > 0 && IsFixedLayer(Wall.Elements.Last()))
            {
                Wall.Elements.Insert(Wall.Elements.Count - 1, newElement);
            }
            else
            {
                Wall.Elements.Add(newElement);
            }
        }

        /// <summary>
        /// The air layer takes a fixed R of 0.17 that does not follow its 25 mm thickness. Once it
        /// is selected below, "Air" in its name makes IsAirGapDetailVisible true and
        /// IsFixingDetailVisible false.
        /// </summary>
        private void AddAirLayer(object? parameter)
        {
            var newAir = new UElement
            {
                Name = "Air Layer",
                Description = "Air Layer",
                IsAirLayer = true,
                Thickness = 25,
                ThermalResistance = 0.17, // Standard air gap resistance BS EN ISO 6946
                Category = "Air"
            };

            if (Wall.Elements.Count > 0 && IsFixedLayer(Wall.Elements.Last()))
            {
                Wall.Elements.Insert(Wall.Elements.Count - 1, newAir);
            }
            else
            {
                Wall.Elements.Add(newAir);
            }
            
            SelectedElement = newAir; // Focus on the new layer
        }

        /// <summary>
        /// Placement follows AddLayer. The name falls back from ElementName to Description to
        /// "Unknown Material", and missing numbers default to 100 mm and 0.04. The layer counts as
        /// bridged only when BridgeWidth has a value above 0, because a null width compares false.
        /// It is an air layer when "Air" appears in its element name, element type or description.
        /// </summary>
        public void AddLayerFromMaterial(MaterialElement material)
        {
            if (material == null) return;

             // Create a new UElement with material properties
            var newElement = new UElement
            {
                Name = string.IsNullOrWhiteSpace(material.ElementName) ? (string.IsNullOrWhiteSpace(material.Description) ? "Unknown Material" : material.Description) : material.ElementName,
                Description = material.Description,
                Thickness = material.Thickness ?? 100,
                ThermalConductivity = material.Conductivity ?? 0.04,
                ThermalResistance = material.ThermalResistance ?? 0,
                Category = "Wall", // Default to Wall
                Density = material.Density ?? 0,
                HeatFlow = material.SpecificHeatCapacity ?? 0,
                
                // Bridging logic
                IsBridged = material.BridgeWidth > 0,
                BridgeName = material.BridgeName,
                BridgeConductivity = material.BridgeConductivity ?? 0,
                BridgeResistance = material.BridgeResistance ?? 0,
                BridgeWidth = material.BridgeWidth ?? 0,
                Width = material.NonBridgeWidth ?? 0,   // Base dimensions
                Height = material.NonBridgeHeight ?? 0,

                // Air detection
                IsAirLayer = material.ElementName.AsSpan().Contains("Air".AsSpan(), StringComparison.OrdinalIgnoreCase) || 
                             material.ElementType.AsSpan().Contains("Air".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                             (material.Description != null && material.Description.AsSpan().Contains("Air".AsSpan(), StringComparison.OrdinalIgnoreCase))
            };

            // Calculate effective resistance for display/total
            if (newElement.ThermalConductivity > 0 && newElement.Thickness > 0 && newElement.ThermalResistance == 0)
            {
                // An R given by the material wins; otherwise it is derived, so 50 mm at 0.035
                // gives about 1.43.
                newElement.ThermalResistance = newElement.Thickness / 1000 / newElement.ThermalConductivity;
            }

            if (Wall.Elements.Count > 0 && IsFixedLayer(Wall.Elements.Last()))
            {
                Wall.Elements.Insert(Wall.Elements.Count - 1, newElement);
            }
            else
            {
                Wall.Elements.Add(newElement);
            }
        }

        /// <summary>
        /// Runs the wall's U-value calculation synchronously and publishes the result by raising
        /// Wall. A non-null parameter marks a command invocation and flushes the debouncer first,
        /// while the debounced and BRE paths pass null. Any exception is reported in a message box
        /// instead of propagating.
        /// </summary>
        private void Calculate(object? parameter)
        {
            if (parameter != null)
            {
                _calculationDebouncer.Flush();
            }

            try
            {
                // Set DoCalcNow on SelectedUinfo as soon as possible to prevent legacy DataGrid handlers from calculating prematurely
                if (CurrentData.Instance.SelectedUinfo != null)
                {
                    // DoCalcNow is true only while the calculation runs, and the finally block
                    // resets it whether the calculation succeeds or throws.
                    CurrentData.Instance.SelectedUinfo.DoCalcNow = true;
                }
                // Recalculate using the wall element values loaded in the DataGrid.
                _wall.CalculationUValue();
                // Bindings that reach result members through Wall re-read them after this
                // notification.
                OnPropertyChanged(nameof(Wall));
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error calculating: {ex.Message}");
            }
            finally
            {
                // Ensure DoCalcNow is properly reset when done
                if (CurrentData.Instance.SelectedUinfo != null)
                {
                    CurrentData.Instance.SelectedUinfo.DoCalcNow = false;
                }
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        /// <summary>
        /// True while any key remains; ValidateAll only ever adds keys that hold at least one
        /// message.
        /// </summary>
        public bool HasErrors => _errors.Any();

        /// <summary>
        /// Returns the live message list for a UWall member name, or null for an empty name or a
        /// key with no errors.
        /// </summary>
        public IEnumerable GetErrors(string? propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return null;

            if (_errors.TryGetValue(propertyName, out var errors))
                return errors;

            return null;
        }

        /// <summary>
        /// A snapshot of every message across all keys, rebuilt on each read and raised at the end
        /// of each ValidateAll pass.
        /// </summary>
        public IEnumerable<string> FlattenedErrors => _errors.Values.SelectMany(x => x).ToList();

        /// <summary>
        /// Each rule group runs only when its inputs are shown, and for ties and fixings only when
        /// the part is not plastic, so hidden fields never hold errors. Keys are UWall member names
        /// taken with nameof.
        /// </summary>
        private void ValidateAll()
        {
            // All errors are rebuilt from scratch on each pass, so removed problems disappear.
            // ErrorsChanged is raised for the keys added again in AddError, and at the end for
            // the keys that no longer hold an error.
            var previousKeys = _errors.Keys.ToList();
            // Clearing first means AddError sees every key as new and raises ErrorsChanged for it,
            // even when the same error existed before.
            _errors.Clear();

            // Wall Ties Validation
            if (IsWallTieVisible && !Wall.IsPlasticTie)
            {
                if (Wall.WallTilesNumber <= 0) AddError(nameof(Wall.WallTilesNumber), "Number of ties per m² must be > 0");
                if (Wall.WallTilesCrossSection <= 0) AddError(nameof(Wall.WallTilesCrossSection), "Tie cross-sectional area must be > 0");
                if (Wall.WallTilesLambda <= 0) AddError(nameof(Wall.WallTilesLambda), "Tie thermal conductivity (Lambda) must be > 0");
                if (Wall.WallTileLayer < 0) AddError(nameof(Wall.WallTileLayer), "Tie layer index must be >= 0");
            }

            // Stud Validation
            if (IsStudVisible)
            {
                if (Wall.StudDepth <= 0) AddError(nameof(Wall.StudDepth), "Stud depth must be > 0");
                if (Wall.StudSpace <= 0) AddError(nameof(Wall.StudSpace), "Stud spacing must be > 0");
                // Either flange flag satisfies this check, and the error is reported under the 50
                // mm flag.
                if (!Wall.OffGroundJoistFlange50 && !Wall.OffGroundJoistFlange80) AddError(nameof(Wall.OffGroundJoistFlange50), "Please select a flange width (50mm or 80mm)");
            }

            // Formwork Validation
            if (IsFormworkVisible)
            {
                if (!Wall.FormworkPlastic && !Wall.FormworkMetal) AddError(nameof(Wall.FormworkPlastic), "Please select a connector type (Plastic or Metal)");
                if (Wall.FormworkDeltaU < 0) AddError(nameof(Wall.FormworkDeltaU), "Formwork Delta U cannot be negative");
            }

            // Rainscreen Validation
            if (IsRainscreenVisible && !Wall.RainScreedDefault)
            {
                if (Wall.RainScreedLength <= 0) AddError(nameof(Wall.RainScreedLength), "Rainscreen length must be > 0");
                if (Wall.RainScreedArea <= 0) AddError(nameof(Wall.RainScreedArea), "Rainscreen area must be > 0");
                if (Wall.RainScreedThermalTransmittance <= 0) AddError(nameof(Wall.RainScreedThermalTransmittance), "Thermal transmittance must be > 0");
                if (Wall.NumPerMeterSquared <= 0) AddError(nameof(Wall.NumPerMeterSquared), "Number of brackets per m² must be > 0");
                if (Wall.PointThermalTransmittance <= 0) AddError(nameof(Wall.PointThermalTransmittance), "Point thermal transmittance must be > 0");
            }

            // Sheet Profile Validation
            if (IsSheetProfileVisible)
            {
                if (Wall.SheetProfileSeperation <= 0) AddError(nameof(Wall.SheetProfileSeperation), "Sheet profile separation must be > 0");
                if (Wall.SheetProfileDepth <= 0) AddError(nameof(Wall.SheetProfileDepth), "Sheet profile depth must be > 0");
                if (Wall.SheetProfileWidth <= 0) AddError(nameof(Wall.SheetProfileWidth), "Sheet profile width must be > 0");
            }

            // Z Spacer Validation
            if (IsZSpacerVisible)
            {
                if (Wall.SpacerInsulationLambda <= 0) AddError(nameof(Wall.SpacerInsulationLambda), "Spacer insulation lambda must be > 0");
                if (Wall.SpaceInsulationThickness <= 0) AddError(nameof(Wall.SpaceInsulationThickness), "Insulation thickness must be > 0");
                if (Wall.SpacerSeperation <= 0) AddError(nameof(Wall.SpacerSeperation), "Spacer separation must be > 0");
                if (Wall.SpacerOuterThickness < 0) AddError(nameof(Wall.SpacerOuterThickness), "Outer thickness cannot be negative");
                if (Wall.SpacerInnerThickness < 0) AddError(nameof(Wall.SpacerInnerThickness), "Inner thickness cannot be negative");
            }

            // Fixings Validation
            if (IsFixingVisible && IsFixingEnabled && !Wall.IsPlasticFixing)
            {
                if (Wall.FixingNumber <= 0) AddError(nameof(Wall.FixingNumber), "Number of fixings per m² must be > 0");
                if (Wall.FixingCrossSection <= 0) AddError(nameof(Wall.FixingCrossSection), "Fixing cross-section must be > 0");
                if (Wall.FixingLambda <= 0) AddError(nameof(Wall.FixingLambda), "Fixing lambda must be > 0");
            }

            // Air Gap Validation
            if (IsAirGapVisible && IsAirGapEnabled)
            {
                // AirLevel must be 0, 1 or 2; a value such as 3 or -1 adds an error.
                if (Wall.AirLevel < 0 || Wall.AirLevel > 2) AddError(nameof(Wall.AirLevel), "Air level must be 0 (none), 1 (well installed), or 2 (poorly installed)");
            }

            // Wind Post Validation
            if (Wall.IncludeWindPost && IsWindPostVisible)
            {
                if (Wall.WindPostLambda <= 0) AddError(nameof(Wall.WindPostLambda), "Wind post lambda must be > 0");
                if (Wall.WindPostArea <= 0) AddError(nameof(Wall.WindPostArea), "Wind post area/width must be > 0");
                if (Wall.WindPostLength <= 0) AddError(nameof(Wall.WindPostLength), "Wind post length must be > 0");
            }

            // Check if wall has any layers
            if (Wall.Elements == null || Wall.Elements.Count == 0)
            {
                // The "Elements" key matches no bound member name, but the message still reaches
                // HasErrors and FlattenedErrors.
                AddError("Elements", "Wall must have at least one layer");
            }

            // Keys that had errors on the last pass but have none now get ErrorsChanged, so bound
            // controls clear their error state.
            foreach (var key in previousKeys.Where(k => !_errors.ContainsKey(k))) OnErrorsChanged(key);
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(FlattenedErrors));
        }

        /// <summary>
        /// Creates the key's list on first use and ignores a message already present, so a repeated
        /// rule adds its message once and raises ErrorsChanged once.
        /// </summary>
        private void AddError(string propertyName, string error)
        {
            if (!_errors.ContainsKey(propertyName))
                _errors[propertyName] = new List<string>();

            if (!_errors[propertyName].Contains(error))
            {
                _errors[propertyName].Add(error);
                OnErrorsChanged(propertyName);
            }
        }

        protected virtual void OnErrorsChanged(string? propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The WallType branch reapplies defaults, syncs the SelectedUinfo label and refreshes
        /// every visibility flag, and InsulationType refreshes the enabled flags. Every handled
        /// change then revalidates and schedules a debounced calculation.
        /// </summary>
        private void Wall_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UWall.UValue) || 
                e.PropertyName == nameof(UWall.UValueRounded) ||
                e.PropertyName == nameof(UWall.TotalHeatCapacity) ||
                e.PropertyName == nameof(UWall.RUpper) ||
                e.PropertyName == nameof(UWall.RLower))
            {
                // Result members change when the wall is calculated; reacting to them here would
                // schedule another calculation after each one.
                return;
            }

            if (e.PropertyName == nameof(UWall.WallType))
            {
                // In BRE mode, ApplyBreDefaults already calculates immediately, and the debounced
                // calculation at the end of this handler runs again afterwards.
                if (IsBreTestMode)
                {
                    ApplyBreDefaults();
                }
                else
                {
                    ApplyWallTypeDefaults();
                }

                // Sync the legacy structure object type to prevent override in legacy calculation
                var uinfo = CurrentData.Instance?.SelectedUinfo;
                if (uinfo != null)
                {
                    // Stores the label form of the type, not the template key that
                    // ManageWallElements passes only for the duration of its call.
                    uinfo.Type = GetWallTypeString(_wall.WallType);
                }

                // The visibility flags are computed properties, so each must be raised by name
                // when the type changes.
                OnPropertyChanged(nameof(IsWallTieVisible));
                OnPropertyChanged(nameof(IsRailVisible));
                OnPropertyChanged(nameof(IsBracketVisible));
                OnPropertyChanged(nameof(IsWindPostVisible));
                OnPropertyChanged(nameof(IsGridVisible));
                OnPropertyChanged(nameof(IsStudVisible));
                OnPropertyChanged(nameof(IsFormworkVisible));
                OnPropertyChanged(nameof(IsRainscreenVisible));
                OnPropertyChanged(nameof(IsSheetProfileVisible));
                OnPropertyChanged(nameof(IsZSpacerVisible));
                OnPropertyChanged(nameof(IsAirGapVisible));
                OnPropertyChanged(nameof(IsFixingVisible));
                OnPropertyChanged(nameof(IsVentilationVisible));
                UpdateGroupStates();
            }
            // Insulation feeds the enabled flags and the air gap and fixing visibility, but none
            // of the type-only visibility flags.
            if (e.PropertyName == nameof(UWall.InsulationType))
            {
                UpdateGroupStates();
            }

            // Validation runs on every handled change, because the rules read many wall members,
            // not only the one that changed.
            ValidateAll();
            _calculationDebouncer.Debounce(() => Calculate(null));
        }

        /// <summary>
        /// Any list change, including item edits on layers and the Reset sent by ResetBindings,
        /// goes to the debouncer; this handler does not call ValidateAll.
        /// </summary>
        private void Elements_ListChanged(object? sender, ListChangedEventArgs e) => _calculationDebouncer.Debounce(() => Calculate(null));

        /// <summary>
        /// Raises the five flags that depend on InsulationType as well as on the wall type.
        /// </summary>
        private void UpdateGroupStates()
        {
            OnPropertyChanged(nameof(IsAirGapEnabled));
            OnPropertyChanged(nameof(IsFixingEnabled));
            OnPropertyChanged(nameof(IsInsulationEnabled));
            OnPropertyChanged(nameof(IsAirGapVisible));
            OnPropertyChanged(nameof(IsFixingVisible));
        }
        /// <summary>
        /// Converts a wall type to the label stored in SelectedUinfo.Type; a value with no arm
        /// falls back to its enum name.
        /// </summary>
        private string GetWallTypeString(UWall.WallTypes type)
        {
            return type switch
            {
                UWall.WallTypes.MasonrySolidWall => "Masonry Wall",
                UWall.WallTypes.MasonryCavityWallUnfilled => "Masonry (Unfilled Cavity)",
                UWall.WallTypes.MasonryFullCavityFillInjected => "Masonry (Full Injected)",
                UWall.WallTypes.MasonryFullCavityFillSlabs => "Masonry (Full Slabs)",
                UWall.WallTypes.MasonryPartialCavityFill => "Masonry (Partial Fill)",
                UWall.WallTypes.DiaphragmWall => "Diaphragm Wall",
                UWall.WallTypes.TimberFramedInsulationBetweenStuds => "Timber Frame (Studs)",
                UWall.WallTypes.TimberFramedInsulationBetweenBeams => "Timber Frame (Beams)",
                UWall.WallTypes.TimberFramedWarmFrameOrHybrid => "Timber Frame Wall",
                UWall.WallTypes.LightSteelFrameColdFrame => "Steel Frame (Cold)",
                UWall.WallTypes.LightSteelFrameHybrid => "Steel Frame (Hybrid)",
                UWall.WallTypes.LightSteelFrameWarmFrame => "Light Steel Frame Wall",
                UWall.WallTypes.MetalFacedCompositePanels => "Composite Metal Wall",
                UWall.WallTypes.TwinSkinMetalPanelBracketSystems => "Metal Panel (Bracket)",
                UWall.WallTypes.TwinSkinMetalPanelSpacer => "Metal Panel (Spacer)",
                UWall.WallTypes.CurtainWall => "Curtain Wall",
                UWall.WallTypes.StructuralInsulatedPanels => "SIP Wall",
                UWall.WallTypes.InsulatedConcreteFormwork => "ICF Wall",
                UWall.WallTypes.WallWithRainscreenCladding => "Rainscreen Wall",
                UWall.WallTypes.OtherExternalWallType => "Other External Wall",
                UWall.WallTypes.InternalPartitionWall => "Intermediate Partition",
                _ => type.ToString()
            };
        }
    }
}
