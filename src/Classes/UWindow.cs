using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UValueCalculator.Classes;

/// <summary>
///     UWindow class extends the BaseCalculation class to represent a window
///     element in building calculations. It contains properties for window
///     dimensions, glazing type, frame specifications, and thermal performance
///     values related to building energy efficiency.
/// </summary>
public class UWindow : BaseCalculation, INotifyPropertyChanged, INotifyDataErrorInfo
{
    #region Validation Plumbing

    /// <summary>
    /// Validation messages keyed by property name. A key exists only while it has at least one
    /// message, which is what HasErrors relies on.
    /// </summary>
    private readonly Dictionary<string, List<string>> _errors = new();
    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    public IEnumerable GetErrors(string? propertyName)
    {
        // A null property name maps to the empty key, used for errors that apply to the whole
        // object. An unknown name returns null rather than an empty list.
        if (!_errors.ContainsKey(propertyName ?? string.Empty)) return null;
        return _errors[propertyName ?? string.Empty];
    }

    public void AddError(string propertyName, string error)
    {
        if (!_errors.ContainsKey(propertyName))
        {
            _errors[propertyName] = new List<string>();
        }

        // Duplicate messages are ignored, and no change events fire for them. Events fire only
        // when the list actually changes.
        if (!_errors[propertyName].Contains(error))
        {
            _errors[propertyName].Add(error);
            OnErrorsChanged(propertyName);
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(FlattenedErrors));
            OnPropertyChanged(nameof(AllErrors));
        }
    }

    public void ClearErrors(string propertyName)
    {
        // Clearing a property that has no errors raises no events.
        if (_errors.ContainsKey(propertyName))
        {
            _errors.Remove(propertyName);
            OnErrorsChanged(propertyName);
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(FlattenedErrors));
            OnPropertyChanged(nameof(AllErrors));
        }
    }

    public void ClearAllErrors()
    {
        if (_errors.Count == 0) return;
        // The keys are copied before clearing so that each affected property can still be notified
        // afterwards.
        var keys = _errors.Keys.ToList();
        _errors.Clear();
        foreach (var key in keys)
        {
            OnErrorsChanged(key);
        }

        OnPropertyChanged(nameof(HasErrors));
        OnPropertyChanged(nameof(FlattenedErrors));
        OnPropertyChanged(nameof(AllErrors));
    }

    /// <summary>
    /// True while any property has at least one message.
    /// </summary>
    public bool HasErrors => _errors.Any();

    /// <summary>
    /// All messages joined with line breaks, for a single text display.
    /// </summary>
    public string FlattenedErrors =>
        string.Join(Environment.NewLine, _errors.SelectMany(kv => kv.Value));

    public IEnumerable<string> AllErrors => _errors.SelectMany(kv => kv.Value);

    protected virtual void OnErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }

    #endregion

    /// <summary>
    ///     Enumeration for Frame types
    /// </summary>
    public enum FrameTypes
    {
        WoodenFrame,

        PlasticFrame,

        AluminiumFrame,

        SteelFrame
    }

    #region Private variables and properties

    /// <summary>
    /// Standard edge-of-glass width in metres.
    /// </summary>
    private const double StandardEdgeOfGlassWidth = 0.063;

    /// <summary>
    ///     Factor for the horizontal roof windows pg 99 BS EN ISO 10077-1
    /// </summary>
    private const double HorizontalRoofWindowFactor = 1.1;
    private bool _isCalculating;

    /// <summary>
    ///     Height of the window in mm
    /// </summary>
    private double _windowHeight;

    /// <summary>
    ///     Width of the window in mm
    /// </summary>
    private double _windowWidth;

    /// <summary>
    ///     Angle of the window in degrees
    /// </summary>
    private double _windowAngle;

    /// <summary>
    ///     DividerLeftSide, distance from the widow divider to the left side edge of window glazing in [mm]
    /// </summary>
    private double _dividerLeftSide;

    private bool _ug;

    private bool _specifyUValue;

    /// <summary>
    ///     PreviousUValue, after changing any parameter this stores the current calculated UValue
    ///     so it can be compared after calculation for the history log
    /// </summary>
    private double _previousUValue;

    /// <summary>
    ///     Rounded to 2 decimal places U-Value
    /// </summary>
    private double _previousUValueRounded;

    /// <summary>
    ///     UValue in [W/m²·K]
    /// </summary>
    private double _uValue;

    private double _woodFrameLSideW;

    private double _woodFrameRSideW;

    private double _woodFrameDividerW;

    private double _woodFrameLSideT;

    private double _woodFrameRSideT;

    private double _woodFrameDividerT;

    private double _woodUValue;

    private double _woodUValue2;

    private double _woodUValue3;

    private double _woodLinearValue;

    private string _name;

    private double _plasticFrameLSide;

    private double _plasticFrameRSideW;

    private double _plasticFrameDividerW;

    private double _plasticUValue;

    private double _plasticUValue2;

    private double _plasticUValue3;

    private double _plasticLinearValue;

    private double _aluminiumProjectRSide;

    private double _aluminiumProjectLSide;

    private double _aluminiumProjectDivider;

    private double _aluminiumFrameUValue;

    private double _aluminiumFrameUValue2;

    private double _aluminiumFrameUValue3;

    private double _aluminiumThermalUValue;

    private double _aluminiumThermalUValue2;

    private double _aluminiumThermalUValue3;

    private double _aluminiumLinearValue;

    private double _aluminiumDeveloperLSideOuter;

    private double _steelFrameUValue;

    private string _orientation;

    private double _aluminiumDeveloperDividerInner;

    private double _steelFrameUValue2;
    private double _steelFrameUValue3;

    private double _steelProjectRSide;

    private double _steelProjectLSide;

    private double _steelProjectDivider;

    private double _steelDeveloperRSideInner;

    private double _steelDeveloperLSideInner;

    private double _steelDeveloperDividerInner;

    private double _steelDeveloperRSideOuter;

    private double _steelDeveloperLSideOuter;

    private double _steelDeveloperDividerOuter;

    private double _aluminiumDeveloperRSideOuter;

    private double _gUValue;

    private double _aluminiumDeveloperDividerOuter;

    private double _aluminiumDeveloperRSideInner;

    private double _aluminiumDeveloperLSideInner;

    private double _steelLinearValue;

    private bool _includeDivider;

    public string Type { get; set; } = "Window";

    public List<UElement> Elements { get; set; } = new();

    private string _glazingType = string.Empty;

    private string _woodType = string.Empty;

    private string _woodSpacerType = string.Empty;

    private string _woodSource = string.Empty;

    private string _plasticType = string.Empty;

    private string _plasticSpacerType = string.Empty;

    private string _plasticSource = string.Empty;

    private string _aluminiumSpacerType = string.Empty;

    private string _aluminiumSource = string.Empty;

    private string _aluminiumType = string.Empty;

    private string _glazingDescription = string.Empty;

    private string _steelSpacerType = string.Empty;

    private string _steelType = string.Empty;

    private string _steelSource = string.Empty;

    /// <summary>
    /// Nominal centre-pane values in W/m²·K. Lookup is an exact, case-sensitive match on
    /// GlazingType.
    /// </summary>
    private Dictionary<string, double> _glazingUValues = new()
    {
        { "Single", 5.7 },
        { "Double-Air", 2.8 },
        { "Double", 2.4 },
        { "Triple-Argon", 1.4 },
        { "Low-E Double", 1.6 },
        { "Triple", 1.4 },
        { "Vacuum", 0.7 }
    };

    #endregion

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    ///     Type of the frame
    /// </summary>
    public FrameTypes FrameType { get; set; }

    /// <summary>
    ///     Height of the window in mm
    /// </summary>
    public double WindowHeight
    {
        get => _windowHeight;
        set
        {
            // Each setter returns before notifying when the value is unchanged. This also stops
            // cascading recalculations. For string properties, value.Equals throws when the new
            // value is null.
            if (value.Equals(_windowHeight)) return;
            _windowHeight = value;
            OnPropertyChanged();
            // Recalculation is requested only when the selected entry allows it. Setters that call
            // CalculationUValue directly get the same gate inside that method.
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Width of the window in mm
    /// </summary>
    public double WindowWidth
    {
        get => _windowWidth;
        set
        {
            if (value.Equals(_windowWidth)) return;
            _windowWidth = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Angle of the window in degrees
    /// </summary>
    public double WindowAngle
    {
        get => _windowAngle;
        set
        {
            if (value.Equals(_windowAngle)) return;
            _windowAngle = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     DividerLeftSide, distance from the widow divider to the left side edge of window glazing in [mm]
    /// </summary>
    public double DividerLeftSide
    {
        get => _dividerLeftSide;
        set
        {
            if (value.Equals(_dividerLeftSide)) return;
            _dividerLeftSide = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Glazing type
    /// </summary>
    public string GlazingType
    {
        get => _glazingType;
        set
        {
            if (value.Equals(_glazingType)) return;
            _glazingType = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     UValue selection type: TRUE - use manually specified U-value; FALSE - calculate U-value from glazing specification
    /// </summary>
    public bool Ug
    {
        get => _ug;
        set
        {
            if (value.Equals(_ug)) return;
            _ug = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }
    #region Wood Frame Properties

    /// <summary>
    ///     Arbitrary property of windows of any type: indicates whether U-value is manually specified
    ///     rather than calculated from glazing/frame characteristics
    /// </summary>
    public bool SpecifyUValue
    {
        get => _specifyUValue;
        set
        {
            if (value.Equals(_specifyUValue)) return;
            _specifyUValue = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Rounded to 2 decimal places U-Value
    /// </summary>
    public double UValueRounded => Math.Round(UValue, 2);

    /// <summary>
    ///     Rounded to 4 decimal places U-Value
    /// </summary>
    public double UValueRounded4 => Math.Round(UValue, 4);

    /// <summary>
    ///     UValue in [W/m²·K]
    /// </summary>
    public double UValue
    {
        get => _uValue;
        set
        {
            if (value.Equals(_uValue)) return;
            // The previous raw and rounded values are captured before the field changes so the
            // history log can compare old and new. UValueRounded still reads the old value at this
            // point.
            _previousUValue = _uValue;
            _previousUValueRounded = UValueRounded;
            _uValue = value;
            OnPropertyChanged();
            // The rounded views are derived from UValue, so they are notified together with it.
            OnPropertyChanged(nameof(UValueRounded));
            OnPropertyChanged(nameof(UValueRounded4));
        }
    }

    /// <summary>
    ///     Frame/LSide width in [mm]
    /// </summary>
    public double Wood_frameLSideW
    {
        get => _woodFrameLSideW;
        set
        {
            if (value.Equals(_woodFrameLSideW)) return;
            _woodFrameLSideW = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     RSide width in [mm]
    /// </summary>
    public double Wood_frameRSideW
    {
        get => _woodFrameRSideW;
        set
        {
            if (value.Equals(_woodFrameRSideW)) return;
            _woodFrameRSideW = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Divider width in [mm]
    /// </summary>
    public double Wood_frameDividerW
    {
        get => _woodFrameDividerW;
        set
        {
            if (value.Equals(_woodFrameDividerW)) return;
            _woodFrameDividerW = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Longitudinal thickness of the frame in [mm]
    /// </summary>
    public double Wood_frameLSideT
    {
        get => _woodFrameLSideT;
        set
        {
            if (value.Equals(_woodFrameLSideT)) return;
            _woodFrameLSideT = value;
            // The left side thickness drives Wood_UValue. The right side drives Wood_UValue3 and
            // the divider drives Wood_UValue2.
            Wood_UValue = GetWoodTypeFactor(value);
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Transverse thickness of the frame in [mm]
    /// </summary>
    public double Wood_frameRSideT
    {
        get => _woodFrameRSideT;
        set
        {
            if (value.Equals(_woodFrameRSideT)) return;
            _woodFrameRSideT = value;
            Wood_UValue3 = GetWoodTypeFactor(value);
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Thickness of the frame divider in [mm]
    /// </summary>
    public double Wood_frameDividerT
    {
        get => _woodFrameDividerT;
        set
        {
            if (value.Equals(_woodFrameDividerT)) return;
            _woodFrameDividerT = value;
            OnPropertyChanged();
            Wood_UValue2 = GetWoodTypeFactor(value);
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Softwood or Hardwood
    /// </summary>
    public string WoodType
    {
        get => _woodType;
        set
        {
            if (value.Equals(_woodType)) return;
            // The type is stored first because GetWoodTypeFactor reads WoodType. All three
            // thickness-based values are then recomputed for the new type.
            _woodType = value;
            Wood_UValue = GetWoodTypeFactor(Wood_frameLSideT);
            Wood_UValue2 = GetWoodTypeFactor(Wood_frameDividerT);
            Wood_UValue3 = GetWoodTypeFactor(Wood_frameRSideT);
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Assigned U-value based on thickness
    /// </summary>
    public double Wood_UValue
    {
        get => _woodUValue;
        set
        {
            if (value.Equals(_woodUValue)) return;
            _woodUValue = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Assigned U-value based on thickness
    /// </summary>
    public double Wood_UValue2
    {
        get => _woodUValue2;
        set
        {
            if (value.Equals(_woodUValue2)) return;
            _woodUValue2 = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Assigned U-value based on thickness
    /// </summary>
    public double Wood_UValue3
    {
        get => _woodUValue3;
        set
        {
            if (value.Equals(_woodUValue3)) return;
            _woodUValue3 = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Linear thermal transmittance of the window
    /// </summary>
    public double Wood_linearValue
    {
        get => _woodLinearValue;
        set
        {
            if (value.Equals(_woodLinearValue)) return;
            _woodLinearValue = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Improved Spacer or Standard Aluminium Spacer
    /// </summary>
    public string Wood_SpacerType
    {
        get => _woodSpacerType;
        set
        {
            if (value.Equals(_woodSpacerType)) return;
            _woodSpacerType = value;
            // The linear value is refreshed immediately because it depends on both the spacer and
            // the glazing type.
            UpdateWoodLinearValue();
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Name of the window element
    /// </summary>
    public string Name
    {
        get => _name;
        set
        {
            if (_name == value) return;
            _name = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    ///     one of "BFRC Certified", "Laminated", "Developer Data" or "User Estimate"
    /// </summary>
    public string WoodSource
    {
        get => _woodSource;
        set
        {
            if (value.Equals(_woodSource)) return;
            _woodSource = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    #endregion

    #region Plastic Frame Properties

    /// <summary>
    ///     Left Side width in [mm]
    /// </summary>
    public double Plastic_frameLSide
    {
        get => _plasticFrameLSide;
        set
        {
            if (value.Equals(_plasticFrameLSide)) return;
            _plasticFrameLSide = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Right Side width in [mm]
    /// </summary>
    public double Plastic_frameRSideW
    {
        get => _plasticFrameRSideW;
        set
        {
            if (value.Equals(_plasticFrameRSideW)) return;
            _plasticFrameRSideW = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Divider width in [mm]
    /// </summary>
    public double Plastic_frameDividerW
    {
        get => _plasticFrameDividerW;
        set
        {
            if (value.Equals(_plasticFrameDividerW)) return;
            _plasticFrameDividerW = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Plastic Type. Three options: "2 Hollow Chambers", "3 Hollow Chambers" and "Polyurethane"
    /// </summary>
    public string PlasticType
    {
        get => _plasticType;
        set
        {
            if (value.Equals(_plasticType)) return;
            _plasticType = value;
            // Refreshes Plastic_UValue from the plastic type, but only when PlasticSource is not
            // empty.
            GetPlasticFrameUValue();
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Assigned U-value
    /// </summary>
    public double Plastic_UValue
    {
        get => _plasticUValue;
        set
        {
            if (value.Equals(_plasticUValue)) return;
            _plasticUValue = value;
            // Plastic_UValue2 follows through its setter and notifies. Plastic_UValue3 is written
            // to the field directly, so no change event fires for it here.
            Plastic_UValue2 = _plasticUValue;
            _plasticUValue3 = _plasticUValue;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Assigned U-value
    /// </summary>
    public double Plastic_UValue2
    {
        get => _plasticUValue2;
        set
        {
            if (value.Equals(_plasticUValue2)) return;
            _plasticUValue2 = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Assigned U-value
    /// </summary>
    public double Plastic_UValue3
    {
        get => _plasticUValue3;
        set
        {
            if (value.Equals(_plasticUValue3)) return;
            _plasticUValue3 = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Improved Spacer or Standard Aluminium Spacer
    /// </summary>
    public string Plastic_SpacerType
    {
        get => _plasticSpacerType;
        set
        {
            if (value.Equals(_plasticSpacerType)) return;
            _plasticSpacerType = value;
            UpdatePlasticLinearValue();
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     one of "BFRC Certified", "Laminated", "Developer Data" or "User Estimate"
    /// </summary>
    public string PlasticSource
    {
        get => _plasticSource;
        set
        {
            if (value.Equals(_plasticSource)) return;
            _plasticSource = value;
            // A type chosen before the source takes its value now.
            GetPlasticFrameUValue();
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Linear thermal transmittance of the window
    /// </summary>
    public double PlasticlinearValue
    {
        get => _plasticLinearValue;
        set
        {
            if (value.Equals(_plasticLinearValue)) return;
            _plasticLinearValue = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    #endregion

    #region Aluminium Frame Properties

    /// <summary>
    ///     Projected Developed area of the right side of the aluminium frame in [mm]
    /// </summary>
    public double Aluminium_Project_RSide
    {
        get => _aluminiumProjectRSide;
        set
        {
            if (value.Equals(_aluminiumProjectRSide)) return;
            _aluminiumProjectRSide = value;
            // The right-side projected width recomputes Aluminium_Frame_UValue3, the left side
            // recomputes Aluminium_Frame_UValue, and the divider recomputes
            // Aluminium_Frame_UValue2. The same mapping holds in the inner, outer and thermal
            // setters.
            Aluminium_Frame_UValue3 = CalculateAluminiumFrameUValue(_aluminiumProjectRSide, Aluminium_Developer_RSide_Inner,
                Aluminium_Developer_RSide_Outer, Aluminium_Thermal_UValue3);
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Developed Projected area of the left side of the aluminium frame in [mm]
    /// </summary>
    public double Aluminium_Project_LSide
    {
        get => _aluminiumProjectLSide;
        set
        {
            if (value.Equals(_aluminiumProjectLSide)) return;
            _aluminiumProjectLSide = value;
            Aluminium_Frame_UValue = CalculateAluminiumFrameUValue(_aluminiumProjectLSide, Aluminium_Developer_LSide_Inner,
                Aluminium_Developer_LSide_Outer, Aluminium_Thermal_UValue);
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Projected Developed area the divider of the aluminium frame in [mm]
    /// </summary>
    public double Aluminium_Project_Divider
    {
        get => _aluminiumProjectDivider;
        set
        {
            if (value.Equals(_aluminiumProjectDivider)) return;
            _aluminiumProjectDivider = value;
            Aluminium_Frame_UValue2 = CalculateAluminiumFrameUValue(_aluminiumProjectDivider, Aluminium_Developer_Divider_Inner,
                Aluminium_Developer_Divider_Outer, Aluminium_Thermal_UValue2);
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Assigned U-value
    /// </summary>
    public double Aluminium_Frame_UValue
    {
        get => _aluminiumFrameUValue;
        set
        {
            if (value.Equals(_aluminiumFrameUValue)) return;
            _aluminiumFrameUValue = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Assigned U-value
    /// </summary>
    public double Aluminium_Frame_UValue2
    {
        get => _aluminiumFrameUValue2;
        set
        {
            if (value.Equals(_aluminiumFrameUValue2)) return;
            _aluminiumFrameUValue2 = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Assigned U-value
    /// </summary>
    public double Aluminium_Frame_UValue3
    {
        get => _aluminiumFrameUValue3;
        set
        {
            if (value.Equals(_aluminiumFrameUValue3)) return;
            _aluminiumFrameUValue3 = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Aluminium frame thermal barrier in [mm]
    /// </summary>
    public double Aluminium_Thermal_UValue
    {
        get => _aluminiumThermalUValue;
        set
        {
            if (value.Equals(_aluminiumThermalUValue)) return;
            _aluminiumThermalUValue = value;
            Aluminium_Frame_UValue = CalculateAluminiumFrameUValue(Aluminium_Project_LSide, Aluminium_Developer_LSide_Inner,
                Aluminium_Developer_LSide_Outer, _aluminiumThermalUValue);
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Aluminium frame divider thermal barrier in [mm]
    /// </summary>
    public double Aluminium_Thermal_UValue2
    {
        get => _aluminiumThermalUValue2;
        set
        {
            if (value.Equals(_aluminiumThermalUValue2)) return;
            _aluminiumThermalUValue2 = value;
            Aluminium_Frame_UValue2 = CalculateAluminiumFrameUValue(Aluminium_Project_Divider, Aluminium_Developer_Divider_Inner,
                Aluminium_Developer_Divider_Outer, _aluminiumThermalUValue2);
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Right side thermal barrier in [mm]
    /// </summary>
    public double Aluminium_Thermal_UValue3
    {
        get => _aluminiumThermalUValue3;
        set
        {
            if (value.Equals(_aluminiumThermalUValue3)) return;
            _aluminiumThermalUValue3 = value;
            Aluminium_Frame_UValue3 = CalculateAluminiumFrameUValue(Aluminium_Project_RSide, Aluminium_Developer_RSide_Inner,
                Aluminium_Developer_RSide_Outer, _aluminiumThermalUValue3);
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Linear thermal transmittance of the Aluminium frame
    /// </summary>
    public double Aluminium_linearValue
    {
        get => _aluminiumLinearValue;
        set
        {
            if (value.Equals(_aluminiumLinearValue)) return;
            _aluminiumLinearValue = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }


    /// <summary>
    ///     Improved Spacer or Standard Aluminium Spacer
    /// </summary>
    public string Aluminium_SpacerType
    {
        get => _aluminiumSpacerType;
        set
        {
            if (value.Equals(_aluminiumSpacerType)) return;
            _aluminiumSpacerType = value;
            UpdateAluminiumLinearValue();
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     one of "BFRC Certified", "Laminated", "Developer Data" or "User Estimate"
    /// </summary>
    public string AluminiumSource
    {
        get => _aluminiumSource;
        set
        {
            if (value.Equals(_aluminiumSource)) return;
            _aluminiumSource = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }


    /// <summary>
    ///     "Bespoke" or "Generic"
    /// </summary>
    public string AluminiumType
    {
        get => _aluminiumType;
        set
        {
            if (value.Equals(_aluminiumType)) return;
            _aluminiumType = value;
            OnPropertyChanged();
            // Recalculates without checking DoCalcNow here. CalculationUValue applies that check
            // itself.
            CalculationUValue();
        }
    }

    #endregion

    /// <summary>
    ///     Description of the glazing (glass) dimensions
    /// </summary>
    public string GlazingDescription
    {
        get => _glazingDescription;
        set
        {
            if (value.Equals(_glazingDescription)) return;
            _glazingDescription = value;
            OnPropertyChanged();
        }
    }

    #region Aluminium Frame Properties

    /// <summary>
    ///     OutSide Developed dim. of the left side of the aluminium frame in [mm]
    /// </summary>
    public double Aluminium_Developer_LSide_Outer
    {
        get => _aluminiumDeveloperLSideOuter;
        set
        {
            if (value.Equals(_aluminiumDeveloperLSideOuter)) return;
            _aluminiumDeveloperLSideOuter = value;
            Aluminium_Frame_UValue = CalculateAluminiumFrameUValue(Aluminium_Project_LSide, Aluminium_Developer_LSide_Inner, _aluminiumDeveloperLSideOuter,
                Aluminium_Thermal_UValue);
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }
    #endregion

    #region Steel Frame Properties

    /// <summary>
    ///     Assigned U-value
    /// </summary>
    public double Steel_Frame_UValue
    {
        get => _steelFrameUValue;
        set
        {
            if (value.Equals(_steelFrameUValue)) return;
            _steelFrameUValue = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Orientation of the skylight: "Vertical" or "Horizontal"
    /// </summary>
    public string Orientation
    {
        get => _orientation;
        set
        {
            if (value == _orientation) return;
            _orientation = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Developed Inner dim. the divider of the aluminium frame in [mm]
    /// </summary>
    public double Aluminium_Developer_Divider_Inner
    {
        get => _aluminiumDeveloperDividerInner;
        set
        {
            if (value.Equals(_aluminiumDeveloperDividerInner)) return;
            _aluminiumDeveloperDividerInner = value;
            Aluminium_Frame_UValue2 = CalculateAluminiumFrameUValue(Aluminium_Project_Divider, _aluminiumDeveloperDividerInner,
                Aluminium_Developer_Divider_Outer, Aluminium_Thermal_UValue2);
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Assigned U-value
    /// </summary>
    public double Steel_Frame_UValue2
    {
        get => _steelFrameUValue2;
        set
        {
            if (value.Equals(_steelFrameUValue2)) return;
            _steelFrameUValue2 = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Assigned U-value
    /// </summary>
    public double Steel_Frame_UValue3
    {
        get => _steelFrameUValue3;
        set
        {
            if (value.Equals(_steelFrameUValue3)) return;
            _steelFrameUValue3 = value;
            OnPropertyChanged();
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow ?? false) CalculationUValue();
        }
    }

    /// <summary>
    ///     Projected Developed area of the right side of the steel frame
    /// </summary>
    public double Steel_Project_RSide
    {
        get => _steelProjectRSide;
        set
        {
            if (value.Equals(_steelProjectRSide)) return;
            _steelProjectRSide = value;
            // The steel right side feeds Steel_Frame_UValue3, the left side feeds
            // Steel_Frame_UValue and the divider feeds Steel_Frame_UValue2.
            Steel_Frame_UValue3 = CalculateSteelFrameUValue(_steelProjectRSide, Steel_Developer_RSide_Inner,
                Steel_Developer_RSide_Outer);
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Projected Developed area of the left side of the steel frame
    /// </summary>
    public double Steel_Project_LSide
    {
        get => _steelProjectLSide;
        set
        {
            if (value.Equals(_steelProjectLSide)) return;
            _steelProjectLSide = value;
            Steel_Frame_UValue = CalculateSteelFrameUValue(_steelProjectLSide, Steel_Developer_LSide_Inner, Steel_Developer_LSide_Outer);
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Projected Developed area the divider of the steel frame
    /// </summary>
    public double Steel_Project_Divider
    {
        get => _steelProjectDivider;
        set
        {
            if (value.Equals(_steelProjectDivider)) return;
            _steelProjectDivider = value;
            OnPropertyChanged();
            Steel_Frame_UValue2 = CalculateSteelFrameUValue(_steelProjectDivider, Steel_Developer_Divider_Inner,
                Steel_Developer_Divider_Outer);
            CalculationUValue();
        }
    }


    /// <summary>
    ///     Developed Inner Projected area of the right side of the steel frame in [mm]
    /// </summary>
    public double Steel_Developer_RSide_Inner
    {
        get => _steelDeveloperRSideInner;
        set
        {
            if (value.Equals(_steelDeveloperRSideInner)) return;
            _steelDeveloperRSideInner = value;
            Steel_Frame_UValue3 = CalculateSteelFrameUValue(Steel_Project_RSide, _steelDeveloperRSideInner, Steel_Developer_RSide_Outer);
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Developed Inner Projected area of the left side of the steel frame in [mm]
    /// </summary>
    public double Steel_Developer_LSide_Inner
    {
        get => _steelDeveloperLSideInner;
        set
        {
            if (value.Equals(_steelDeveloperLSideInner)) return;
            _steelDeveloperLSideInner = value;
            Steel_Frame_UValue = CalculateSteelFrameUValue(Steel_Project_LSide, _steelDeveloperLSideInner, Steel_Developer_LSide_Outer);
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Developed Inner Projected area the divider of the steel frame in [mm]
    /// </summary>
    public double Steel_Developer_Divider_Inner
    {
        get => _steelDeveloperDividerInner;
        set
        {
            if (value.Equals(_steelDeveloperDividerInner)) return;
            _steelDeveloperDividerInner = value;
            Steel_Frame_UValue2 = CalculateSteelFrameUValue(Steel_Project_Divider, _steelDeveloperDividerInner, Steel_Developer_Divider_Outer);
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Developed Out Projected area of the right side of the steel frame in [mm]
    /// </summary>
    public double Steel_Developer_RSide_Outer
    {
        get => _steelDeveloperRSideOuter;
        set
        {
            if (value.Equals(_steelDeveloperRSideOuter)) return;
            _steelDeveloperRSideOuter = value;
            Steel_Frame_UValue3 = CalculateSteelFrameUValue(Steel_Project_RSide, Steel_Developer_RSide_Inner, _steelDeveloperRSideOuter);
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Developed Out Projected area of the left side of the steel frame in [mm]
    /// </summary>
    public double Steel_Developer_LSide_Outer
    {
        get => _steelDeveloperLSideOuter;
        set
        {
            if (value.Equals(_steelDeveloperLSideOuter)) return;
            _steelDeveloperLSideOuter = value;
            Steel_Frame_UValue = CalculateSteelFrameUValue(Steel_Project_LSide, Steel_Developer_LSide_Inner, _steelDeveloperLSideOuter);
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Developed Out Projected area the divider of the steel frame in [mm]
    /// </summary>
    public double Steel_Developer_Divider_Outer
    {
        get => _steelDeveloperDividerOuter;
        set
        {
            if (value.Equals(_steelDeveloperDividerOuter)) return;
            _steelDeveloperDividerOuter = value;
            Steel_Frame_UValue2 = CalculateSteelFrameUValue(Steel_Project_Divider, Steel_Developer_Divider_Inner,
                _steelDeveloperDividerOuter);
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Improved Spacer or Standard Aluminium Spacer
    /// </summary>
    public string Steel_SpacerType
    {
        get => _steelSpacerType;
        set
        {
            if (value.Equals(_steelSpacerType)) return;
            _steelSpacerType = value;
            UpdateSteelLinearValue();
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Steel frame type: either "Generic" or "Bespoke"
    /// </summary>
    public string SteelType
    {
        get => _steelType;
        set
        {
            if (value.Equals(_steelType)) return;
            _steelType = value;
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Steel window source: one of "BFRC Certified", "Laminated", "Developer Data" or "User Estimate"
    /// </summary>
    public string SteelSource
    {
        get => _steelSource;
        set
        {
            if (value.Equals(_steelSource)) return;
            _steelSource = value;
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     OutSide Developed dim. of the right side of the aluminium frame in [mm]
    /// </summary>
    public double Aluminium_Developer_RSide_Outer
    {
        get => _aluminiumDeveloperRSideOuter;
        set
        {
            if (value.Equals(_aluminiumDeveloperRSideOuter)) return;
            _aluminiumDeveloperRSideOuter = value;
            Aluminium_Frame_UValue3 = CalculateAluminiumFrameUValue(Aluminium_Project_RSide, Aluminium_Developer_RSide_Inner, _aluminiumDeveloperRSideOuter,
                Aluminium_Thermal_UValue3);
            OnPropertyChanged();
            CalculationUValue();
        }
    }
    #endregion
    /// <summary>
    ///     Eval. center-pane U-value.
    ///     When negative, it will be derived by CalculateCenterPaneUValue.
    ///     Should be a valid U-value in [W/m²·K]
    /// </summary>
    public double G_Uvalue
    {
        get => _gUValue;
        set
        {
            if (value.Equals(_gUValue)) return;
            _gUValue = value;
            OnPropertyChanged();
            // A negative value makes the calculation fall back to the nominal centre-pane formula.
            CalculationUValue();
        }
    }

    /// <summary>
    ///     OutSide Developed dim. the divider of the aluminium frame in [mm]
    /// </summary>
    public double Aluminium_Developer_Divider_Outer
    {
        get => _aluminiumDeveloperDividerOuter;
        set
        {
            if (value.Equals(_aluminiumDeveloperDividerOuter)) return;
            _aluminiumDeveloperDividerOuter = value;
            Aluminium_Frame_UValue2 = CalculateAluminiumFrameUValue(Aluminium_Project_Divider, Aluminium_Developer_Divider_Inner,
                _aluminiumDeveloperDividerOuter, Aluminium_Thermal_UValue2);
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Developed Inner dim. of the right side of the aluminium frame in [mm]
    /// </summary>
    public double Aluminium_Developer_RSide_Inner
    {
        get => _aluminiumDeveloperRSideInner;
        set
        {
            if (value.Equals(_aluminiumDeveloperRSideInner)) return;
            _aluminiumDeveloperRSideInner = value;
            Aluminium_Frame_UValue3 = CalculateAluminiumFrameUValue(Aluminium_Project_RSide, _aluminiumDeveloperRSideInner, Aluminium_Developer_RSide_Outer,
                Aluminium_Thermal_UValue3);
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Developed Inner dim. of the left side of the aluminium frame in [mm]
    /// </summary>
    public double Aluminium_Developer_LSide_Inner
    {
        get => _aluminiumDeveloperLSideInner;
        set
        {
            if (value.Equals(_aluminiumDeveloperLSideInner)) return;
            _aluminiumDeveloperLSideInner = value;
            Aluminium_Frame_UValue = CalculateAluminiumFrameUValue(Aluminium_Project_LSide, _aluminiumDeveloperLSideInner, Aluminium_Developer_LSide_Outer,
                Aluminium_Thermal_UValue);
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Linear thermal transmittance of the Steel frame
    /// </summary>
    public double Steel_linearValue
    {
        get => _steelLinearValue;
        set
        {
            if (value.Equals(_steelLinearValue)) return;
            _steelLinearValue = value;
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    /// <summary>
    ///     Property indicating whether to include the divider or not
    /// </summary>
    public bool IncludeDivider
    {
        get => _includeDivider;
        set
        {
            if (value.Equals(_includeDivider)) return;
            _includeDivider = value;
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    #region Calculation Methods

    /// <summary>
    ///     Calculates the length of glazing perimeter contacting frame in meters
    ///     This represents the total perimeter of the glazed area, accounting for frame
    ///     and divider deductions
    /// </summary>
    /// <returns>Total glazing perimeter in meters</returns>
    public double CalculateGlazingPerimeter()
    {
        // Calculate window dimensions in meters
        double windowHeightM = WindowHeight / 1000.0; // Convert mm to m
        // Returns the glass-to-frame edge length in metres, as used for the ψ·l term.
        double windowWidthM = WindowWidth / 1000.0;   // Convert mm to m
        
        double l = 0;

        switch (FrameType)
        {
            case FrameTypes.WoodenFrame:
                // For wooden frames, calculate actual glazing dimensions
                l = 2 * (windowHeightM + windowWidthM);

                // IGU internal dimensions: deductions to IGU internal size
                double topDeduction = Wood_frameLSideW / 1000.0;     // Left side frame width
                // Every side deduction here uses the left side width except the right-hand term,
                // which uses Wood_frameRSideW.
                double bottomDeduction = Wood_frameLSideW / 1000.0;     // Left side frame width (symmetry)
                double glazedHeight = windowHeightM - topDeduction - bottomDeduction;     // Glazed height
                // Negative glazed sizes are clamped to 0 so that oversized frame widths give a
                // length of 0, not a negative length.
                if (glazedHeight < 0) glazedHeight = 0;

                double leftDeduction = Wood_frameLSideW / 1000.0;     // Left side frame width (symmetry)
                double rightDeduction = Wood_frameRSideW / 1000.0;     // Right side frame width
                double dividerDeduction = IncludeDivider ? Wood_frameDividerW / 1000.0 : 0;  // Divider width if present
                double glazedWidth = windowWidthM - leftDeduction - rightDeduction - dividerDeduction; // Glazed width
                if (glazedWidth < 0) glazedWidth = 0;

                // With a divider there are two panes, so the glazed height is counted four times
                // and the width twice. Example: glazedHeight 1.06 and glazedWidth 0.86 give 5.96 m
                // with a divider, or 3.84 m without.
                if (IncludeDivider)
                {
                    // With a divider, each glazed pane adds its own vertical edges
                    l = 4 * glazedHeight + 2 * glazedWidth;
                }
                else
                {
                    // No divider: perimeter of the single glazed area
                    l = 2 * (glazedHeight + glazedWidth);
                }
                break;

            case FrameTypes.PlasticFrame:
                // For plastic frames
                l = 2 * (windowHeightM + windowWidthM); // Simplified calculation
                
                // For plastic, only a divider with non-zero width adds two edges of the full
                // height.
                if (IncludeDivider && Plastic_frameDividerW > 0)
                {
                    // Add divider contribution
                    l += 2 * windowHeightM;
                }
                break;

            case FrameTypes.AluminiumFrame:
                // For aluminium frames
                l = 2 * (windowHeightM + windowWidthM); // Simplified calculation
                
                // The aluminium and steel branches subtract the divider's projected width in
                // metres from the extra divider edges.
                if (IncludeDivider && Aluminium_Project_Divider > 0)
                {
                    // Add divider contribution
                    l += 2 * windowHeightM - (Aluminium_Project_Divider / 1000.0);
                }
                break;

            case FrameTypes.SteelFrame:
                // For steel frames
                l = 2 * (windowHeightM + windowWidthM); // Simplified calculation
                
                if (IncludeDivider && Steel_Project_Divider > 0)
                {
                    // Add divider contribution
                    l += 2 * windowHeightM - (Steel_Project_Divider / 1000.0);
                }
                break;
        }

        return l;
    }

    /// <summary>
    ///     Gets the U-value for the center pane glazing
    /// </summary>
    /// <returns>Glazing U-value in W/(m²·K)</returns>
    public double GetGlazingUValue()
    {
        // Based on the glazing type, return the appropriate U-value
        if (_glazingUValues.TryGetValue(GlazingType, out double uValue))
        {
            // A GlazingType not found in the table returns the current UValue field instead of a
            // table value.
            return uValue;
        }
        
        // If not found in dictionary, return a default value based on the UValue property
        return _uValue;
    }

    /// <summary>
    ///     Gets the horizontal orientation correction factor
    /// </summary>
    /// <returns>Factor 1.1 for horizontal roof windows, 1.0 for other orientations</returns>
    private double GetOrientationFactor()
    {
        // For roof windows with horizontal orientation
        if (Type == "RoofWindow" && Orientation == "Horizontal")
        {
            // Applies only when Type is "RoofWindow" and Orientation is "Horizontal". The default
            // Type is "Window".
            return HorizontalRoofWindowFactor;
        }
        
        // Default factor for vertical orientation or other window types
        return 1.0;
    }

    /// <summary>
    ///     Gets the calculated U-value for the steel frame
    /// </summary>
    public double GetSteelFrameUValue()
    {
        // Calculate area-weighted average of the three steel frame U-values
        double lSideArea = (Steel_Project_LSide / 1000.0) * (WindowHeight / 1000.0); // m²
        // The height is a common factor of every area, so the weights are really the projected
        // widths. Example: 50 mm left, 50 mm right and no divider give the plain average of the
        // left and right values.
        double rSideArea = (Steel_Project_RSide / 1000.0) * (WindowHeight / 1000.0); // m²
        double dividerArea = IncludeDivider ? (Steel_Project_Divider / 1000.0) * (WindowHeight / 1000.0) : 0; // m²
        
        double totalArea = lSideArea + rSideArea + dividerArea;
        // With no projected width at all, the result is 0, which avoids dividing by zero.
        if (totalArea <= 0) return 0;
        
        double weightedSum = (lSideArea * Steel_Frame_UValue) +
                            (rSideArea * Steel_Frame_UValue3) +
                            (dividerArea * Steel_Frame_UValue2);
        
        return weightedSum / totalArea;
    }

    /// <summary>
    ///     Gets the applicable aluminium frame U-value based on the frame configuration
    /// </summary>
    public double GetAluminiumFrameUValue()
    {
        // Calculate area-weighted average of the three aluminium frame U-values
        double lSideArea = (Aluminium_Project_LSide / 1000.0) * (WindowHeight / 1000.0); // m²
        double rSideArea = (Aluminium_Project_RSide / 1000.0) * (WindowHeight / 1000.0); // m²
        double dividerArea = IncludeDivider ? (Aluminium_Project_Divider / 1000.0) * (WindowHeight / 1000.0) : 0; // m²
        
        double totalArea = lSideArea + rSideArea + dividerArea;
        if (totalArea <= 0) return 0;
        
        double weightedSum = (lSideArea * Aluminium_Frame_UValue) +
                            (rSideArea * Aluminium_Frame_UValue3) +
                            (dividerArea * Aluminium_Frame_UValue2);
        
        return weightedSum / totalArea;
    }

    /// <summary>
    ///     Gets the calculated U-value for the plastic frame based on the plastic type
    /// </summary>
    public double GetPlasticFrameUValue()
    {
        // With no source chosen, the current value is kept. Otherwise the value is set from the
        // type table, which also updates Plastic_UValue2 and the stored third value.
        if (string.IsNullOrEmpty(PlasticSource))
            return Plastic_UValue; // Fallback to existing Plastic_UValue

        // Return predefined U-values based on plastic type
        double uValue;
        switch (PlasticType)
        {
            case "2 Hollow Chambers":
                uValue = 2.2; // Standard value for 2-chamber PVC-U frames
                break;
            case "3 Hollow Chambers":
                uValue = 2.0; // Improved value for 3-chamber PVC-U frames
                break;
            case "Polyurethane":
                uValue = 2.8; // Standard value for PU frames
                break;
            default:
                // Any unrecognised plastic type is treated as 2-chamber, 2.2.
                uValue = 2.2; // Default to 2-chamber PVC-U
                break;
        }

        Plastic_UValue = uValue;
        return Plastic_UValue;
    }

    /// <summary>
    ///     Gets the U-Value, in [W/(m².K)] based on the wood type and thickness value
    /// </summary>
    /// <param name="thickness">The thickness of the wood material</param>
    /// <returns>The corresponding U-Value factor based on wood type and thickness</returns>
    public double GetWoodTypeFactor(double thickness)
    {
        double d;
        // Any WoodType other than exactly "Hardwood", including an empty one, uses the softwood
        // table.
        if (WoodType == "Hardwood")
        {
            d = GetHardwoodUValue(thickness);
        }
        else
        {
            d = GetSoftwoodUValue(thickness);
        }

        return d;
    }

    private double GetHardwoodUValue(double thickness)
    {
        // Bands are checked from the thickest down, so each band covers from its lower bound up to
        // the next threshold. Example: 110 mm gives 1.74. Anything under 10 mm, including 0 or a
        // negative value, gives 3.0.
        if (thickness >= 200.0)
            return 1.0;
        if (thickness >= 175.0)
            return 1.200;
        if (thickness >= 160.0)
            return 1.260;
        if (thickness >= 150.0)
            return 1.33;
        if (thickness >= 125.0)
            return 1.52;
        if (thickness >= 100.0)
            return 1.74;
        if (thickness >= 75.0)
            return 2.01;
        if (thickness >= 50.0)
            return 2.340;
        if (thickness >= 25.0)
            return 2.365;
        if (thickness >= 10.0)
            return 3.0;
        return 3.0;
    }

    private double GetSoftwoodUValue(double thickness)
    {
        // Same banding as hardwood. Anything under 10 mm gives 2.6. Example: 110 mm gives 1.48.
        if (thickness >= 200.0)
            return 1.0;
        if (thickness >= 175.0)
            return 1.2;
        if (thickness >= 160.0)
            return 1.05;
        if (thickness >= 150.0)
            return 1.11;
        if (thickness >= 125.0)
            return 1.275;
        if (thickness >= 100.0)
            return 1.480;
        if (thickness >= 75.0)
            return 1.725;
        if (thickness >= 50.0)
            return 2.02;
        if (thickness >= 25.0)
            return 2.765;
        if (thickness >= 10.0)
            return 2.580;
        return 2.6;
    }

    /// <summary>
    ///     Gets the linear thermal transmittance (ψ-value) for the selected frame type
    /// </summary>
    /// <returns>Linear thermal transmittance in W/(m·K)</returns>
    public double GetLinearThermalTransmittance()
    {
        // SINGLE GLAZING
        if (GlazingType == "Single")
        {
            // Single glazing has no spacer, so no edge loss applies.
            return 0;
        }   
        
        var psiFrame = FrameType switch
        {
            FrameTypes.WoodenFrame => Wood_linearValue,
            FrameTypes.PlasticFrame => PlasticlinearValue,
            FrameTypes.AluminiumFrame => Aluminium_linearValue,
            FrameTypes.SteelFrame => Steel_linearValue,
            _ => 0.05
        };
        return psiFrame;
    }

    /// <summary>
    ///     Calculates the frame area in m² for the selected frame type
    /// </summary>
    public double CalculateFrameArea()
    {
        double frameArea = 0;
        double h = WindowHeight / 1000.0;
        double w = WindowWidth / 1000.0;

        switch (FrameType)
        {
            case FrameTypes.WoodenFrame:
                // Wood: left side width × height plus left thickness × width. Without a divider
                // this pair is doubled to stand for the right side and the second horizontal
                // member.
                frameArea += Wood_frameLSideW / 1000.0 * h;
                frameArea += Wood_frameLSideT / 1000.0 * w;
                if (IncludeDivider)
                {
                    frameArea += Wood_frameRSideW / 1000.0 * h;
                    frameArea += Wood_frameDividerW / 1000.0 * h;
                    frameArea += Wood_frameRSideT / 1000.0 * w;
                }
                else
                {
                    frameArea *= 2;
                }
                break;
            case FrameTypes.PlasticFrame:
                frameArea += Plastic_frameLSide / 1000.0 * h;
                frameArea += Plastic_frameRSideW / 1000.0 * h;
                if (IncludeDivider)
                {
                    frameArea += Plastic_frameDividerW / 1000.0 * h;
                }
                // Plastic top and bottom members both use the right side width across the full
                // window width.
                frameArea += Plastic_frameRSideW / 1000.0 * w * 2;
                break;
            case FrameTypes.AluminiumFrame:
                // Aluminium member width is the mean of inner and outer developed widths; dividing
                // by 2000 halves and converts mm to m. Example: 100 and 80 mm over 1.2 m give
                // 0.108 m².
                double leftArea = (Aluminium_Developer_LSide_Inner + Aluminium_Developer_LSide_Outer) / 2000.0 * h;
                double rightArea = (Aluminium_Developer_RSide_Inner + Aluminium_Developer_RSide_Outer) / 2000.0 * h;
                frameArea += leftArea + rightArea;
                if (IncludeDivider)
                {
                    double dividerArea = (Aluminium_Developer_Divider_Inner + Aluminium_Developer_Divider_Outer) / 2000.0 * h;
                    frameArea += dividerArea;
                }
                break;
            case FrameTypes.SteelFrame:
                double steelLeftArea = (Steel_Developer_LSide_Inner + Steel_Developer_LSide_Outer) / 2000.0 * h;
                double steelRightArea = (Steel_Developer_RSide_Inner + Steel_Developer_RSide_Outer) / 2000.0 * h;
                frameArea += steelLeftArea + steelRightArea;
                if (IncludeDivider)
                {
                    double steelDividerArea = (Steel_Developer_Divider_Inner + Steel_Developer_Divider_Outer) / 2000.0 * h;
                    frameArea += steelDividerArea;
                }
                break;
        }

        return frameArea;
    }

    /// <summary>
    ///     Calculates the glazed area in m²: the window area less the vertical frame members
    ///     and the top and bottom frame members between them
    /// </summary>
    public double CalculateGlazedArea()
    {
        // Frame dimensions from the frame properties
        double leftFrameWidth = 0;
        double rightFrameWidth = 0;
        double dividerWidth = 0;
        double w = WindowWidth/1000.0;
        double h = WindowHeight/1000.0;
        double totalArea = w * h; // m2
        double horizontalMemberWidth = 0; // m 
        
        
        switch (FrameType)
        {
            case FrameTypes.WoodenFrame:
                leftFrameWidth = Wood_frameLSideW/1000.0 ;
                rightFrameWidth = Wood_frameRSideW/1000.0;
                dividerWidth = IncludeDivider ? Wood_frameDividerW/1000.0 : 0;
                // The top and bottom members are taken to be as deep as the left side member.
                horizontalMemberWidth = leftFrameWidth;
                break;
            case FrameTypes.PlasticFrame:
                leftFrameWidth = Plastic_frameLSide/1000.0;
                rightFrameWidth = Plastic_frameRSideW/1000.0;
                dividerWidth = IncludeDivider ? Plastic_frameDividerW/1000.0 : 0;
                horizontalMemberWidth = leftFrameWidth;
                break;
            case FrameTypes.AluminiumFrame:
                leftFrameWidth = Aluminium_Project_LSide/1000.0;
                rightFrameWidth = Aluminium_Project_RSide/1000.0;
                dividerWidth = IncludeDivider ? Aluminium_Project_Divider/1000.0 : 0;
                horizontalMemberWidth = leftFrameWidth;
                break;
            case FrameTypes.SteelFrame:
                leftFrameWidth = Steel_Project_LSide/1000.0;
                rightFrameWidth = Steel_Project_RSide/1000.0;
                dividerWidth = IncludeDivider ? Steel_Project_Divider/1000.0 : 0;
                horizontalMemberWidth = leftFrameWidth;
                break;
        }

        // Frame area
        double frameArea = leftFrameWidth * h 
                     + rightFrameWidth * h 
                     + (dividerWidth * h)
                    +  2 * horizontalMemberWidth * (w - leftFrameWidth - rightFrameWidth - dividerWidth);
        return totalArea - frameArea;
    }

    public (double ag1, double ag2, double ag3, double totalGlazedArea, double totalArea) CalculateFrameAreas()
        {
            double leftFrameWidth = 0;
            double rightFrameWidth = 0;
            double dividerWidth = 0;
            
            switch (FrameType)
            {
                case FrameTypes.WoodenFrame:
                    leftFrameWidth = Wood_frameLSideW/1000.0;
                    rightFrameWidth = Wood_frameRSideW/1000.0;
                    dividerWidth = IncludeDivider ? Wood_frameDividerW/1000.0 : 0;
                    break;
                case FrameTypes.PlasticFrame:
                    leftFrameWidth = Plastic_frameLSide/1000.0;
                    rightFrameWidth = Plastic_frameRSideW/1000.0;
                    dividerWidth = IncludeDivider ? Plastic_frameDividerW/1000.0 : 0;
                    break;
                case FrameTypes.AluminiumFrame:
                    leftFrameWidth = Aluminium_Project_LSide/1000.0;
                    rightFrameWidth = Aluminium_Project_RSide/1000.0;
                    dividerWidth = IncludeDivider ? Aluminium_Project_Divider/1000.0 : 0;
                    break;
                case FrameTypes.SteelFrame:
                    leftFrameWidth = Steel_Project_LSide/1000.0;
                    rightFrameWidth = Steel_Project_RSide/1000.0;
                    dividerWidth = IncludeDivider ? Steel_Project_Divider/1000.0 : 0;
                    break;
            }
            double totalWidth = WindowWidth/1000.0;
            double totalHeight = WindowHeight/1000.0;
            double totalArea = totalWidth * totalHeight;
            
            // Glazed area
            double totalGlazedArea = CalculateGlazedArea();
            
            // Frame area = total area - glazed area
            double totalFrameArea = totalArea - totalGlazedArea;
            
            // Calculate linear lengths
            double leftOfDivider = (DividerLeftSide > 0 ? DividerLeftSide : WindowWidth / 2) / 1000.0;  // Left from divider
            // Both halves use DividerLeftSide, or half the width without one, so the top and
            // bottom members are split evenly on the two sides.
            double rightOfDivider = leftOfDivider;  // Right from divider
            
            // Area of the vertical frame members = height × (leftFrameWidth + rightFrameWidth + dividerWidth)
            double frameAreaVertical = totalHeight * (leftFrameWidth + rightFrameWidth + dividerWidth);
            
            // Horizontal frame area = total frame - vertical frame area
            double frameAreaHorizontal = totalFrameArea - frameAreaVertical;
            
            // Depth of the horizontal frame members
            double horizontalFrameDepth = frameAreaHorizontal / (2 * (leftOfDivider + rightOfDivider));
            
            // Ag1  Left frame area including its share of the top and bottom members
            double ag1 = (leftFrameWidth*totalHeight)
                        + (2 * horizontalFrameDepth * leftOfDivider);

            // Ag2  Right frame area including its share of the top and bottom members
            double ag2 = (rightFrameWidth*totalHeight)
                         + (2 * horizontalFrameDepth * rightOfDivider);
            
            // Ag3  Divider frame area
            double ag3 = dividerWidth*totalHeight;

            // The tuple order is relied on by CalculationUValue: three member areas, then glazed
            // area, then whole area.
            return (ag1, ag2, ag3, totalGlazedArea, totalArea);
        }

    /// <summary>
    ///     Calculates the steel frame U-value from the given projected and developed (inner and outer) dimensions
    /// </summary>
    /// <returns>Steel frame U-value in W/(m²·K)</returns>
    public double CalculateSteelFrameUValue(double projectedWidth, double developedInnerWidth, double developedOuterWidth)
    {
        
        // Convert to meters
        projectedWidth /= 1000.0;
        // Widths are converted to metres. The constants 0.1 and 0.04 divide the inner and outer
        // developed widths respectively.
        developedInnerWidth /= 1000.0;
        developedOuterWidth /= 1000.0;
        
    
        // Internal conduction coefficient
        double conductionFactor = 9.036036036036037;

        double numerator = 3.0 * ((developedInnerWidth / 0.1) + (developedOuterWidth / 0.04));
        double denominator = conductionFactor * 2.0 * projectedWidth;
        
        // Example: projected 50, inner 60, outer 60 mm give 3 × (0.6 + 1.5) / (9.036 × 2 × 0.05) ≈
        // 6.972. A projected width of 0 divides by zero, giving infinity or NaN under double
        // arithmetic.
        return Math.Round(numerator / denominator, 3);
    }

    /// <summary>
    ///     Calculates the aluminium frame U-value from the projected and the developed inner and
    ///     outer dimensions (BS EN ISO 10077-1, metal frame without thermal break)
    /// </summary>
    /// <param name="projectedWidthMm">Projected width of the aluminium element in mm</param>
    /// <param name="developedInnerMm">Internal developed width dimension in mm</param>
    /// <param name="developedOuterMm">External developed width dimension in mm</param>
    /// <param name="thermalBreakWidthMm">Thermal break width in mm</param>
    /// <returns>Aluminium frame value rounded to 3 decimal places</returns>
    public double CalculateAluminiumFrameUValue(double projectedWidthMm,
                                    double developedInnerMm,
                                    double developedOuterMm,
                                    double thermalBreakWidthMm)
    {
        // The member runs the window height on every side, so the height cancels from the area
        // ratios and the value does not depend on it.
        double aProjected = projectedWidthMm / 1000.0; // projected width (m)

        // Extract metric values
        double aInner  = developedInnerMm / 1000.0;   // residual exposed inner material (m)
        double aOuter = developedOuterMm / 1000.0;   // residual exposed outer material (m)

        // Uf = 1 / (Rsi·Af/Ad,i + Rse·Af/Ad,e). Example: projected 50 mm, inner 100 mm and outer
        // 80 mm give 1 / (0.13 × 0.5 + 0.04 × 0.625) = 1 / 0.09 ≈ 11.111. A member with no
        // projected width, such as a divider not yet entered, gives 0.
        double frameUValue = aProjected > 0 ? 1 / (0.13 * aProjected / aInner + 0.04 * aProjected / aOuter) : 0;

        return Math.Round(frameUValue, 3);
    }

    #endregion

    /// <summary>
    ///     Calculates the U-Value of the element.
    ///     If doCalcNow is false, the function will exit without recalculating.
    /// </summary>
    public override void CalculationUValue()
    {
        if (_isCalculating) return;

        // Nothing is computed unless a selected entry exists and has DoCalcNow set. Every setter
        // that calls this method relies on that gate.
        if (CurrentData.Instance.SelectedUinfo == null) return;
        if (!CurrentData.Instance.SelectedUinfo.DoCalcNow) return;

        // Proceed with calculation
        _isCalculating = true;


        try
        {
            // The base calculation runs before any window-specific work.
            base.CalculationUValue();

            double area = WindowHeight /1000.0 * WindowWidth/1000.0; // Convert mm to m²
            // A zero or negative width or height gives a U-value of 0 and stops early. The finally
            // block still runs, so DoCalcNow is cleared on this path too.
            if (area <= 0)
            {
                UValue = 0;
                return;
            }
            // The centre-pane value comes from G_Uvalue, or from the nominal formula when G_Uvalue
            // is negative.
            double centerPaneUValue = GetCenterPaneUValue();
            double uValue = 0;

            // Populate spacer and thermal transmittance properties
            if (FrameType == FrameTypes.WoodenFrame)
            {
                // The linear value for the chosen frame is refreshed first so that
                // GetLinearThermalTransmittance reads a value that matches the current glazing and
                // spacer. Single glazing gives 0.
                UpdateWoodLinearValue();
            }
            else if (FrameType == FrameTypes.PlasticFrame)
            {
                UpdatePlasticLinearValue();
            }
            else if (FrameType == FrameTypes.AluminiumFrame)
            {
                UpdateAluminiumLinearValue();
            }
            else if (FrameType == FrameTypes.SteelFrame)
            {
                UpdateSteelLinearValue();
            }

            var psiTotal = GetLinearThermalTransmittance();
            double l = 0;
            // ag1 to ag3 are the frame member areas and totalArea is width × height, all in m².
            var (ag1, ag2, ag3, glazedArea, totalArea) = CalculateFrameAreas();

            // Steel framing
            if (FrameType == FrameTypes.SteelFrame)
            {
                // Steel takes an area-weighted frame value. Its edge length is the outer perimeter
                // plus twice the height when a divider with non-zero projected width is included.
                uValue = GetSteelFrameUValue();
                
                // Length of the linear conduction path
                double h = WindowHeight / 1000.0; 
                double w = WindowWidth / 1000.0; 
                
                // Example: h = 1.2 m and w = 1.0 m give l = 4.4 m, or 6.8 m with a divider.
                l = 2 * (h + w);
                if (IncludeDivider && Steel_Project_Divider > 0)
                {
                    // Add the full glazing height for the divider
                    l += 2 * h;
                }
            }
            // Aluminium framing
            else if (FrameType == FrameTypes.AluminiumFrame)
            {
                // Aluminium uses the same edge length rule as steel.
                uValue = GetAluminiumFrameUValue();
                
                // Length of the linear conduction path
                double h = WindowHeight / 1000.0; 
                double w = WindowWidth / 1000.0; 
                l = 2 * (h + w);
                if (IncludeDivider && Aluminium_Project_Divider > 0)
                {
                    // Add the full glazing height for the divider
                    l += 2 * h;
                }
                
                psiTotal = GetLinearThermalTransmittance();
            }
            else
            {

                // Wood and plastic take a single frame value here: Wood_UValue or Plastic_UValue.
                // Their edge length is the glazing perimeter inside the frame.
                var frameUValue = FrameType switch
                    {
                        FrameTypes.PlasticFrame => Plastic_UValue,
                        FrameTypes.WoodenFrame => Wood_UValue,
                        FrameTypes.AluminiumFrame => Aluminium_Frame_UValue,
                        _ => 0
                    };
                uValue = frameUValue;
                
                l = CalculateGlazingPerimeter();
                psiTotal = GetLinearThermalTransmittance();
            }
            // Total frame area: the whole area less the glazed area, which holds with or
            // without a divider.
            var at = totalArea - glazedArea;
            // Single glazing carries no edge loss, whatever the linear value holds.
            if (GlazingType == "Single")
            {
                psiTotal = 0;
            }
            
            // Area-weighted result: (Ug·Ag + Uf·Af + ψ·l) / A. Wood example: 1000 × 1200 mm, 70 mm
            // sides, no divider, Ug 1.4, Uf 1.74, ψ 0.06. That gives Ag 0.9116, Af 0.2884 and l
            // 3.84, so (1.27624 + 0.501816 + 0.2304) / 1.2 ≈ 1.674.
            uValue = (centerPaneUValue * glazedArea + at * uValue + psiTotal * l) / totalArea;
            // UValue is assigned once, so the stored previous value is the last run's result.
            // The correction tests only Orientation == "Horizontal". For example, 1.674 becomes
            // 1.841.
            UValue = ApplyOrientationCorrection(uValue);

            if (CurrentData.Instance.SelectedUinfo == null) return;
            OnPropertyChanged(nameof(UValue));
            OnPropertyChanged(nameof(UValueRounded));
            OnPropertyChanged(nameof(UValueRounded4));
        }
        finally
        {
            // The flag is reset and DoCalcNow cleared even if an exception is thrown. Each later
            // recalculation therefore needs DoCalcNow set again.
            _isCalculating = false;
            OnPropertyChanged(nameof(UValue));
            CurrentData.Instance.SelectedUinfo.DoCalcNow = false;

        }
    }
    public double GetCenterPaneUValue()
    {
        // If G_Uvalue is negative, calculate it
        // Otherwise, use the provided value
        if (G_Uvalue < 0)
        {  
            // Only a negative value triggers the nominal formula. A value of 0 is used as given.
            return CalculateCenterPaneUValue();
        }
        else
        {
            return G_Uvalue;
        }
    }


    /// <summary>
    ///     Calculates a nominal center-pane U-value, used when G_Uvalue is negative
    /// </summary>
    /// <returns>Calculated center-pane U-value in W/(m²·K)</returns>
    public double CalculateCenterPaneUValue()
    {
        // Constants for calculation
        double Rsi = 0.13; // Surface resistance
        double Rse = 0.04; // Surface resistance
        
        double paneThickness = 0.004; // Thickness of each pane in meters
        double insulationDepth = 0.17; // Insulation material depth in meters

        // 1 / (0.13 + 0.004 + 0.17 + 0.004 + 0.04) = 1 / 0.348 ≈ 2.874 W/m²·K.
        return 1 / (Rsi + paneThickness + insulationDepth + paneThickness + Rse);
    }
    
    /// <summary>
    /// Apply Horizontal window factor
    /// </summary>
    /// <param name="uValue">Unfactor U</param>
    /// <returns>U-value corrected for the orientation</returns>
    private double ApplyOrientationCorrection(double uValue)
    {
        // Unlike GetOrientationFactor, this does not check Type, so any horizontal element is
        // scaled by 1.1.
        if (Orientation == "Horizontal")
        {
            return uValue * HorizontalRoofWindowFactor;
        }
        return uValue;
    }
    
    public void UpdatePlasticLinearValue()
    {
        if (GlazingType == "Single")
        {
            PlasticlinearValue = 0;
        }
        else
        {
            // Only the exact text "Improved Spacer" selects the lower value; anything else,
            // including empty, gets the standard spacer value. The same rule holds for the wood,
            // aluminium and steel variants below.
            PlasticlinearValue = Plastic_SpacerType == "Improved Spacer" ? 0.06 : 0.08;
        }
    }
    
    public void UpdateWoodLinearValue()
    {
        if (GlazingType == "Single")
        {
            Wood_linearValue = 0;
        }
        else
        {
            Wood_linearValue = Wood_SpacerType == "Improved Spacer" ? 0.06 : 0.08;
        }
    }
    
    public void UpdateAluminiumLinearValue()
    {
        if (GlazingType == "Single")
        {
            Aluminium_linearValue = 0;
        }
        else
        {
            // Aluminium ψ values: 0.08 improved and 0.11 standard.
            Aluminium_linearValue = Aluminium_SpacerType == "Improved Spacer" ? 0.08 : 0.11;
        }
    }
    
    public void UpdateSteelLinearValue()
    {
        if (GlazingType == "Single")
        {
            Steel_linearValue = 0;
        }
        else
        {
            // Steel ψ values: 0.04 improved and 0.05 standard.
            Steel_linearValue = Steel_SpacerType == "Improved Spacer" ? 0.04 : 0.05;
        }
    }

    /// <summary>
    ///     Updates aluminium frame U-values using the calculation method
    /// </summary>
    public void UpdateAluminiumFrameUValues()
    {
        // Default thermal break width in mm
        double thermalBreakWidth = 20; // mm
        
        // Update all aluminium frame U-values
        Aluminium_Frame_UValue = CalculateAluminiumFrameUValue(Aluminium_Project_LSide, Aluminium_Developer_LSide_Inner, 
                                                               Aluminium_Developer_LSide_Outer, thermalBreakWidth);
        // The right side writes to the third value, as the frame setters do. Without a divider,
        // the second value keeps whatever it held before.
        Aluminium_Frame_UValue3 = CalculateAluminiumFrameUValue(Aluminium_Project_RSide, Aluminium_Developer_RSide_Inner, 
                                                                Aluminium_Developer_RSide_Outer, thermalBreakWidth);
        
        // Only update divider if present
        if (IncludeDivider)
        {
            Aluminium_Frame_UValue2 = CalculateAluminiumFrameUValue(Aluminium_Project_Divider, Aluminium_Developer_Divider_Inner, 
                                                                    Aluminium_Developer_Divider_Outer, thermalBreakWidth);
        }
    }
    
    /// <summary>
    ///     Updates steel frame U-values using the calculation method
    /// </summary>
    public void UpdateSteelFrameUValues()
    {
        // Update all steel frame U-values
        Steel_Frame_UValue = CalculateSteelFrameUValue(Steel_Project_LSide, Steel_Developer_LSide_Inner, Steel_Developer_LSide_Outer);
        // Without a divider, Steel_Frame_UValue2 keeps its earlier value.
        Steel_Frame_UValue3 = CalculateSteelFrameUValue(Steel_Project_RSide, Steel_Developer_RSide_Inner, Steel_Developer_RSide_Outer);
        
        // Only update divider if present
        if (IncludeDivider)
        {
            Steel_Frame_UValue2 = CalculateSteelFrameUValue(Steel_Project_Divider, Steel_Developer_Divider_Inner, Steel_Developer_Divider_Outer);
        }
    }
}
