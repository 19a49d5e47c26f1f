/*
 * Computes a basement's equivalent U-value from its geometry, ground conductivity and the
 * inherited layer calculation. Almost every input setter reruns CalculationUValue. That method
 * first runs the base layer pass, then applies the heated floor and wall ground formulas, or
 * CalculateUnheatedBasementUValue for an unheated basement, and finally an optional resistance
 * delta. A re-entrancy flag stops nested recalculation, and a DoCalcNow switch on the currently
 * selected info object can suspend calculation altogether.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using static UValueCalculator.Classes.Enums;

namespace UValueCalculator.Classes;

public class Basement : BaseCalculation, INotifyPropertyChanged
{
    public string Name { get; set; } = "Basement";
    private double _exposedPerimeter;
    private double _floorArea;
    private double _wallThickness;
    private double _aveDepth;
    private double _floorHeight;
    private double _thermalResistanceFloor;
    /// <summary>
    /// Default air change rate 0.3 and above-ground wall U-value 0.5, so the unheated formula has
    /// ventilation and above-ground terms even if these are never set.
    /// </summary>
    private double _airChangeRate = 0.3;
    private double _thermalResistanceWall;
    private double _uValueWallAboveGround = 0.5;
    private double _internalTemperature;
    private double _externalTemperature;
    private double _lambdaGround;
    private bool _uValueCorrection;
    private double _uValueCorrectionDelta;
    private Basement.BasementTypes _basementType;
    private bool _includeWall;
    private bool _includeFloor;
    public BaseCalculation?     FloorConstruction     { get; set; } = null;
    public BaseCalculation?     WallConstruction      { get; set; } = null;
    public string?               Type                 { get; set; } = null;
    public ObservableCollection<UElement>?  FloorLayers;
    public ObservableCollection<UElement>?  WallLayers;
    
    /// <summary>
    /// Set for the body of CalculationUValue, so any setter reached during it returns early instead
    /// of starting a nested calculation.
    /// </summary>
    private bool _isCalculating;

    public Basement()
    {
    }
    
    // Return the selected basement type
    public BasementTypes BasementType
    {
        get => _basementType;
        set
        {
            if (_basementType != value)
            {
                _basementType = value;
                OnPropertyChanged();
                // Unlike most setters here, this one notifies before recalculating.
                CalculationUValue();
            }
        }
    }

    // Calculate the floor characteristic dimension (B)
    public double FloorCharacteristicDimensionB
    {
        get
        {
            // B' is the area divided by half the perimeter: 100 m² with 40 m of exposed perimeter
            // gives 5.
            if (FloorArea == 0) return 0;
            return FloorArea / (0.5 * ExposedPerimeter);
        }
    }

    public double UValueRounded
    {
        get { return Math.Round(UValue, 2); }
    }
    public double UValueRounded4
    {
        get { return Math.Round(UValue, 4); }
    }

    private string? _groundType = string.Empty;

    public string? GroundType
    {
        get => _groundType;
        set
        {
            if (value == _groundType) return;
            _groundType = value;
            OnPropertyChanged();
            // LambdaGround is derived from GroundType, so both changes are announced.
            OnPropertyChanged(nameof(LambdaGround));
            CalculationUValue();
        }
    }

    public double ExposedPerimeter
    {
        get => _exposedPerimeter;
        set
        {
            if (value.Equals(_exposedPerimeter)) return;
            _exposedPerimeter = value;
            // Recalculates before raising the change, so listeners see the new U-value when
            // notified. Most numeric setters below follow the same order.
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    public double FloorArea
    {
        get => _floorArea;
        set
        {
            if (value.Equals(_floorArea)) return;
            _floorArea = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    public double WallThickness
    {
        get => _wallThickness;
        set
        {
            if (value.Equals(_wallThickness)) return;
            _wallThickness = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    public double AveDepth
    {
        get => _aveDepth;
        set
        {
            if (value.Equals(_aveDepth)) return;
            _aveDepth = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    // User Injectable properties

    public double FloorHeight
    {
        get => _floorHeight;
        set
        {
            if (value.Equals(_floorHeight)) return;
            _floorHeight = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    public double ThermalResistanceFloor
    {
        get => _thermalResistanceFloor;
        set
        {
            if (value.Equals(_thermalResistanceFloor)) return;
            _thermalResistanceFloor = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    public double ThermalResistanceWall
    {
        get => _thermalResistanceWall;
        set
        {
            if (value.Equals(_thermalResistanceWall)) return;
            _thermalResistanceWall = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    public double AirChangeRate
    {
        get => _airChangeRate;
        set
        {
            if (value.Equals(_airChangeRate)) return;
            _airChangeRate = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    public double UValueWallAboveGround
    {
        get => _uValueWallAboveGround;
        set
        {
            if (value.Equals(_uValueWallAboveGround)) return;
            _uValueWallAboveGround = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    public double InternalTemperature
    {
        get => _internalTemperature;
        set
        {
            if (value.Equals(_internalTemperature)) return;
            _internalTemperature = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    public double ExternalTemperature
    {
        get => _externalTemperature;
        set
        {
            if (value.Equals(_externalTemperature)) return;
            _externalTemperature = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// 0.13 when walls are included, otherwise 0.17. The heated wall formula uses the literals 0.13
    /// and 0.17 rather than this property.
    /// </summary>
    public double Rsi => IncludeWalls ? 0.13 : 0.17;

    public bool IncludeWalls
    {
        get => _includeWall;
        set
        {
            if (value.Equals(_includeWall)) return;
            _includeWall = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Rsi));
            CalculationUValue();
        }
    }

    public bool IncludeFloor
    {
        get => _includeFloor;
        set
        {
            if (value.Equals(_includeFloor)) return;
            _includeFloor = value;
            OnPropertyChanged();
            CalculationUValue();
        }
    }

    public double Dt { get; set; } = 0;

    private double _rse = 0.04;

    public double Rse
    {
        get => _rse;
        set
        {
            if (value.Equals(_rse)) return;
            _rse = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }
    
    public bool UValueCorrection
    {
        get => _uValueCorrection;
        set
        {
            if (value == _uValueCorrection) return;
            _uValueCorrection = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    private string _uValueCorrectionFor = "Overall";

    public string UValueCorrectionFor
    {
        get => _uValueCorrectionFor;
        set
        {
            if (value == _uValueCorrectionFor) return;
            _uValueCorrectionFor = value;
        }
    } 
        
    public double UValueCorrectionDelta
    {
        get => _uValueCorrectionDelta;
        set
        {
            if (value.Equals(_uValueCorrectionDelta)) return;
            _uValueCorrectionDelta = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The base pass runs first because the heated formulas read TotalThermalResistance and UValue
    /// from it.
    /// </summary>
    public override void CalculationUValue()
    {
        double basementU_Floor = 0, basementU_Wall = 0, basementU = 0;

        // Prevent re-entrancy (e.g. from a UI loop)
        if (_isCalculating) return;

        // If calculation is suspended, skip entirely
        var uinfo = CurrentData.Instance.SelectedUinfo;
        // A null selected info object does not block the calculation; only an explicit DoCalcNow
        // of false does.
        if (uinfo != null && uinfo.DoCalcNow == false) return;

        try
        {
        UValue = 0;
        // After this call UValue holds 1 / mean(R' upper, R' lower) for the layers, which the wall
        // formula below relies on.
        base.CalculationUValue();
        // Missing geometry leaves the base layer U-value in place and only announces it; the
        // re-entrancy flag has not been set yet at this point.
        if (ExposedPerimeter <= 0 || FloorArea <= 0 || AveDepth <= 0)
        {
            OnPropertyChanged(nameof(UValue));
            return;
        }
        _isCalculating = true;
        var peri = ExposedPerimeter;
        var area = FloorArea;
        var depth = AveDepth;
        var bDash = area / (0.5 * peri);
        var lambda = LambdaGround; // W/(m·K), typically 2.0 W/mK
        var areaFloor = area;
        var areaWall = peri * depth;

        var wallThickness = (WallThickness / 1000);
        // Equivalent thickness: ground conductivity times layer resistance, plus the wall
        // thickness divided by 1000. λ 2.0, R 2.0 and a 300 wall give 4.3.
        var zDash = lambda * TotalThermalResistance + wallThickness;

        //if we're dealing with a Heated Basement Type
        if (BasementType == BasementTypes.Heated)
        {
            //see if we're using the Floor Equivalent U-Value
            if (IncludeFloor)
            {
                // Picks the formula by comparing dt + depth/2 with B'. Example: 4.3 + 1.0 = 5.3 is
                // not below 5, so the second branch gives 2 / (0.457·5 + 5.3) ≈ 0.264.
                if (zDash + 0.5 * depth < bDash)
                {
                    basementU_Floor = (2 * lambda / (Math.PI * bDash)) * Math.Log(1 + (Math.PI * bDash) / (zDash + 0.5 * depth));
                }
                else
                {
                    basementU_Floor = lambda / ((0.457 * bDash) + zDash + 0.5 * depth);
                }
            }

            //and/or we're using the Wall Equivalent U-Value
            if (IncludeWalls)
            {
                // 1/UValue is the mean layer resistance from the base pass. U 0.574 gives about
                // 1.742 − 0.13 ≈ 1.61.
                var wallResistance = 1 / UValue - 0.13; // 0.13 is the Rsi for walls
                var rSurface = lambda * (0.17 + wallResistance);
                var adjustEffectiveWidth = Math.Max(rSurface, zDash); // in case of walls with very low U-values
                basementU_Wall = (2 * lambda / (Math.PI * depth)) * (1 + (0.5 * adjustEffectiveWidth / (depth + adjustEffectiveWidth))) * Math.Log(1 + depth / rSurface);
            }

            //The equivalent U-Value for Heated Basement
            if (IncludeFloor && IncludeWalls) // if both included
                basementU = (basementU_Floor * areaFloor + basementU_Wall * areaWall) / (areaFloor + areaWall);
            else if (IncludeFloor) // if floor included
                basementU = basementU_Floor;
            else if (IncludeWalls) // if walls included
                basementU = basementU_Wall;
            
            // Both parts are weighted by floor area and by perimeter × depth. Floor 0.264 over 100
            // m² and wall 0.4 over 80 m² give (26.4 + 32) / 180 ≈ 0.324. With neither part
            // included, the result is 0.
            UValue = basementU;
        }
        else
        {
            // The unheated path does not read IncludeFloor or IncludeWalls.
            UValue = CalculateUnheatedBasementUValue();
        }

        if (UValueCorrection)
        {
            var dR = UValueCorrectionDelta;         // may be negative
            var newR = TotalThermalResistance + dR;

            // The change in 1/R when the layer resistance grows by dR: R 2.0 with dR 0.5 gives
            // 1/2.5 − 1/2 = −0.1, which lowers U by 0.1.
            var U_eff = 1.0 / newR - 1.0 / TotalThermalResistance;

            UValue += U_eff; // adjust el. U-value by the UValueCorrection Delta Key
        }

        // The rounded views are computed properties, so they are announced here once the final
        // value is set.
        OnPropertyChanged(nameof(UValue));
        OnPropertyChanged(nameof(UValueRounded));
        OnPropertyChanged(nameof(UValueRounded4));
        }
        finally
        {
            // Cleared in finally so an exception in the formulas does not leave every later
            // calculation returning early.
            _isCalculating = false;
        }
    }
    
    /// <summary>
    /// Returns 0 without geometry. The floor of the heated space is in series with the basement,
    /// whose losses through the ground floor, ground walls, wall above ground and ventilation act
    /// in parallel.
    /// </summary>
    public double CalculateUnheatedBasementUValue()
    {
        if (ExposedPerimeter <= 0 || FloorArea <= 0 || AveDepth <= 0)
            return 0;

        const double rsi = 0.17;     // Internal surface resistance
        const double re = 0.04;      // External surface resistance
        double airChanges = AirChangeRate; // Ventilation air change rate of the unheated basement

        // Use stored geometry/property values
        double areaF = FloorArea;
        double perimeter = ExposedPerimeter;
        double depth = AveDepth;

        double bDash = areaF / (0.5 * perimeter);    // Characteristic dimension
        var lambdaG = LambdaGround;   // Thermal conductivity of ground (W/m·K)
        double thermalResFloor = ThermalResistanceFloor;
        // Uses the average of the bounds from the base pass. With no positive bounds, it reads
        // whatever average was stored last.
        double floorUG = 1 / WeightedAverageResistance;

        // Built from fixed surface resistances and ThermalResistanceFloor, not from the layer
        // total used by the heated formula.
        double z = lambdaG * (rsi + thermalResFloor + re) + (WallThickness / 1000);

        double r = ThermalResistanceWall;
        
        // A non-positive ThermalResistanceWall falls back to the layer total, provided that total
        // is positive.
        if ((r <= 0) && (TotalThermalResistance > 0)) r = TotalThermalResistance;

        double wallWidth = lambdaG * (rsi + r + re);
        double ground;

        // Check the B' dimension
        if (z + 0.5 * depth < bDash)
        {
            // Same branch test as the heated floor; either branch's U-value is scaled by floor
            // area into a conductance.
            double Ufd = (2 * lambdaG / Math.PI / bDash) * Math.Log(Math.PI * bDash / (z + 0.5 * depth) + 1);
            ground = Ufd * areaF; // Ufa
        }
        else
        {
            double Ufg = lambdaG / (0.457 * bDash + z + 0.5 * depth);
             ground = Ufg * areaF; // Ufa
        }

        // Whichever of the two widths is larger sets the correction factor in the wall term.
        double effectiveWidth = Math.Max(wallWidth, z);

        // Wall ground term. The logarithm uses wallWidth (λ·R sum) as the width, which must be
        // positive or the log diverges.
        double wallGroundU = (2 * lambdaG / Math.PI / depth) * (1 + 0.5 * effectiveWidth / (depth + effectiveWidth)) * Math.Log(1 + depth / wallWidth);

        double volume = areaF * depth;
        double walls = wallGroundU * (depth * perimeter);                    // Uwa
        // The wall above ground: its U-value times floor height times perimeter. Floor height is
        // floored at 0.001.
        double aboveGround = UValueWallAboveGround * (Math.Max(0.001, FloorHeight) * perimeter);  // h P Uw
        // Ventilation heat loss is 0.33·n·V. 100 m² × 2 m at n 0.3 gives 0.33 × 0.3 × 200 = 19.8.
        double vent = 0.33 * airChanges * volume;                      // 0.33 n V

        // Total conductance from the basement to outside for the four parallel paths.
        var total = ground + walls + aboveGround + vent;
        if (total <= 0)
        {
            return 0;
        }

        // Combine the floor path and the basement path in series
        double floorPath = 1.0 / Math.Max(1e-12, floorUG * areaF);
        double basementPath = 1.0 / total;
        double combined = floorPath + basementPath;
        // Series example: area 100 and floorUG 0.5 give 1/50 = 0.02, and total 100 gives 0.01.
        // Combined 0.03 yields U = 1 / (0.03·100) ≈ 0.333. The 1e-12 floor keeps a zero floor
        // conductance from dividing by zero.
        return 1.0 / (combined * areaF);
    }

    /// <summary>
    /// Same parallel-path combination as the base upper bound, but it tests only IsBridged, so
    /// bridges that IsEffectivelyBridged would drop still count here. Null or empty input returns
    /// 0, and n bridged layers give 2^n paths.
    /// </summary>
    private double CalculateTotalResistance(IEnumerable<UElement> layers)
    {
        if (layers == null || !layers.Any()) return 0;

        // If no bridged layers → simple sum
        if (!layers.Any(e => e.IsBridged))
            return layers.Sum(layer => layer.ThermalResistance);

        // Otherwise perform parallel combination
        var bridgedItems = layers.Where(e => e.IsBridged).ToList();
        int numCombinations = (int)Math.Pow(2, bridgedItems.Count);
        var rValues = new List<RUpperValues>();

        foreach (int i in Enumerable.Range(0, numCombinations))
        {
            var combValue = new RUpperValues();
            int itemIndex = -1;

            foreach (var element in layers)
            {
                if (element.IsBridged)
                {
                    itemIndex++;
                    // Bit itemIndex of i chooses bridge or regular values for the itemIndex-th
                    // bridged layer.
                    bool useBridge = (i & (1 << itemIndex)) != 0;

                    combValue.F *= useBridge ? element.BridgePortion : element.Facade;
                    combValue.Resistances.Add(useBridge ? element.BridgeResistance : element.ThermalResistance);
                }
                else
                {
                    combValue.Resistances.Add(element.ThermalResistance);
                }
            }

            rValues.Add(combValue);
        }

        return 1 / rValues.Sum(v => v.F / v.Resistances.Sum());
    }

    /// <summary>
    /// Ground conductivity λ (W/m·K) based on the selected ground type.
    /// Falls back to a default of 2.0 if no valid choice is made.
    /// </summary>
    public double LambdaGround
    {
        get
        {
            // Unknown or null GroundType falls back to 2.0. Only "User Defined" returns the value
            // stored by the setter, although setting it under any type still triggers a
            // recalculation.
            return GroundType switch
            {
                "Default" => 2.0,
                "Clay/Silt" => 1.5,
                "Sand/Gravel" => 2.0,
                "Rock" => 3.5,
                "User Defined" => _lambdaGround,
                _ => 2.0
            };
        }
        set
        {
            if (value.Equals(_lambdaGround)) return;
            _lambdaGround = value;
            CalculationUValue();
            OnPropertyChanged();
        }
    }


    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }


    /// <summary>
    /// Heating state of the basement.
    /// </summary>
    public enum BasementTypes
    {
        /// <summary>
        /// Heated Basement; mostly used to substitute floor and ground if selected
        /// </summary>
        Heated,
        
        /// <summary>
        /// Separate Non-Heated basement calculation
        /// </summary>
        Unheated
    }
}
