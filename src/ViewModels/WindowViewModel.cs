/*
 * Connects a window U-value form to a UWindow model. It offers option lists for pickers, fills in
 * default dimensions and values for each frame type, checks the inputs and runs the U-value
 * calculation. The view model listens to the current UWindow's PropertyChanged. Each relevant edit
 * refreshes dependent linear or frame U-values, checks the inputs again and queues a calculation
 * through a debouncer, while CalculateCommand calls Calculate directly. Changing FrameType or
 * switching IsBreTestMode overwrites model fields with fixed defaults and then checks again. The
 * shared CurrentData.Instance.SelectedUinfo gets a readable window type label and has DoCalcNow
 * set only while a calculation runs.
 */
using UValueCalculator.Classes;
using UValueCalculator.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace UValueCalculator.ViewModels
{
    /// <summary>
    /// ViewModel for the window frame input and calculation.
    /// </summary>
    public class WindowViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// The model being edited. Replace it only through the UWindow property, so the change
        /// handler moves with it.
        /// </summary>
        private UWindow _uWindow;
        /// <summary>
        /// Backing field for IsBreTestMode; the setter acts only when the value really changes.
        /// </summary>
        private bool _isBreTestMode;

        public UWindow UWindow
        {
            get { return _uWindow; }
            set
            {
                // Assigning the instance already held does nothing, so the handler is never
                // subscribed twice to the same window.
                if (_uWindow != value)
                {
                    // The change handler moves from the outgoing window to the new one.
                    if (_uWindow != null) _uWindow.PropertyChanged -= UWindow_PropertyChanged;
                    _uWindow = value;
                    if (_uWindow != null) _uWindow.PropertyChanged += UWindow_PropertyChanged;
                    OnPropertyChanged(nameof(UWindow));
                    // Errors are rebuilt for the new window, because ValidateAll clears and
                    // refills the model's own error store.
                    ValidateAll();
                }
            }
        }

        // -- Commands --
        public ICommand CalculateCommand { get; }

        // -- Bound Lists --
        public Dictionary<UWindow.FrameTypes, string> FrameTypesList
        {
            // Builds a new dictionary on every read; the keys are the FrameType values and the
            // values are the text shown for them.
            get => new Dictionary<UWindow.FrameTypes, string>
            {
                { UWindow.FrameTypes.WoodenFrame, "Wooden Frame" },
                { UWindow.FrameTypes.PlasticFrame, "Plastic Frame" },
                { UWindow.FrameTypes.AluminiumFrame, "Aluminium Frame" },
                { UWindow.FrameTypes.SteelFrame, "Steel Frame" }
            };
        }

        /// <summary>
        /// These arrays are recreated on every read. Their strings must match the ones written by
        /// SetFrameDefaults and ApplyBreDefaults exactly (for example "Double" and "Vertical"), or
        /// a default would match no listed choice.
        /// </summary>
        public IEnumerable<string> GlazingTypesList => new[]
        {
            "Single",
            "Double",
            "Triple"
        };

        /// <summary>
        /// ApplyBreDefaults sets Orientation to "Vertical" from this list.
        /// </summary>
        public IEnumerable<string> OrientationList => new[]
        {
            "Vertical",
            "Horizontal"
        };

        /// <summary>
        /// SetFrameDefaults picks "Improved Spacer" for wood and "Al or Steel Spacer" for the other
        /// three frame types.
        /// </summary>
        public IEnumerable<string> SpacerTypesList => new[]
        {
            "Al or Steel Spacer",
            "Improved Spacer"
        };

        /// <summary>
        /// The wood default is "Softwood".
        /// </summary>
        public IEnumerable<string> WoodTypesList => new[]
        {
            "Hardwood",
            "Softwood"
        };

        public IEnumerable<string> PlasticTypesList => new[]
        {
            "2 Hollow Chambers",
            "3 Hollow Chambers",
            "Polyurethane"
        };

        public IEnumerable<string> AluminiumTypesList => new[]
        {
            "Standard Aluminium"
        };

        public IEnumerable<string> SteelTypesList => new[]
        {
            "Standard Steel"
        };

        /// <summary>
        /// Every frame type's default source is set to this single entry.
        /// </summary>
        public IEnumerable<string> SourcesList => new[]
        {
            "Tables/Graphs (ISO 1007-1)"
        };

        /// <summary>
        /// Gets or sets the frame type of the window and applies its defaults.
        /// </summary>
        public UWindow.FrameTypes FrameType
        {
            // Reads straight from the model, so it follows whichever window is currently assigned.
            get { return UWindow.FrameType; }
            set
            {
                if (UWindow.FrameType != value)
                {
                    UWindow.FrameType = value;
                    // Defaults are written before the validation below, so the new frame type's
                    // fields are filled before ValidateAll checks them. Any values the user
                    // entered for that frame type are overwritten.
                    SetFrameDefaults(value);

                    // With no current data or no selection, only the label update is skipped; the
                    // frame change still goes through.
                    var info = CurrentData.Instance?.SelectedUinfo;
                    if (info != null)
                    {
                        info.Type = GetWindowTypeString(value);
                    }

                    OnPropertyChanged(nameof(FrameType));
                    ValidateAll();
                }
            }
        }

        // Validation logic
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
        /// <summary>
        /// Shared by the change handler and Calculate. Edits queue Calculate(null) here, and a call
        /// with a non-null parameter flushes it first.
        /// </summary>
        private readonly DebounceTimer _calculationDebouncer = new DebounceTimer(300);

        public WindowViewModel(UWindow? window = null)
        {
            // Assigning through the property subscribes to the window's changes and runs
            // ValidateAll once; the explicit call below repeats it after the command exists.
            UWindow = window ?? new UWindow();

            // Sets the label for the starting frame type directly instead of through the FrameType
            // setter, so the window's existing frame values are not replaced by defaults.
            var info = CurrentData.Instance?.SelectedUinfo;
            if (info != null)
            {
                info.Type = GetWindowTypeString(UWindow.FrameType);
            }

            // Calculate is the command's action; when it receives a non-null parameter, it flushes
            // the debouncer before calculating.
            CalculateCommand = new RelayCommand(Calculate);

            ValidateAll();
        }

        /// <summary>
        /// Subscribed to the window's changes by the UWindow setter, to trigger validation and
        /// recalculation.
        /// </summary>
        private void UWindow_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // These names are outputs of validation and calculation. Returning here keeps a change
            // to them from starting another validation and a queued calculation.
            if (e.PropertyName == nameof(UWindow.HasErrors) ||
                e.PropertyName == nameof(UWindow.FlattenedErrors) ||
                e.PropertyName == nameof(UWindow.AllErrors) ||
                e.PropertyName == nameof(UWindow.UValue) ||
                e.PropertyName == nameof(UWindow.UValueRounded))
            {
                return;
            }
            // A spacer change refreshes only the linear value of its own frame type.
            if (e.PropertyName == nameof(UWindow.Wood_SpacerType))
            {
                UWindow.UpdateWoodLinearValue();
            }
            if (e.PropertyName == nameof(UWindow.Plastic_SpacerType))
            {
                UWindow.UpdatePlasticLinearValue();
            }
            if (e.PropertyName == nameof(UWindow.Aluminium_SpacerType))
            {
                UWindow.UpdateAluminiumLinearValue();
            }
            if (e.PropertyName == nameof(UWindow.Steel_SpacerType))
            {
                UWindow.UpdateSteelLinearValue();
            }
            // Glazing affects the linear value of every frame type, so all four are refreshed, not
            // only the active one.
            if (e.PropertyName == nameof(UWindow.GlazingType))
            {
                UWindow.UpdateWoodLinearValue();
                UWindow.UpdatePlasticLinearValue();
                UWindow.UpdateAluminiumLinearValue();
                UWindow.UpdateSteelLinearValue();
            }
            // Substring match: a name such as Aluminium_Project_LSide or
            // Steel_Developer_Divider_Outer takes this branch, but only the currently selected
            // frame type has its frame U-values recomputed.
            if (e.PropertyName.Contains("Project") || e.PropertyName.Contains("Developer"))
            {
                if (UWindow.FrameType == UWindow.FrameTypes.AluminiumFrame)
                {
                    UWindow.UpdateAluminiumFrameUValues();
                }
                if (UWindow.FrameType == UWindow.FrameTypes.SteelFrame)
                {
                    UWindow.UpdateSteelFrameUValues();
                }

            }

            // Dependent values are updated above before validation, so ValidateAll and the queued
            // Calculate(null) see them. The null argument means the debouncer is not flushed.
            ValidateAll();
            _calculationDebouncer.Debounce(() => Calculate(null));
            // Raised for the whole model, so bindings that read through UWindow refresh.
            OnPropertyChanged(nameof(UWindow));
        }

        public bool IsBreTestMode
        {
            get => _isBreTestMode;
            set
            {
                if (_isBreTestMode != value)
                {
                    _isBreTestMode = value;
                    OnPropertyChanged(nameof(IsBreTestMode));

                    // Turning the mode off reapplies only the frame defaults; the height, width,
                    // angle, divider and glazing set by ApplyBreDefaults keep their values.
                    if (_isBreTestMode)
                    {
                        ApplyBreDefaults();
                    }
                    else
                    {
                        // Revert to default metrical values if unchecked
                        SetFrameDefaults(FrameType);
                    }

                    ValidateAll();
                }
            }
        }

        private void ApplyBreDefaults()
        {
            // Fixed geometry for this mode; DividerLeftSide 615 is half of the 1230 width.
            UWindow.WindowHeight = 1480;
            UWindow.WindowWidth = 1230;
            UWindow.WindowAngle = 90;
            UWindow.Orientation = "Vertical";
            // With IncludeDivider set true, ValidateAll also checks DividerLeftSide.
            UWindow.IncludeDivider = true;
            UWindow.DividerLeftSide = 615;
            UWindow.GlazingType = "Double";

            UWindow.SpecifyUValue = false;

            // Re-apply frame defaults
            SetFrameDefaults(UWindow.FrameType);
        }

        /// <summary>
        /// Overwrites only the fields of the given frame type. Fields of other frame types keep
        /// their values, and a value outside the four cases changes nothing.
        /// </summary>
        private void SetFrameDefaults(UWindow.FrameTypes type)
        {
            switch (type)
            {
                case UWindow.FrameTypes.AluminiumFrame:
                    UWindow.Aluminium_Project_LSide = 53;
                    UWindow.Aluminium_Project_RSide = 53;
                    UWindow.Aluminium_Project_Divider = 53;
                    UWindow.Aluminium_Developer_LSide_Inner = 95;
                    UWindow.Aluminium_Developer_RSide_Inner = 95;
                    UWindow.Aluminium_Developer_Divider_Inner = 95;
                    UWindow.Aluminium_Developer_LSide_Outer = 85;
                    UWindow.Aluminium_Developer_RSide_Outer = 85;
                    UWindow.Aluminium_Developer_Divider_Outer = 85;
                    UWindow.Aluminium_Thermal_UValue = 3.109;
                    UWindow.Aluminium_Thermal_UValue2 = 3.109;
                    UWindow.Aluminium_Thermal_UValue3 = 3.109;
                    UWindow.AluminiumSource = "Tables/Graphs (ISO 1007-1)";
                    UWindow.Aluminium_linearValue = 0.11;
                    UWindow.Aluminium_SpacerType = "Al or Steel Spacer";
                    UWindow.AluminiumType = "Standard Aluminium";
                    break;

                case UWindow.FrameTypes.WoodenFrame:
                    UWindow.Wood_frameLSideW = 70;
                    UWindow.Wood_frameRSideW = 70;
                    UWindow.Wood_frameDividerW = 70;
                    UWindow.Wood_frameLSideT = 75;
                    UWindow.Wood_frameRSideT = 75;
                    UWindow.Wood_frameDividerT = 75;
                    UWindow.WoodType = "Softwood";
                    UWindow.WoodSource = "Tables/Graphs (ISO 1007-1)";
                    UWindow.Wood_UValue = 1.725;
                    UWindow.Wood_UValue2 = 1.725;
                    UWindow.Wood_UValue3 = 1.725;
                    UWindow.Wood_linearValue = 0.08;
                    UWindow.Wood_SpacerType = "Improved Spacer";
                    break;

                case UWindow.FrameTypes.PlasticFrame:
                    UWindow.Plastic_frameLSide = 68;
                    UWindow.Plastic_frameRSideW = 68;
                    UWindow.Plastic_frameDividerW = 68;
                    UWindow.PlasticType = "3 Hollow Chambers";
                    UWindow.PlasticSource = "Tables/Graphs (ISO 1007-1)";
                    UWindow.Plastic_UValue = 2.000;
                    UWindow.Plastic_UValue2 = 2.000;
                    UWindow.Plastic_UValue3 = 2.000;
                    UWindow.PlasticlinearValue = 0.08;
                    UWindow.Plastic_SpacerType = "Al or Steel Spacer";
                    break;

                case UWindow.FrameTypes.SteelFrame:
                    UWindow.Steel_Project_LSide = 70;
                    UWindow.Steel_Project_RSide = 70;
                    UWindow.Steel_Project_Divider = 70;
                    UWindow.Steel_Developer_LSide_Inner = 80;
                    UWindow.Steel_Developer_RSide_Inner = 80;
                    UWindow.Steel_Developer_Divider_Inner = 80;
                    UWindow.Steel_Developer_LSide_Outer = 75;
                    UWindow.Steel_Developer_RSide_Outer = 75;
                    UWindow.Steel_Developer_Divider_Outer = 75;
                    UWindow.Steel_Frame_UValue = 6.619;
                    UWindow.Steel_Frame_UValue2 = 6.619;
                    UWindow.Steel_Frame_UValue3 = 6.619;
                    UWindow.SteelSource = "Tables/Graphs (ISO 1007-1)";
                    UWindow.Steel_linearValue = 0.05;
                    UWindow.Steel_SpacerType = "Al or Steel Spacer";
                    UWindow.SteelType = "Standard Steel";
                    break;
            }
        }

        /// <summary>
        /// Runs both from the command and from the debouncer. A non-null parameter marks the direct
        /// path, which flushes any queued run first.
        /// </summary>
        private void Calculate(object? parameter)
        {
            if (parameter != null)
            {
                _calculationDebouncer.Flush();
            }
            // A calculation error is shown to the user and not rethrown, as for walls.
            try
            {
                // DoCalcNow is raised on the selected entry only while CalculationUValue runs. The
                // finally block lowers it again even when the calculation throws.
                if (CurrentData.Instance.SelectedUinfo != null)
                {
                    CurrentData.Instance.SelectedUinfo.DoCalcNow = true;
                }

                UWindow.CalculationUValue();
                OnPropertyChanged(nameof(UWindow)); // Notify view of updated result values
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Error calculating: {ex.Message}");
            }
            finally
            {
                if (CurrentData.Instance.SelectedUinfo != null)
                {
                    CurrentData.Instance.SelectedUinfo.DoCalcNow = false;
                }
            }
        }

        // Validation Properties
        public bool HasErrors => UWindow.HasErrors;
        /// <summary>
        /// Both the error flag above and this list read from the model, which ValidateAll fills.
        /// ValidateAll raises change notices for both names after each pass.
        /// </summary>
        public IEnumerable<string> FlattenedErrors => UWindow.AllErrors;

        // Validation Logic
        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        /// <summary>
        /// A null name is looked up under the empty key, and a name with no entry gives null
        /// instead of an empty list.
        /// </summary>
        public IEnumerable GetErrors(string? propertyName)
        {
            if (!_errors.ContainsKey(propertyName ?? string.Empty))
                return null!;
            return _errors[propertyName ?? string.Empty];
        }

        private void ValidateAll()
        {
            // Everything is cleared first, so errors left on fields of a previously selected frame
            // type do not survive a frame change.
            UWindow.ClearAllErrors();

            // Master Geometry
            ValidatePositiveDouble(nameof(UWindow.WindowHeight), UWindow.WindowHeight, "Window Height");
            ValidatePositiveDouble(nameof(UWindow.WindowWidth), UWindow.WindowWidth, "Window Width");
            if (string.IsNullOrEmpty(UWindow.Orientation))
            {
                UWindow.AddError(nameof(UWindow.Orientation), "Orientation is required.");
            }

            // Glazing Details
            if (string.IsNullOrEmpty(UWindow.GlazingType))
            {
                UWindow.AddError(nameof(UWindow.GlazingType), "Glazing Type is required.");
            }

            // The glazing U-value is checked whatever the frame type.
            ValidatePositiveDouble(nameof(UWindow.G_Uvalue), UWindow.G_Uvalue, "G U-Value ");

            // Divider
            if (UWindow.IncludeDivider)
            {
                // The divider position is checked only while IncludeDivider is set; with it off, a
                // zero or negative value is accepted.
                if (UWindow.DividerLeftSide <= 0)
                {
                    UWindow.AddError(nameof(UWindow.DividerLeftSide), "Divider position must be a positive number");
                }
            }

            // Specific Frame Validations
            switch (UWindow.FrameType)
            {
                // Only the active frame type's fields are checked; for example, with a plastic
                // frame a Wood_frameLSideW of 0 gives no error.
                case UWindow.FrameTypes.WoodenFrame:
                    ValidatePositiveDouble(nameof(UWindow.Wood_frameLSideW), UWindow.Wood_frameLSideW, "Left Side Width");
                    ValidatePositiveDouble(nameof(UWindow.Wood_frameRSideW), UWindow.Wood_frameRSideW, "Right Side Width");
                    ValidatePositiveDouble(nameof(UWindow.Wood_frameDividerW), UWindow.Wood_frameDividerW, "Divider Width");
                    ValidatePositiveDouble(nameof(UWindow.Wood_frameLSideT), UWindow.Wood_frameLSideT, "Left Side Thickness");
                    ValidatePositiveDouble(nameof(UWindow.Wood_frameRSideT), UWindow.Wood_frameRSideT, "Right Side Thickness");
                    ValidatePositiveDouble(nameof(UWindow.Wood_frameDividerT), UWindow.Wood_frameDividerT, "Divider Thickness");
                    if (string.IsNullOrEmpty(UWindow.WoodType)) UWindow.AddError(nameof(UWindow.WoodType), "Wood Type is required.");
                    break;

                case UWindow.FrameTypes.PlasticFrame:
                    ValidatePositiveDouble(nameof(UWindow.Plastic_frameLSide), UWindow.Plastic_frameLSide, "Left Side Width");
                    ValidatePositiveDouble(nameof(UWindow.Plastic_frameRSideW), UWindow.Plastic_frameRSideW, "Right Side Width");
                    ValidatePositiveDouble(nameof(UWindow.Plastic_frameDividerW), UWindow.Plastic_frameDividerW, "Divider Width");
                    if (string.IsNullOrEmpty(UWindow.PlasticType)) UWindow.AddError(nameof(UWindow.PlasticType), "Plastic Type is required.");
                    break;

                // Aluminium and steel check dimensions only; unlike wood and plastic, they have no
                // required-type check.
                case UWindow.FrameTypes.AluminiumFrame:
                    ValidatePositiveDouble(nameof(UWindow.Aluminium_Project_LSide), UWindow.Aluminium_Project_LSide, "Projected Left Side");
                    ValidatePositiveDouble(nameof(UWindow.Aluminium_Project_RSide), UWindow.Aluminium_Project_RSide, "Projected Right Side");
                    ValidatePositiveDouble(nameof(UWindow.Aluminium_Project_Divider), UWindow.Aluminium_Project_Divider, "Projected Divider");
                    ValidatePositiveDouble(nameof(UWindow.Aluminium_Developer_LSide_Inner), UWindow.Aluminium_Developer_LSide_Inner, "Dev Inner Left");
                    ValidatePositiveDouble(nameof(UWindow.Aluminium_Developer_RSide_Inner), UWindow.Aluminium_Developer_RSide_Inner, "Dev Inner Right");
                    ValidatePositiveDouble(nameof(UWindow.Aluminium_Developer_Divider_Inner), UWindow.Aluminium_Developer_Divider_Inner, "Dev Inner Divider");
                    ValidatePositiveDouble(nameof(UWindow.Aluminium_Developer_LSide_Outer), UWindow.Aluminium_Developer_LSide_Outer, "Dev Outer Left");
                    ValidatePositiveDouble(nameof(UWindow.Aluminium_Developer_RSide_Outer), UWindow.Aluminium_Developer_RSide_Outer, "Dev Outer Right");
                    ValidatePositiveDouble(nameof(UWindow.Aluminium_Developer_Divider_Outer), UWindow.Aluminium_Developer_Divider_Outer, "Dev Outer Divider");
                    break;

                case UWindow.FrameTypes.SteelFrame:
                    ValidatePositiveDouble(nameof(UWindow.Steel_Project_LSide), UWindow.Steel_Project_LSide, "Projected Left Side");
                    ValidatePositiveDouble(nameof(UWindow.Steel_Project_RSide), UWindow.Steel_Project_RSide, "Projected Right Side");
                    ValidatePositiveDouble(nameof(UWindow.Steel_Project_Divider), UWindow.Steel_Project_Divider, "Projected Divider");
                    ValidatePositiveDouble(nameof(UWindow.Steel_Developer_LSide_Inner), UWindow.Steel_Developer_LSide_Inner, "Dev Inner Left");
                    ValidatePositiveDouble(nameof(UWindow.Steel_Developer_RSide_Inner), UWindow.Steel_Developer_RSide_Inner, "Dev Inner Right");
                    ValidatePositiveDouble(nameof(UWindow.Steel_Developer_Divider_Inner), UWindow.Steel_Developer_Divider_Inner, "Dev Inner Divider");
                    ValidatePositiveDouble(nameof(UWindow.Steel_Developer_LSide_Outer), UWindow.Steel_Developer_LSide_Outer, "Dev Outer Left");
                    ValidatePositiveDouble(nameof(UWindow.Steel_Developer_RSide_Outer), UWindow.Steel_Developer_RSide_Outer, "Dev Outer Right");
                    ValidatePositiveDouble(nameof(UWindow.Steel_Developer_Divider_Outer), UWindow.Steel_Developer_Divider_Outer, "Dev Outer Divider");
                    break;
            }

            // Raised after all checks, so bindings to HasErrors and FlattenedErrors read the
            // finished error set.
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(FlattenedErrors));
        }

        /// <summary>
        /// Zero and negative values fail; for example, a WindowWidth of 0 adds "Window Width must
        /// be positive.". NaN compares false here and adds no error.
        /// </summary>
        private void ValidatePositiveDouble(string propertyName, double value, string displayName)
        {
            // Clears this property's earlier messages, so a corrected value loses its error.
            UWindow.ClearErrors(propertyName);
            if (value <= 0)
            {
                UWindow.AddError(propertyName, $"{displayName} must be positive.");
            }
        }

        /// <summary>
        /// Bounds are inclusive: with min 0 and max 90, a value of 90 passes and 90.5 fails.
        /// </summary>
        private void ValidateRange(string propertyName, double value, double min, double max, string displayName)
        {
            UWindow.ClearErrors(propertyName);
            if (value < min || value > max)
            {
                // string.Format renders min and max in the current culture's number format.
                UWindow.AddError(propertyName, string.Format("{0} must be between {1} and {2}.", displayName, min, max));
            }
        }

        /// <summary>
        /// Raises ErrorsChanged for one property name, the INotifyDataErrorInfo signal that tells
        /// bindings to query GetErrors again.
        /// </summary>
        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed; this class
        /// passes nameof values explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string GetWindowTypeString(UWindow.FrameTypes type)
        {
            // The label is written to SelectedUinfo.Type; any value outside these four falls back
            // to the enum's own name.
            return type switch
            {
                UWindow.FrameTypes.WoodenFrame => "Wooden Window",
                UWindow.FrameTypes.PlasticFrame => "Plastic Window",
                UWindow.FrameTypes.AluminiumFrame => "Aluminium Window",
                UWindow.FrameTypes.SteelFrame => "Steel Window",
                _ => type.ToString()
            };
        }
    }
}
