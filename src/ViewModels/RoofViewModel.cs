/*
 * Backs a roof editing view: it wraps a URoof and exposes option lists, visibility flags and
 * commands for binding, and keeps the roof's layer list and type-specific inputs consistent.
 * Changes reach it through two handlers attached to the current roof. A RoofType change refreshes
 * the visibility flags and rewrites that type's default inputs. Edits to calculation inputs or to
 * the element list schedule a debounced call to Calculate. Calculate first puts the internal and
 * external surface resistance layers back at the ends of the list, then asks the roof for its
 * U-value while DoCalcNow is raised on the shared CurrentData selection. ValidateAll reruns after
 * roof changes and feeds both INotifyDataErrorInfo and the flat FlattenedErrors list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using UValueCalculator.Classes;
using UValueCalculator.Classes.RoofElements;
using UValueCalculator.Views;
using UValueCalculator.Helpers;

namespace UValueCalculator.ViewModels
{
    /// <summary>
    /// Acts as its own error source: WPF bindings query GetErrors for a property name and listen to
    /// ErrorsChanged, while FlattenedErrors gives the view one list of every current message.
    /// </summary>
    public class RoofViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// Assigned directly by the constructor so that no setter logic runs there; afterwards
        /// changes go through Roof so the event handlers move along with it.
        /// </summary>
        private URoof _roof;
        /// <summary>
        /// Backing field for the layer being edited; the setter attaches
        /// SelectedElement_PropertyChanged to whichever element is held here.
        /// </summary>
        private UElement _selectedElement;
        /// <summary>
        /// Maps a URoof property name to its messages; it is rebuilt from empty on every
        /// ValidateAll, and an absent key means that property has no error.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
        /// <summary>
        /// Shared by both change handlers, so a burst of roof or list edits collapses into queued
        /// Calculate calls on this one timer; it is constructed with 300.
        /// </summary>
        private readonly DebounceTimer _calculationDebouncer = new DebounceTimer(300);
        /// <summary>
        /// Fixed option lists exposed for binding; nothing in this class reads them back, and only
        /// SpacerDetailTypes has a counterpart here, because SetFrameSpecificDefaults writes
        /// "Detail A" into the roof.
        /// </summary>
        public ObservableCollection<string> HatchTypes { get; } = new ObservableCollection<string> { "Uninsulated", "Insulated50mm", "Insulated100mm" };
        public ObservableCollection<string> SpacerDetailTypes { get; } = new ObservableCollection<string> { "Detail A", "Detail B", "Detail C" };
        public ObservableCollection<string> AirLayerLevels { get; } = new ObservableCollection<string> { "Level 0", "Level 1", "Level 2" };
        public ObservableCollection<string> RoofCorrectionTypes { get; } = new ObservableCollection<string> { "None", "Correction 1", "Correction 2" };
        public List<string> AirOrientationList { get; } = new List<string> { "Horizontal", "Vertical" };
        public List<string> AirVentilationList { get; } = new List<string> { "Unventilated", "Slightly Ventilated", "Well Ventilated" };
        /// <summary>
        /// Emissivity choices are kept as strings, so any conversion to a number happens wherever
        /// the selected value is consumed.
        /// </summary>
        public List<string> EmissivityPresetsList { get; } = new List<string> { "0.90", "0.80", "0.60", "0.20", "0.10", "0.05" };

        /// <summary>
        /// Replacing the roof rebinds the handlers and refreshes visibility and errors, but unlike
        /// a RoofType change it leaves the incoming roof's inputs as they are and starts no
        /// calculation.
        /// </summary>
        public URoof Roof
        {
            get { return _roof; }
            set
            {
                // Assigning the same instance again does nothing, so the handlers are never
                // attached twice to one roof.
                if (_roof != value)
                {
                    // The handlers move from the outgoing roof to the new one, as the constructor
                    // attached them.
                    if (_roof != null)
                    {
                        _roof.PropertyChanged -= Roof_PropertyChanged;
                        _roof.Elements.ListChanged -= Elements_ListChanged;
                    }
                    _roof = value;
                    if (_roof != null)
                    {
                        _roof.PropertyChanged += Roof_PropertyChanged;
                        _roof.Elements.ListChanged += Elements_ListChanged;
                    }
                    // The Roof notification comes first so the view re-reads the new roof before
                    // the visibility flags and error state, which both depend on it, are raised.
                    OnPropertyChanged();
                    UpdateVisibilityProperties();
                    ValidateAll();
                }
            }
        }

        
        /// <summary>
        /// Enumerates every RoofTypes value afresh on each read, in declaration order, for the roof
        /// type picker.
        /// </summary>
        public IEnumerable<URoof.RoofTypes> RoofTypesList => Enum.GetValues(typeof(URoof.RoofTypes)).Cast<URoof.RoofTypes>();

        // Commands
        public ICommand AddLayerCommand { get; }
        /// <summary>
        /// Every command is created once in the constructor; only the move and delete commands
        /// carry a CanExecute check, and the others can always run.
        /// </summary>
        public ICommand CalculateCommand { get; }
        public ICommand SelectMaterialCommand { get; }
        public ICommand MoveLayerUpCommand { get; }
        public ICommand MoveLayerDownCommand { get; }
        public ICommand DeleteLayerCommand { get; }
        public ICommand AddAirLayerCommand { get; }

        // Selected element for editing
        public UElement SelectedElement
        {
            get { return _selectedElement; }
            set
            {
                // Setting the same element again is a no-op, so MoveLayerUp and MoveLayerDown can
                // reassign the moved element without duplicate notifications.
                if (_selectedElement != value)
                {
                    if (_selectedElement != null)
                    {
                        _selectedElement.PropertyChanged -= SelectedElement_PropertyChanged;
                    }
                    _selectedElement = value;
                    if (_selectedElement != null)
                    {
                        // Detaching before attaching ensures the handler is held at most once even
                        // if this element was subscribed earlier.
                        _selectedElement.PropertyChanged -= SelectedElement_PropertyChanged;
                        _selectedElement.PropertyChanged += SelectedElement_PropertyChanged;
                    }
                    // Every flag that reads SelectedElement is raised here, because WPF has no way
                    // to see that computed properties depend on the selection.
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsLayerSelected));
                    OnPropertyChanged(nameof(IsAirGapDetailVisible));
                    OnPropertyChanged(nameof(IsFixingDetailVisible));
                    OnPropertyChanged(nameof(IsBridgingDetailVisible));
                    OnPropertyChanged(nameof(IsDetailsSectionVisible));
                    // Asks WPF to re-run the CanExecute checks, since CanMoveLayerUp,
                    // CanMoveLayerDown and CanDeleteLayer all read the selection.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// IsBridged, IsAirLayer, the name and the conductivity change the panels shown here. Other
        /// element edits reach the calculation through the element list's ListChanged.
        /// </summary>
        private void SelectedElement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UElement.IsBridged))
            {
                // Raising SelectedElement itself makes bindings whose path runs through the
                // selected element re-read it as well as the bridging panel flag.
                OnPropertyChanged(nameof(SelectedElement));
                OnPropertyChanged(nameof(IsBridgingDetailVisible));
            }
            if (e.PropertyName == nameof(UElement.IsAirLayer) || e.PropertyName == nameof(UElement.Name))
            {
                OnPropertyChanged(nameof(IsAirGapDetailVisible));
            }
            // Name feeds the Air/Cavity exclusion and ThermalConductivity feeds the
            // low-conductivity fallback in IsFixingDetailVisible; a Category change is not
            // watched, so that flag stays stale until the selection or roof type changes.
            if (e.PropertyName == nameof(UElement.Name) || e.PropertyName == nameof(UElement.ThermalConductivity))
            {
                OnPropertyChanged(nameof(IsFixingDetailVisible));
            }
        }

        // Properties for visibility control
        public bool IsLayerSelected => SelectedElement != null;

        /// <summary>
        /// True only when a layer is selected and that layer is marked as bridged;
        /// AddLayerFromMaterial sets IsBridged when the material has a positive bridge width.
        /// </summary>
        public bool IsBridgingDetailVisible
        {
            get
            {
                return SelectedElement != null && SelectedElement.IsBridged;
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins. Surface layers whose Category
        /// is ESA or ISA are excluded, then names containing Air or Cavity, then any roof type in
        /// IsFixingVisible shows the panel, and otherwise only layers below 0.1 conductivity do.
        /// For example, a layer with lambda 0.035 on a MetalFacedCompositePanel roof passes only
        /// the fallback and shows; one with lambda 0.5 on the same roof does not.
        /// </summary>
        public bool IsFixingDetailVisible
        {
            get
            {
                if (SelectedElement == null) return false;
                // A null name becomes empty so the span searches below cannot fail and simply find
                // nothing.
                string name = SelectedElement.Name ?? "";

                // Explicitly exclude internal/external surface adjusting
                if (string.Equals(SelectedElement.Category, "ESA", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(SelectedElement.Category, "ISA", StringComparison.OrdinalIgnoreCase))
                    return false;

                // Explicitly exclude air gaps
                if (name.AsSpan().Contains("Air".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                    name.AsSpan().Contains("Cavity".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    return false;

                // If the specific roof type usually has a fixing layer, keep it visible
                if (IsFixingVisible) return true;

                // Fallback: low-conductivity layers show fixing details
                if (SelectedElement.ThermalConductivity < 0.1) return true;

                return false;
            }
        }

        /// <summary>
        /// Decided only from the layer's name, matching Air or Cavity case-insensitively, so it
        /// ignores the IsAirLayer flag that AddAirLayer and AddLayerFromMaterial set.
        /// </summary>
        public bool IsAirGapDetailVisible
        {
            get
            {
                if (SelectedElement == null) return false;
                string name = SelectedElement.Name ?? "";
                return name.AsSpan().Contains("Air".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                       name.AsSpan().Contains("Cavity".AsSpan(), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The details section shows when a layer is selected or the roof type brings any
        /// type-specific panel; the test is an OR across the flags, so one true flag is enough.
        /// </summary>
        public bool IsDetailsSectionVisible => IsLayerSelected || IsSpacerVisible || IsSheetProfileVisible || IsTapered || IsHatchVisible || IsAirGapVisible || IsInverted || IsBeamVisible || IsPitched;

        /// <summary>
        /// The three panel or ceiling types for which IsAirLayerVisible hides the air layer inputs.
        /// </summary>
        private bool IsMinimalVisibilityType()
        {
            return Roof.RoofType == URoof.RoofTypes.InternalIntermediateCeiling ||
                   Roof.RoofType == URoof.RoofTypes.MetalFacedCompositePanel ||
                   Roof.RoofType == URoof.RoofTypes.StructuralInsulatedPanel;
        }

        public bool IsPitched => Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedSlopeFlatCeiling;

        public bool IsInverted => Roof.RoofType == URoof.RoofTypes.FlatRoofInverted;

        public bool IsTapered => Roof.RoofType == URoof.RoofTypes.FlatRoofTaperedInsulationLayer;

        /// <summary>
        /// Seven roof types carry a fixing layer; SetFrameSpecificDefaults gives each of them a
        /// nonzero Fixing_Layer, and ValidateAll checks fixing inputs for the same seven.
        /// </summary>
        public bool IsFixingVisible => Roof.RoofType == URoof.RoofTypes.OtherExternalRoofType ||
                                       Roof.RoofType == URoof.RoofTypes.FlatRoofTaperedInsulationLayer ||
                                       Roof.RoofType == URoof.RoofTypes.FlatRoofWarmDecks ||
                                       Roof.RoofType == URoof.RoofTypes.FlatRoofInsulationBetweenSteelBeams ||
                                       Roof.RoofType == URoof.RoofTypes.FlatRoofInsulationBetweenTimberJoists ||
                                       Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedSlope ||
                                       Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedSlopeFlatCeiling;

        /// <summary>
        /// Eight roof types expose the air gap panel; it is the set of types that receive a nonzero
        /// AirLayer from SetFrameSpecificDefaults, minus TwinSkinMetalPanelBracketSystem.
        /// </summary>
        public bool IsAirGapVisible => Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedCeiling ||
                                      Roof.RoofType == URoof.RoofTypes.FlatRoofTaperedInsulationLayer ||
                                      Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedSlope ||
                                      Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedSlopeFlatCeiling ||
                                      Roof.RoofType == URoof.RoofTypes.FlatRoofInsulationBetweenTimberJoists ||
                                      Roof.RoofType == URoof.RoofTypes.FlatRoofWarmDecks ||
                                      Roof.RoofType == URoof.RoofTypes.FlatRoofInsulationBetweenSteelBeams ||
                                      Roof.RoofType == URoof.RoofTypes.TwinSkinMetalPanelSpacerSystem;

        /// <summary>
        /// The element grid is hidden only for the spacer system, whose layers are described
        /// through the spacer inputs.
        /// </summary>
        public bool IsElementGridVisible =>
            Roof.RoofType != URoof.RoofTypes.TwinSkinMetalPanelSpacerSystem;

        public bool IsSpacerVisible => Roof.RoofType == URoof.RoofTypes.TwinSkinMetalPanelSpacerSystem;

        public bool IsBracketVisible => Roof.RoofType == URoof.RoofTypes.TwinSkinMetalPanelBracketSystem;

        /// <summary>
        /// Both twin skin systems share the sheet profile inputs; SetFrameSpecificDefaults fills
        /// them for both, and ValidateAll requires them for both.
        /// </summary>
        public bool IsSheetProfileVisible => Roof.RoofType == URoof.RoofTypes.TwinSkinMetalPanelSpacerSystem ||
                                            Roof.RoofType == URoof.RoofTypes.TwinSkinMetalPanelBracketSystem;

        public bool IsBeamVisible => Roof.RoofType == URoof.RoofTypes.FlatRoofInsulationBetweenSteelBeams;

        public bool IsRailVisible => Roof.RoofType == URoof.RoofTypes.TwinSkinMetalPanelBracketSystem;

        public bool IsHatchVisible => Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedCeiling;

        /// <summary>
        /// OffGroundJoistFlange50 and OffGroundJoistFlange80 are mutually exclusive. Turning one on
        /// turns the other off, while turning one off leaves the other as it is, so both may end up
        /// off. For example, with 50 on, setting 80 to true stores 80 true and 50 false, then
        /// raises both names so both checkboxes refresh.
        /// </summary>
        public bool OffGroundJoistFlange50 {
            get => Roof.OffGroundJoistFlange50;
            set {
                if (Roof.OffGroundJoistFlange50 != value) {
                    Roof.OffGroundJoistFlange50 = value;
                    if (value) Roof.OffGroundJoistFlange80 = false;
                    OnPropertyChanged(nameof(OffGroundJoistFlange50));
                    OnPropertyChanged(nameof(OffGroundJoistFlange80));
                    // Recalculates right away instead of through the debouncer.
                    Calculate(null);
                }
            }
        }

        public bool OffGroundJoistFlange80 {
            get => Roof.OffGroundJoistFlange80;
            set {
                if (Roof.OffGroundJoistFlange80 != value) {
                    Roof.OffGroundJoistFlange80 = value;
                    if (value) Roof.OffGroundJoistFlange50 = false;
                    OnPropertyChanged(nameof(OffGroundJoistFlange80));
                    OnPropertyChanged(nameof(OffGroundJoistFlange50));
                    Calculate(null);
                }
            }
        }

        /// <summary>
        /// Hard-wired to false, so any tile panel bound to it never shows.
        /// </summary>
        public bool IsTileVisible => false;

        /// <summary>
        /// The air layer inputs show for every roof type except the three minimal types and the
        /// inverted flat roof.
        /// </summary>
        public bool IsAirLayerVisible {
            get {
                if (IsMinimalVisibilityType()) return false;
                if (IsInverted) return false;
                return true;
            }
        }

        /// <summary>
        /// Raises each flag that depends on the roof type. IsDetailsSectionVisible and
        /// IsFixingDetailVisible also depend on the selection, so they are raised here as well as
        /// in the SelectedElement setter.
        /// </summary>
        private void UpdateVisibilityProperties()
        {
            OnPropertyChanged(nameof(IsPitched));
            OnPropertyChanged(nameof(IsInverted));
            OnPropertyChanged(nameof(IsTapered));
            OnPropertyChanged(nameof(IsFixingVisible));
            OnPropertyChanged(nameof(IsSpacerVisible));
            OnPropertyChanged(nameof(IsBracketVisible));
            OnPropertyChanged(nameof(IsSheetProfileVisible));
            OnPropertyChanged(nameof(IsBeamVisible));
            OnPropertyChanged(nameof(IsRailVisible));
            OnPropertyChanged(nameof(IsHatchVisible));
            OnPropertyChanged(nameof(IsAirGapVisible));
            OnPropertyChanged(nameof(IsTileVisible));
            OnPropertyChanged(nameof(IsElementGridVisible));
            OnPropertyChanged(nameof(IsDetailsSectionVisible));
            OnPropertyChanged(nameof(IsAirLayerVisible));
            OnPropertyChanged(nameof(IsFixingDetailVisible));
        }

        /// <summary>
        /// Zeros every type-specific input, so values from the previous roof type never leak into
        /// the new one. ExternalSurfaceResistance, HatchType and the off-ground flange flags are
        /// not touched here.
        /// </summary>
        private void ResetAllRoofProperties()
        {
            Roof.InvertedLayerNum = 0;
            Roof.FactorRoofInverted = 0;
            Roof.DelatLoftFraction = 0;
            Roof.RateRoofInverted = 0;
            Roof.BeamDepth = 0;
            Roof.Beamspacing = 0;
            Roof.RoofSpacelayer = 0;
            Roof.Pitched = 0;
            Roof.RoofloftInsulationThickness = 0;
            Roof.LoftFraction = 0;
            Roof.RailSpacing = 0;
            Roof.RailWidth = 0;

            SetRoofFixingProperties(0, 0, 0, 0, 0);
            SetAirLayerProperties(0, 0);
            // The spacer detail type is cleared to an empty string, which ValidateAll reports as
            // missing if the roof is a spacer system.
            SetSpacerProperties("", 0, 0, 0, 0, 0);
            SetBracketProperties(0, 0, 0, 0);
            SetSheetProfileProperties(false, 0, 0, 0);
        }

        /// <summary>
        /// Runs on every RoofType change. It resets everything, then writes the layer indices for
        /// the new type and either valid sample values or zeros. The indices are written in both
        /// modes and only the numeric inputs depend on useValidValues. For example, switching to
        /// FlatRoofWarmDecks outside test mode leaves Fixing_Layer 5 with zero count, cross section
        /// and lambda, so ValidateAll then reports three fixing errors.
        /// </summary>
        private void SetFrameSpecificDefaults(bool useValidValues = false)
        {
            ResetAllRoofProperties();

            switch (Roof.RoofType)
            {
                case URoof.RoofTypes.OtherExternalRoofType:
                    SetRoofFixingProperties(1, useValidValues ? 0.79 : 0, useValidValues ? 7.5 : 0, useValidValues ? 17 : 0, useValidValues ? 1 : 0);
                    break;
                case URoof.RoofTypes.FlatRoofInverted:
                    // The inverted layer number is 2 in both modes; only the factor and the rate
                    // depend on useValidValues.
                    Roof.InvertedLayerNum = 2;
                    Roof.FactorRoofInverted = useValidValues ? 0.179 : 0;
                    Roof.RateRoofInverted = useValidValues ? 0.118 : 0;
                    break;
                case URoof.RoofTypes.FlatRoofTaperedInsulationLayer:
                    SetRoofFixingProperties(2, useValidValues ? 0.79 : 0, useValidValues ? 7.5 : 0, useValidValues ? 17 : 0, useValidValues ? 1 : 0);
                    SetAirLayerProperties(2, 0);
                    break;
                case URoof.RoofTypes.FlatRoofWarmDecks:
                    SetRoofFixingProperties(5, useValidValues ? 0.79 : 0, useValidValues ? 7.5 : 0, useValidValues ? 17 : 0, useValidValues ? 1 : 0);
                    SetAirLayerProperties(5, 0);
                    break;
                case URoof.RoofTypes.FlatRoofInsulationBetweenSteelBeams:
                    // ExternalSurfaceResistance is written here for some types, and
                    // EnsureFixedLayersAndOverrides later writes the same value, which keeps the
                    // surface layer element in step with it.
                    Roof.ExternalSurfaceResistance = 0.1;
                    SetRoofFixingProperties(5, useValidValues ? 2.5 : 0, useValidValues ? 7.5 : 0, useValidValues ? 17 : 0, useValidValues ? 1 : 0);
                    Roof.BeamDepth = useValidValues ? 200 : 0;
                    Roof.Beamspacing = useValidValues ? 400 : 0;
                    SetAirLayerProperties(3, 0);
                    break;
                case URoof.RoofTypes.FlatRoofInsulationBetweenTimberJoists:
                    Roof.ExternalSurfaceResistance = 0.04;
                    SetRoofFixingProperties(3, useValidValues ? 1 : 0, useValidValues ? 7.5 : 0, useValidValues ? 17 : 0, useValidValues ? 1 : 0);
                    SetAirLayerProperties(3, 0);
                    break;
                case URoof.RoofTypes.PitchedRoofInsulatedSlopeFlatCeiling:
                    Roof.ExternalSurfaceResistance = 0.035;
                    SetRoofFixingProperties(3, useValidValues ? 0.79 : 0, useValidValues ? 7.5 : 0, useValidValues ? 17 : 0, useValidValues ? 1 : 0);
                    SetAirLayerProperties(4, 0);
                    Roof.RoofSpacelayer = 2;
                    Roof.Pitched = useValidValues ? 30 : 0;
                    break;
                case URoof.RoofTypes.PitchedRoofInsulatedSlope:
                    // The recessed fixing value stays 0 even with valid values, unlike the other
                    // fixing types, which get 1.
                    SetRoofFixingProperties(2, useValidValues ? 1 : 0, useValidValues ? 7.5 : 0, useValidValues ? 17 : 0, 0);
                    SetAirLayerProperties(2, 1);
                    break;
                case URoof.RoofTypes.PitchedRoofInsulatedCeiling:
                    Roof.RoofloftInsulationThickness = useValidValues ? 50 : 0;
                    // The loft fraction is zeroed in both modes, so this type starts with no loft
                    // fraction.
                    Roof.LoftFraction = 0;
                    SetAirLayerProperties(2, 0);
                    break;
                case URoof.RoofTypes.TwinSkinMetalPanelSpacerSystem:
                    SetSpacerProperties("Detail A", useValidValues ? 0.04 : 0, useValidValues ? 1800 : 0, useValidValues ? 0.4 : 0, useValidValues ? 0.7 : 0, useValidValues ? 0.028 : 0);
                    SetAirLayerProperties(1, 0);
                    SetSheetProfileProperties(true, useValidValues ? 20 : 0, useValidValues ? 600 : 0, useValidValues ? 90 : 0);
                    break;
                case URoof.RoofTypes.TwinSkinMetalPanelBracketSystem:
                    SetAirLayerProperties(3, 1);
                    SetBracketProperties(2, useValidValues ? 1.6 : 0, useValidValues ? 85 : 0, useValidValues ? 17 : 0);
                    Roof.RailSpacing = useValidValues ? 47.2 : 0;
                    Roof.RailWidth = useValidValues ? 1.57 : 0;
                    SetSheetProfileProperties(true, useValidValues ? 20 : 0, useValidValues ? 600 : 0, useValidValues ? 90 : 0);
                    break;
                case URoof.RoofTypes.InternalIntermediateCeiling:
                    Roof.ExternalSurfaceResistance = 0.1;
                    break;
                case URoof.RoofTypes.StructuralInsulatedPanel:
                    Roof.ExternalSurfaceResistance = 0.1;
                    break;
            }

            // ManageRoofElements must run before EnsureFixedLayersAndOverrides; it places the
            // surface layers by exact name, and the override step then finds the external surface
            // by substring and sets its resistance for the new type.
            ManageRoofElements();
            EnsureFixedLayersAndOverrides();
        }

        /// <summary>
        /// These Set helpers write straight to the roof; each write that URoof reports through
        /// PropertyChanged re-enters Roof_PropertyChanged, which can queue a debounced calculation
        /// and reruns ValidateAll.
        /// </summary>
        private void SetRoofFixingProperties(int layer, double numFixing, double crossSection, double lambdaF, double recessedFixing)
        {
            Roof.Fixing_Layer = layer;
            Roof.RoofNumFixing = numFixing;
            Roof.RoofCrossSection = crossSection;
            Roof.FixingLambdaF = lambdaF;
            Roof.RoofRecessedFixing = recessedFixing;
        }

        private void SetAirLayerProperties(int layer, int level)
        {
            Roof.AirLayer = layer;
            Roof.AirLevel = level;
        }

        private void SetSpacerProperties(string detailType, double lambda, double insulationThickness, double separation, double innerThickness, double outerThickness)
        {
            Roof.SpacerDetailType = detailType;
            Roof.SpacerLambda = lambda;
            Roof.SpaceInsulationThickness = insulationThickness;
            Roof.SpacerSeperation = separation;
            Roof.SpacerInnerThickness = innerThickness;
            Roof.SpacerOuterThickness = outerThickness;
        }

        private void SetBracketProperties(int layer, double numB, double crossSectionB, double lambdaB)
        {
            Roof.Brackets_Layer = layer;
            Roof.RoofNumB = numB;
            Roof.RoofCrossSectionB = crossSectionB;
            Roof.FixingLambdaB = lambdaB;
        }

        private void SetSheetProfileProperties(bool compressed, double depth, double separation, double width)
        {
            Roof.SheetProfileInsulationCompressed = compressed;
            Roof.SheetProfileDepth = depth;
            Roof.SheetProfileSeperation = separation;
            Roof.SheetProfileWidth = width;
        }

        /// <summary>
        /// Appends a 25 mm air layer with a fixed resistance of 0.17 and selects it. Appending puts
        /// it after the external surface, and the next ManageRoofElements call, from Calculate,
        /// moves that surface back to the end.
        /// </summary>
        private void AddAirLayer(object? parameter)
        {
            var newElement = new UElement
            {
                Name = "Air Layer",
                IsAirLayer = true,
                Thickness = 25,
                ThermalResistance = 0.17,
                Category = "Air"
            };
            Roof.Elements.Add(newElement);
            SelectedElement = newElement;
        }

        /// <summary>
        /// Adds a 100 mm layer with lambda 0.04, giving R = (100 / 1000) / 0.04 = 2.5. It places
        /// the layer just before the external surface, which ManageRoofElements keeps last, so the
        /// new layer becomes second to last. No direct Calculate is made; the insert raises
        /// ListChanged, which schedules one.
        /// </summary>
        private void AddLayer(object? parameter)
        {
            var newElement = new UElement
            {
                Name = "New Layer",
                Category = "Roof",
                Thickness = 100, // mm
                ThermalConductivity = 0.04 // W/(mK)
            };
            // R = d / lambda
            newElement.ThermalResistance = (newElement.Thickness / 1000.0) / newElement.ThermalConductivity;

            // Matching is by exact name; if no element has that name, the layer is appended
            // instead.
            var externalSurfaceElement = Roof.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
            if (externalSurfaceElement != null)
            {
                Roof.Elements.Insert(Roof.Elements.IndexOf(externalSurfaceElement), newElement);
            }
            else
            {
                Roof.Elements.Add(newElement);
            }
        }

        /// <summary>
        /// Builds a layer from a catalogue material and falls back field by field: the name from
        /// ElementName, then Description, then a fixed label; thickness 100 and lambda 0.04 when
        /// missing; zero for other numbers. It is flagged as an air layer if ElementName,
        /// ElementType or Description contains Air, ignoring case. The layer is inserted like
        /// AddLayer's, and a calculation runs at once on top of the one the insert schedules.
        /// </summary>
        public void AddLayerFromMaterial(MaterialElement material)
        {
            // A null material adds nothing and triggers no calculation.
            if (material == null) return;

            var newElement = new UElement
            {
                Name = !string.IsNullOrWhiteSpace(material.ElementName) ? material.ElementName : 
                       (!string.IsNullOrWhiteSpace(material.Description) ? material.Description : "Unknown Material"),
                Description = material.Description,
                Thickness = material.Thickness ?? 100,
                ThermalConductivity = material.Conductivity ?? 0.04,
                ThermalResistance = material.ThermalResistance ?? 0,
                Category = "Roof",
                Density = material.Density ?? 0,
                HeatFlow = material.SpecificHeatCapacity ?? 0,
                IsBridged = (material.BridgeWidth ?? 0) > 0,
                BridgeName = material.BridgeName,
                BridgeConductivity = material.BridgeConductivity ?? 0,
                BridgeResistance = material.BridgeResistance ?? 0,
                BridgeWidth = material.BridgeWidth ?? 0,
                Width = material.NonBridgeWidth ?? 0,
                Height = material.NonBridgeHeight ?? 0,
                IsAirLayer = material.ElementName.AsSpan().Contains("Air".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                             material.ElementType.AsSpan().Contains("Air".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                             (material.Description != null && material.Description.AsSpan().Contains("Air".AsSpan(), StringComparison.OrdinalIgnoreCase))
            };

            // Ensure R-value is calculated if missing but Lambda and Thickness are present
            if (newElement.ThermalConductivity > 0 && newElement.Thickness > 0 && newElement.ThermalResistance == 0)
            {
                // For example, thickness 50 and lambda 0.025 with no stored R give (50 / 1000) /
                // 0.025 = 2.0; a stored R is kept as supplied.
                newElement.ThermalResistance = (newElement.Thickness / 1000.0) / newElement.ThermalConductivity;
            }

            // Insert before Surface Resistance elements
            var externalSurfaceElement = Roof.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
            if (externalSurfaceElement != null)
            {
                Roof.Elements.Insert(Roof.Elements.IndexOf(externalSurfaceElement), newElement);
            }
            else
            {
                Roof.Elements.Add(newElement);
            }

            Calculate(null);
        }

        /// <summary>
        /// Opens the insulation picker modally and applies the chosen lambda and name only when the
        /// user confirms, a layer is selected and that layer is not one of the two surface
        /// resistances.
        /// </summary>
        private void SelectMaterial(object? parameter)
        {
            var insulationWindow = new InsulationMaterialWindow();
            if (insulationWindow.ShowDialog() == true)
            {
                if (SelectedElement != null && !IsFixedLayer(SelectedElement))
                {
                    SelectedElement.ThermalConductivity = insulationWindow.SelectedLambda;
                    // If the dialog returns no name, the layer keeps its current one.
                    SelectedElement.Name = insulationWindow.SelectedMaterialName ?? SelectedElement.Name;
                    
                    // Recalculate R value if thickness present
                    if (SelectedElement.Thickness > 0 && SelectedElement.ThermalConductivity > 0)
                    {
                         // For example, 150 mm with lambda 0.022 gives R = 0.15 / 0.022, about
                         // 6.82. With zero thickness the old R is left as it was.
                         SelectedElement.ThermalResistance = (SelectedElement.Thickness / 1000.0) / SelectedElement.ThermalConductivity;
                    }
                }
            }
        }

        /// <summary>
        /// Internal callers pass null. Only a non-null parameter, which can come through
        /// CalculateCommand, calls Flush on the debouncer first. DoCalcNow on the shared selection
        /// is set for the duration of CalculationUValue and cleared in finally, even when the
        /// calculation throws; an exception is shown to the user instead of propagating.
        /// </summary>
        private void Calculate(object? parameter)
        {
            if (parameter != null) // Immediate calculation requested
            {
                _calculationDebouncer.Flush();
            }
            // Puts the surface layers back at the ends before the roof is calculated. If this
            // moves anything, the move raises ListChanged and schedules one more debounced call,
            // on which the layers are already in place.
            ManageRoofElements();
            try
            {
                if (CurrentData.Instance.SelectedUinfo != null) CurrentData.Instance.SelectedUinfo.DoCalcNow = true;
                _roof.CalculationUValue();
                // Raising Roof makes every binding under the Roof path re-read, including the
                // newly computed results.
                OnPropertyChanged(nameof(Roof));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error calculating: " + ex.Message);
            }
            finally
            {
                if (CurrentData.Instance.SelectedUinfo != null) CurrentData.Instance.SelectedUinfo.DoCalcNow = false;
            }
        }

        /// <summary>
        /// Only runs when CanMoveLayerUp allows it, so the element sits at index 2 or above and
        /// index - 1 stays behind the internal surface at index 0.
        /// </summary>
        private void MoveLayerUp(object? parameter)
        {
            var element = SelectedElement;
            if (element == null) return;

            var index = Roof.Elements.IndexOf(element);
            Roof.Elements.RemoveAt(index);
            Roof.Elements.Insert(index - 1, element);
            // If removing the element cleared the selection through the view's binding, this
            // restores it; otherwise the setter sees the same element and does nothing.
            SelectedElement = element;
        }

        /// <summary>
        /// For example, with [Internal, A, B, External] A sits at index 1 and cannot move up, while
        /// B at index 2 can. Surface layers cannot be moved at all.
        /// </summary>
        private bool CanMoveLayerUp(object? parameter)
        {
            if (SelectedElement == null || IsFixedLayer(SelectedElement)) return false;
            var index = Roof.Elements.IndexOf(SelectedElement);
            return index > 1; // Can't move above Internal Surface Resistance
        }

        private void MoveLayerDown(object? parameter)
        {
            var element = SelectedElement;
            if (element == null) return;

            var index = Roof.Elements.IndexOf(element);
            Roof.Elements.RemoveAt(index);
            Roof.Elements.Insert(index + 1, element);
            SelectedElement = element;
        }

        /// <summary>
        /// With [Internal, A, B, External] the count is 4, so lastIndex is 2: A at index 1 may move
        /// down and B at index 2 may not, because it would pass the external surface.
        /// </summary>
        private bool CanMoveLayerDown(object? parameter)
        {
            if (SelectedElement == null || IsFixedLayer(SelectedElement)) return false;
            var index = Roof.Elements.IndexOf(SelectedElement);
            var lastIndex = Roof.Elements.Count - 2; // Count - 1 (External Surface) - 1 (index) = Count - 2
            return index < lastIndex;
        }

        private void DeleteLayer(object? parameter)
        {
            var element = SelectedElement;
            if (element != null && !IsFixedLayer(element))
            {
                Roof.Elements.Remove(element);
            }
        }
        
        private bool CanDeleteLayer(object? parameter)
        {
            return SelectedElement != null && !IsFixedLayer(SelectedElement);
        }

        /// <summary>
        /// Fixed layers are recognised by exact name only, so a surface layer under any other name
        /// can be moved or deleted.
        /// </summary>
        private bool IsFixedLayer(UElement element)
        {
            return element.Name == "Internal Surface Resistance" || element.Name == "External Surface Resistance";
        }

        private bool _isBreTestMode;
        /// <summary>
        /// Turning the mode on marks the shared selection as using defaults, refreshes its type
        /// string and applies the valid defaults. Turning it off only clears UseDefault and leaves
        /// the current roof values in place.
        /// </summary>
        public bool IsBreTestMode
        {
            get => _isBreTestMode;
            set
            {
                if (_isBreTestMode != value)
                {
                    _isBreTestMode = value;
                    OnPropertyChanged();
                    var info = CurrentData.Instance?.SelectedUinfo;
                    if (info != null)
                    {
                        info.UseDefault = _isBreTestMode;
                        info.Type = GetRoofTypeString(Roof.RoofType);
                    }
                    if (_isBreTestMode) ApplyBreDefaults();
                }
            }
        }

        /// <summary>
        /// Its order matters. The type defaults are applied first; then RoofElement's
        /// ManageRoofElements rebuilds the layers with list events off, so the rebuild does not
        /// queue a calculation for each change; then the surface layers are fixed; and only then
        /// does the roof calculate and validate.
        /// </summary>
        private void ApplyBreDefaults()
        {
            var info = CurrentData.Instance?.SelectedUinfo;
            if (info != null)
            {
                info.UseDefault = true;
                info.Type = GetRoofTypeString(Roof.RoofType);
            }

            SetFrameSpecificDefaults(useValidValues: true);

            var elementHelper = new RoofElement();
            var oldRaise = Roof.Elements.RaiseListChangedEvents;
            Roof.Elements.RaiseListChangedEvents = false;
            try
            {
                elementHelper.ManageRoofElements(Roof);
            }
            finally
            {
                Roof.Elements.RaiseListChangedEvents = oldRaise;
                // ResetBindings raises one reset notification, so bound grids redraw once; through
                // Elements_ListChanged that reset also queues one debounced calculation.
                if (oldRaise) Roof.Elements.ResetBindings();
            }

            EnsureFixedLayersAndOverrides();

            Calculate(null);
            ValidateAll();
        }

        /// <summary>
        /// Matches the surface layers by substring and ignoring case, unlike ManageRoofElements. It
        /// then forces the external surface resistance for the roof type and copies the same number
        /// into Roof.ExternalSurfaceResistance, so the layer and the roof property agree.
        /// </summary>
        private void EnsureFixedLayersAndOverrides()
        {
            var externalSurface = Roof.Elements.FirstOrDefault(e => e.Name != null && e.Name.IndexOf("External Surface", StringComparison.OrdinalIgnoreCase) >= 0);
            if (externalSurface == null)
            {
                externalSurface = new UElement { Name = "External Surface Resistance", Category = "Roof", Thickness = 0, ThermalResistance = 0.04 };
                Roof.Elements.Insert(0, externalSurface);
            }

            // The three branches below set 0.1, 0.035 or 0.04 by type. Any other type keeps the
            // element's current resistance, defaulting only a zero to 0.04, and copies it to the
            // roof.
            if (Roof.RoofType == URoof.RoofTypes.InternalIntermediateCeiling ||
                Roof.RoofType == URoof.RoofTypes.StructuralInsulatedPanel ||
                Roof.RoofType == URoof.RoofTypes.FlatRoofInsulationBetweenSteelBeams)
            {
                externalSurface.ThermalResistance = 0.1;
                Roof.ExternalSurfaceResistance = 0.1;
            }
            else if (Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedSlopeFlatCeiling)
            {
                externalSurface.ThermalResistance = 0.035;
                Roof.ExternalSurfaceResistance = 0.035;
            }
            else if (Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedCeiling ||
                     Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedSlope ||
                     Roof.RoofType == URoof.RoofTypes.FlatRoofInsulationBetweenTimberJoists)
            {
                externalSurface.ThermalResistance = 0.04;
                Roof.ExternalSurfaceResistance = 0.04;
            }
            else
            {
                if (externalSurface.ThermalResistance == 0) externalSurface.ThermalResistance = 0.04;
                Roof.ExternalSurfaceResistance = externalSurface.ThermalResistance;
            }
            var internalSurface = Roof.Elements.FirstOrDefault(e => e.Name != null && e.Name.IndexOf("Internal Surface", StringComparison.OrdinalIgnoreCase) >= 0);
            if (internalSurface == null)
            {
                internalSurface = new UElement { Name = "Internal Surface Resistance", Category = "Roof", Thickness = 0, ThermalResistance = 0.10 };
                Roof.Elements.Add(internalSurface);
            }
        }

        /// <summary>
        /// True while any property key holds at least one message.
        /// </summary>
        public bool HasErrors => _errors.Any();

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        /// <summary>
        /// Returns null for a property with no errors, which INotifyDataErrorInfo consumers treat
        /// as valid; a null name is looked up as the empty string, which ValidateAll never uses as
        /// a key.
        /// </summary>
        public IEnumerable GetErrors(string? propertyName)
        {
            if (!_errors.ContainsKey(propertyName ?? ""))
                return null;
            return _errors[propertyName ?? ""];
        }

        public ObservableCollection<string> FlattenedErrors { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Rebuilds every error from the current roof, so messages never accumulate across runs.
        /// Keys are bare URoof property names such as RoofNumFixing, and each message is also
        /// appended to FlattenedErrors in the order the checks run.
        /// </summary>
        private void ValidateAll()
        {
            // Keys that held an error are raised again at the end, so a cleared error leaves the view.
            var previousKeys = _errors.Keys.ToList();
            _errors.Clear();
            FlattenedErrors.Clear();

            if (Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedSlope ||
                Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedSlopeFlatCeiling ||
                Roof.RoofType == URoof.RoofTypes.FlatRoofInsulationBetweenTimberJoists ||
                Roof.RoofType == URoof.RoofTypes.FlatRoofInsulationBetweenSteelBeams ||
                Roof.RoofType == URoof.RoofTypes.FlatRoofWarmDecks ||
                Roof.RoofType == URoof.RoofTypes.FlatRoofTaperedInsulationLayer ||
                Roof.RoofType == URoof.RoofTypes.OtherExternalRoofType)
            {
                // A fixing layer index of 0 means no fixing layer, so its inputs are only required
                // when the index is positive.
                if (Roof.Fixing_Layer > 0)
                {
                    if (Roof.RoofNumFixing <= 0) AddError(nameof(Roof.RoofNumFixing), "Fixing number must be specified when fixing layer is used");
                    if (Roof.RoofCrossSection <= 0) AddError(nameof(Roof.RoofCrossSection), "Fixing cross section must be specified and greater than 0");
                    if (Roof.FixingLambdaF <= 0) AddError(nameof(Roof.FixingLambdaF), "Fixing lambda must be specified and greater than 0");
                }
            }

            // The bracket checks apply only to the two twin skin types; a positive Brackets_Layer
            // on any other type is not checked.
            if (Roof.Brackets_Layer > 0)
            {
                if (Roof.RoofType == URoof.RoofTypes.TwinSkinMetalPanelBracketSystem ||
                    Roof.RoofType == URoof.RoofTypes.TwinSkinMetalPanelSpacerSystem)
                {
                    if (Roof.RoofNumB <= 0) AddError(nameof(Roof.RoofNumB), "Bracket number must be specified when brackets layer is used");
                    if (Roof.RoofCrossSectionB <= 0) AddError(nameof(Roof.RoofCrossSectionB), "Bracket cross section must be specified and greater than 0");
                    if (Roof.FixingLambdaB <= 0) AddError(nameof(Roof.FixingLambdaB), "Bracket lambda must be specified and greater than 0");
                }
            }

            if (Roof.AirLayer > 0 && Roof.AirLevel < 0)
            {
                AddError(nameof(Roof.AirLevel), "Air level cannot be negative");
            }

            if (Roof.RoofType == URoof.RoofTypes.TwinSkinMetalPanelSpacerSystem)
            {
                if (string.IsNullOrWhiteSpace(Roof.SpacerDetailType)) AddError(nameof(Roof.SpacerDetailType), "Spacer detail type must be specified for spacer systems");
                if (Roof.SpacerLambda <= 0) AddError(nameof(Roof.SpacerLambda), "Spacer lambda must be specified and greater than 0");
                if (Roof.SpaceInsulationThickness <= 0) AddError(nameof(Roof.SpaceInsulationThickness), "Space insulation thickness must be specified and greater than 0");
                if (Roof.SpacerSeperation <= 0) AddError(nameof(Roof.SpacerSeperation), "Spacer separation must be specified and greater than 0");
                if (Roof.SpacerOuterThickness <= 0) AddError(nameof(Roof.SpacerOuterThickness), "Spacer outer thickness must be specified and greater than 0");
                if (Roof.SpacerInnerThickness <= 0) AddError(nameof(Roof.SpacerInnerThickness), "Spacer inner thickness must be specified and greater than 0");
            }

            if (Roof.RoofType == URoof.RoofTypes.TwinSkinMetalPanelSpacerSystem ||
                Roof.RoofType == URoof.RoofTypes.TwinSkinMetalPanelBracketSystem)
            {
                if (Roof.SheetProfileSeperation <= 0) AddError(nameof(Roof.SheetProfileSeperation), "Sheet profile separation must be specified and greater than 0");
                if (Roof.SheetProfileDepth <= 0) AddError(nameof(Roof.SheetProfileDepth), "Sheet profile depth must be specified and greater than 0");
                if (Roof.SheetProfileWidth <= 0) AddError(nameof(Roof.SheetProfileWidth), "Sheet profile width must be specified and greater than 0");
            }

            if (Roof.RoofType == URoof.RoofTypes.TwinSkinMetalPanelBracketSystem)
            {
                if (Roof.RailSpacing <= 0) AddError(nameof(Roof.RailSpacing), "Rail spacing must be specified and greater than 0");
                if (Roof.RailWidth <= 0) AddError(nameof(Roof.RailWidth), "Rail width must be specified and greater than 0");
            }

            if (Roof.RoofType == URoof.RoofTypes.FlatRoofInsulationBetweenSteelBeams)
            {
                if (Roof.Beamspacing <= 0) AddError(nameof(Roof.Beamspacing), "Beam spacing must be specified and greater than 0");
                if (Roof.BeamDepth <= 0) AddError(nameof(Roof.BeamDepth), "Beam depth must be specified and greater than 0");
            }

            // Not tied to any roof type: any roof with a roof space layer above 0 needs a positive
            // pitch.
            if (Roof.RoofSpacelayer > 0 && Roof.Pitched <= 0)
            {
                AddError(nameof(Roof.Pitched), "Pitch angle must be specified when roof space layer is used");
            }

            if (string.IsNullOrWhiteSpace(Roof.HatchType) && Roof.RoofType == URoof.RoofTypes.PitchedRoofInsulatedCeiling)
            {
                AddError(nameof(Roof.HatchType), "Hatch type must be specified");
            }

            if (Roof.RoofType == URoof.RoofTypes.FlatRoofInverted)
            {
                if (Roof.InvertedLayerNum <= 0) AddError(nameof(Roof.InvertedLayerNum), "Inverted layer number must be > 0");
                if (Roof.FactorRoofInverted <= 0) AddError(nameof(Roof.FactorRoofInverted), "Inverted fx must be > 0");
                if (Roof.RateRoofInverted <= 0) AddError(nameof(Roof.RateRoofInverted), "Inverted rate must be > 0");
            }

            // Raising the union of old and new keys makes a field whose error just cleared drop
            // its error display as well as making new errors appear.
            foreach (var property in _errors.Keys.Union(previousKeys).ToList())
                OnErrorsChanged(property);
            OnPropertyChanged(nameof(HasErrors));
        }

        /// <summary>
        /// A property may collect several messages; each message is also appended to the flat list.
        /// </summary>
        private void AddError(string propertyName, string error)
        {
            if (!_errors.ContainsKey(propertyName))
                _errors[propertyName] = new List<string>();

            _errors[propertyName].Add(error);
            FlattenedErrors.Add(error);
        }

        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gives the display text written into the shared selection's Type. Any value without a
        /// case, OtherExternalRoofType among them, falls back to its enum name.
        /// </summary>
        private string GetRoofTypeString(URoof.RoofTypes type)
        {
            switch (type)
            {
                case URoof.RoofTypes.PitchedRoofInsulatedCeiling: return "Pitched Roof Insulated Ceiling";
                case URoof.RoofTypes.PitchedRoofInsulatedSlope: return "Pitched Roof Insulated Slope";
                case URoof.RoofTypes.PitchedRoofInsulatedSlopeFlatCeiling: return "Pitched Roof Insulated Slope flat Ceiling";
                case URoof.RoofTypes.FlatRoofInsulationBetweenTimberJoists: return "Flat Roof Insulation between Timber joists";
                case URoof.RoofTypes.FlatRoofInsulationBetweenSteelBeams: return "Flat Roof Insulation between Steel beams";
                case URoof.RoofTypes.FlatRoofWarmDecks: return "Flat Roof Warm decks";
                case URoof.RoofTypes.FlatRoofInverted: return "Flat Roof Inverted";
                case URoof.RoofTypes.FlatRoofTaperedInsulationLayer: return "Flat Roof Tapered Insulation Layer";
                case URoof.RoofTypes.MetalFacedCompositePanel: return "Metal Faced Composite Panel";
                case URoof.RoofTypes.TwinSkinMetalPanelBracketSystem: return "Twin Skin Metal Panel Bracket System";
                case URoof.RoofTypes.TwinSkinMetalPanelSpacerSystem: return "Twin Skin Metal Panel Spacer System";
                case URoof.RoofTypes.StructuralInsulatedPanel: return "Structural Insulated Panel";
                case URoof.RoofTypes.InternalIntermediateCeiling: return "Internal Intermediate Ceiling";
                default: return type.ToString();
            }
        }

        // INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// With no roof passed in, a fresh roof starts as PitchedRoofInsulatedCeiling. That
        /// assignment happens before the handlers are attached, so SetFrameSpecificDefaults does
        /// not run for it and the roof keeps its own initial values.
        /// </summary>
        public RoofViewModel(URoof? roof = null)
        {
            _roof = roof ?? new URoof();
            if (roof == null)
            {
                _roof.RoofType = URoof.RoofTypes.PitchedRoofInsulatedCeiling;
            }

            // Sync initial type string if missed during default assignment
            var info = UValueCalculator.Classes.CurrentData.Instance?.SelectedUinfo;
            if (info != null)
            {
                info.Type = GetRoofTypeString(_roof.RoofType);
            }

            // The surface layers are created before ListChanged is subscribed, so building the
            // initial list schedules no calculation.
            ManageRoofElements();

            // Initialize commands
            AddLayerCommand = new RelayCommand(AddLayer, null);
            AddAirLayerCommand = new RelayCommand(AddAirLayer, null);
            CalculateCommand = new RelayCommand(Calculate, null);
            SelectMaterialCommand = new RelayCommand(SelectMaterial, null);
            MoveLayerUpCommand = new RelayCommand(MoveLayerUp, CanMoveLayerUp);
            MoveLayerDownCommand = new RelayCommand(MoveLayerDown, CanMoveLayerDown);
            DeleteLayerCommand = new RelayCommand(DeleteLayer, CanDeleteLayer);

            // Update visibility when roof type changes
            _roof.PropertyChanged += Roof_PropertyChanged;

            // Monitor element changes for real-time calculation
            _roof.Elements.ListChanged += Elements_ListChanged;

            // The visibility flags and errors are raised once here, after both handlers are in
            // place.
            UpdateVisibilityProperties();
            ValidateAll();
        }

        /// <summary>
        /// A RoofType change refreshes visibility and the shared type string, then rewrites the
        /// defaults for the new type; in test mode ApplyBreDefaults then runs the defaults again
        /// with valid values and calculates. The listed input names only schedule a debounced
        /// calculation. ValidateAll runs for every property name, including ones that trigger no
        /// calculation.
        /// </summary>
        private void Roof_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            bool needsRecalc = false;
            if (e.PropertyName == nameof(URoof.RoofType))
            {
                UpdateVisibilityProperties();
                
                var info = UValueCalculator.Classes.CurrentData.Instance?.SelectedUinfo;
                if (info != null)
                {
                    info.Type = GetRoofTypeString(_roof.RoofType);
                }

                // Passing IsBreTestMode chooses between valid sample values and zeros for the new
                // type's inputs.
                SetFrameSpecificDefaults(IsBreTestMode);
                if (IsBreTestMode) ApplyBreDefaults();
            }
            else if (e.PropertyName == nameof(URoof.SpacerDetailType) || 
                     e.PropertyName == nameof(URoof.SpacerLambda) ||
                     e.PropertyName == nameof(URoof.SpaceInsulationThickness) ||
                     e.PropertyName == nameof(URoof.SpacerSeperation) ||
                     e.PropertyName == nameof(URoof.SpacerInnerThickness) ||
                     e.PropertyName == nameof(URoof.SpacerOuterThickness) ||
                     e.PropertyName == nameof(URoof.AirLayer) ||
                     e.PropertyName == nameof(URoof.AirLevel) ||
                     e.PropertyName == nameof(URoof.HasTaperedInsulation) ||
                     e.PropertyName == nameof(URoof.TaperedAreaRectangular) ||
                     e.PropertyName == nameof(URoof.TaperedThicknessRectangular) ||
                     e.PropertyName == nameof(URoof.TaperedAreaApex) ||
                     e.PropertyName == nameof(URoof.TaperedThicknessApex) ||
                     e.PropertyName == nameof(URoof.TaperedInsulationLayerIndex) ||
                     e.PropertyName == nameof(URoof.InvertedLayerNum) ||
                     e.PropertyName == nameof(URoof.FactorRoofInverted) ||
                     e.PropertyName == nameof(URoof.RateRoofInverted) ||
                     e.PropertyName == nameof(URoof.RoofNumFixing) ||
                     e.PropertyName == nameof(URoof.RoofCrossSection) ||
                     e.PropertyName == nameof(URoof.FixingLambdaF) ||
                     e.PropertyName == nameof(URoof.RoofRecessedFixing) ||
                     e.PropertyName == nameof(URoof.Fixing_Layer) ||
                     e.PropertyName == nameof(URoof.BeamDepth) ||
                     e.PropertyName == nameof(URoof.Beamspacing) ||
                     e.PropertyName == nameof(URoof.Pitched) ||
                     e.PropertyName == nameof(URoof.RoofSpacelayer) ||
                     e.PropertyName == nameof(URoof.HatchType) ||
                     e.PropertyName == nameof(URoof.LoftFraction) ||
                     e.PropertyName == nameof(URoof.RoofloftInsulationThickness))
            {
                needsRecalc = true;
            }

            if (needsRecalc)
            {
                // Goes through the debouncer, so rapid edits such as typing into a number field
                // are coalesced rather than each calculating on its own.
                _calculationDebouncer.Debounce(() => Calculate(null));
            }

            ValidateAll();
        }

        /// <summary>
        /// Any list change, whether an add, removal, move, reset or an item property change that
        /// the BindingList reports, schedules a debounced calculation.
        /// </summary>
        private void Elements_ListChanged(object? sender, ListChangedEventArgs e)
        {
            _calculationDebouncer.Debounce(() => Calculate(null));
        }

        /// <summary>
        /// Guarantees the layer order that the move checks rely on: "Internal Surface Resistance"
        /// at index 0 and "External Surface Resistance" last, matched by exact name. A missing
        /// layer is created with 0.1 or 0.04 and category ISA or ESA; a misplaced one is moved by
        /// removing and reinserting it, and every other layer keeps its relative order.
        /// </summary>
        private void ManageRoofElements()
        {

            if (Roof.Elements == null)
            {
                Roof.Elements = new BindingList<UElement>();
            }

            // An empty list gets just the two surface layers, in order, so the first calculation
            // always has both ends.
            if (Roof.Elements.Count == 0)
            {
               
                Roof.Elements.Add(new UElement { Name = "Internal Surface Resistance", Category="ISA", ThermalResistance = 0.1, Thickness = 0 });
                Roof.Elements.Add(new UElement { Name = "External Surface Resistance", Category = "ESA", ThermalResistance = 0.04, Thickness = 0 });
            }
            else
            {
                // Handle Internal Surface Resistance
                var internalSurface = Roof.Elements.FirstOrDefault(e => e.Name == "Internal Surface Resistance");
                if (internalSurface == null)
                {
                    internalSurface = new UElement { Name = "Internal Surface Resistance", Category = "ISA", ThermalResistance = 0.1, Thickness = 0 };
                    Roof.Elements.Insert(0, internalSurface);
                }
                else if (Roof.Elements.IndexOf(internalSurface) != 0)
                {
                    Roof.Elements.Remove(internalSurface);
                    Roof.Elements.Insert(0, internalSurface);
                }

                // Handle External Surface Resistance
                var externalSurface = Roof.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
                if (externalSurface == null)
                {
                    externalSurface = new UElement { Name = "External Surface Resistance", Category = "ESA", ThermalResistance = 0.04, Thickness = 0 };
                    Roof.Elements.Add(externalSurface);
                }
                else if (Roof.Elements.IndexOf(externalSurface) != Roof.Elements.Count - 1)
                {
                    Roof.Elements.Remove(externalSurface);
                    Roof.Elements.Add(externalSurface);
                }
            }
        }
    }
}
