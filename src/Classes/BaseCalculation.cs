/*
 * Computes a construction's U-value from an ordered list of layers and raises change notifications
 * for each computed figure. CalculationUValue walks the layers in order and stops counting at a
 * well-ventilated air layer. It sums their resistances and calls CalculateTotalHeatCapacity. It
 * then derives the upper and lower resistance bounds over the combinations of bridged layers and
 * takes the U-value as the inverse of their mean. IsEffectivelyBridged decides, in every pass,
 * which layers take part in the bridge combinations, and RUpperValues carries each combination's
 * area fraction and series resistances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using static UValueCalculator.Classes.Enums;

namespace UValueCalculator.Classes;

public class BaseCalculation : INotifyPropertyChanged
{
    public HeatFlows HeatFlow { get; set; } = HeatFlows.Horizontal;

    private double _uValue;
    private BindingList<UElement> _elements = new BindingList<UElement>();
    private double _rUpper;
    private double _rLower;
    private double _totalThermalResistance;
    private double _correctionAirGap;
    private double _totalThickness;
    /// <summary>
    /// Average resistance used for internal thermal mass calculations
    /// </summary>
    public double AverageResistance = 0;
    private double _totalHeatCapacity;
    public BindingList<UElement> Elements
    {
        get => _elements;
        set
        {
            // Reference comparison only; NoneSurfaceElements is announced as well, though its own
            // backing list is not replaced here.
            if (Equals(value, _elements)) return;
            _elements = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(NoneSurfaceElements));
        }
    }
    /// <summary>
    /// Filters by exact, case-sensitive Category text and is evaluated lazily, so each read
    /// reflects the current Elements list.
    /// </summary>
    public IEnumerable<UElement> FloorLayers => _elements.Where(e => e.Category == "Floor");
    public IEnumerable<UElement> WallLayers => _elements.Where(e => e.Category == "Wall");


    private BindingList<UElement> _noneSurfaceElements = new BindingList<UElement>();
    public BindingList<UElement> NoneSurfaceElements
    {
        get => _noneSurfaceElements;
        set => _noneSurfaceElements = value;
    }
    public double ExternalSurfaceResistance { get; set; }
    public double InternalSurfaceResistance { get; set; }

    public double TotalThickness
    {
        get => _totalThickness;
        set
        {
            if (value.Equals(_totalThickness)) return;
            _totalThickness = value;
            OnPropertyChanged();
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
    public double UValue
    {
        get => _uValue;
        set
        {
            if (value.Equals(_uValue)) return;
            _uValue = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Adds the ThermalResistance of every layer that IsEffectivelyBridged rejects. A layer that is
    /// flagged bridged still counts if its bridge is ignored, is non-positive, or lies within 0.1
    /// of its own resistance.
    /// </summary>
    public double TotalThermalResistanceIgnoringBridges
    {
        get
        {
            return Elements
                .Where(element => !IsEffectivelyBridged(element))
                .Sum(element => element.ThermalResistance);
        }
    }
    public double WeightedAverageResistance
    {
        get
        {
            // Recomputed and written back to AverageResistance only when both bounds are positive.
            // Otherwise the last stored value is returned, starting at 0, so a read can yield an
            // average from an earlier calculation.
            if (RUpper > 0 && RLower > 0)
                AverageResistance = (RUpper + RLower) / 2;
            return AverageResistance;
        }
    }
    public double RUpper
    {
        get => _rUpper;
        set
        {
            if (value.Equals(_rUpper)) return;
            _rUpper = value;
            OnPropertyChanged();
        }
    }

    public double RLower
    {
        get => _rLower;
        set
        {
            if (value.Equals(_rLower)) return;
            _rLower = value;
            OnPropertyChanged();
        }
    }
    public double TotalThermalResistance
    {
        get => _totalThermalResistance;
        set
        {
            if (value.Equals(_totalThermalResistance)) return;
            _totalThermalResistance = value;
            OnPropertyChanged();
        }
    }

    public double CorrectionAirGap
    {
        get => _correctionAirGap;
        set
        {
            if (value.Equals(_correctionAirGap)) return;
            _correctionAirGap = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Check if an element should be treated as bridged based on all aspects
    /// </summary>
    private bool IsEffectivelyBridged(UElement? element)
    {
        // A layer counts as bridged only if every test below passes. For example,
        // ThermalResistance 2.50 with BridgeResistance 2.45 differs by 0.05 and is treated as
        // unbridged in all later steps.
        if (element == null) return false;

        // Check if structurally bridged
        if (!element.IsBridged) return false;

        // Check if bridge is explicitly ignored
        if (element.IgnoreBridge) return false;

        // Check if bridge has zero or negative resistance
        if (element.BridgeResistance <= 0) return false;

        // Check if bridge resistance is effectively the same as regular resistance
        if (Math.Abs(element.ThermalResistance - element.BridgeResistance) < 0.1)
            return false;

        return true;
    }

    /// <summary>
    /// Virtual so Basement can run this layer pass first and then build on the UValue, RUpper,
    /// RLower and TotalThermalResistance it leaves behind.
    /// </summary>
    public virtual void CalculationUValue()
    {
        UValue = 0;
        TotalThermalResistance = 0;
        // Looked up by the exact layer name and 0 when absent. The value is reused below as the
        // resistance of the substitute external surface.
        InternalSurfaceResistance = Elements?.FirstOrDefault(e => e?.Name == "Internal Surface Resistance")?.ThermalResistance ?? 0;

        // Handle empty or null elements collection
        if (Elements == null || Elements.Count == 0)
        {
            TotalThickness = 0;
            TotalThermalResistance = 0;
            UValue = 0;
            return;
        }

        TotalThickness = 0;
        TotalThermalResistance = 0;

        // countedLayers is the working list for every later step. It can hold one entry more than
        // Elements because of the substitute surface layer.
        List<UElement> countedLayers = new List<UElement>();
        bool ventilatedLayerReached = false;
        foreach (var element in Elements.Where(e => e != null))
        {
            // Once ventilatedLayerReached is set the loop keeps running but adds nothing, so later
            // layers never reach countedLayers or TotalThickness.
            if (!ventilatedLayerReached)
            {
                TotalThickness += element.Thickness;
                // Matches any AirVentilation text containing "Well" (case-sensitive). That air
                // layer is itself counted and its thickness added, then a zero-thickness,
                // unbridged layer stands in for everything beyond it.
                if (element.IsAirLayer && !string.IsNullOrEmpty(element.AirVentilation) &&
                    element.AirVentilation.Contains("Well"))
                {
                    ventilatedLayerReached = true;
                    countedLayers.Add(element);
                    var substituteExternalSurface = new UElement()
                    {
                        Name = "External Surface (Substitute)",
                        Category = "ESA",
                        ThermalResistance = InternalSurfaceResistance,
                        Thickness = 0,
                        IsBridged = false
                    }; //substitute external surface resistance since it doesn't count into ventilated layer

                    countedLayers.Add(substituteExternalSurface);
                }
                else
                {
                    countedLayers.Add(element);
                }
            }
        }
        // Plain series sum of the counted layers. Within this method it only decides whether a
        // U-value is computed; the reported value comes from RUpper and RLower.
        foreach (var element in countedLayers)
        {
            TotalThermalResistance += element.ThermalResistance;
        }

        // CRITICAL CALCULATION ORDER:
        // 1. Calculate heat capacity FIRST (for areas without bridges)
        CalculateTotalHeatCapacity();

        // 2. Then calculate R' upper and lower (for bridged areas)

        // Count how many items are bridged
        int itemsBridged = countedLayers.Count(element => IsEffectivelyBridged(element));

        // Only calculate U2 if we have bridged items
        if (itemsBridged > 0)
        {
            // Normal case: calculate using both upper and lower limits
            var numCombinations = (int)Math.Pow(2, itemsBridged);
            // Each integer from 0 to 2^n-1 becomes n flags, where bit k chooses the bridge (true)
            // or the regular layer for the k-th bridged layer. Two bridged layers give four paths:
            // neither, first, second, both.
            var combinations = Enumerable.Range(0, numCombinations)
                .Select(i => Enumerable.Range(0, itemsBridged).Select(bit => (i & (1 << bit)) != 0).ToList())
                .ToList();

            var rValues = new List<RUpperValues>();

            foreach (var combination in combinations)
            {
                var combValue = new RUpperValues();
                // itemIndex advances only on effectively bridged layers, so it maps each of them
                // to its bit in the same order used by the count above.
                int itemIndex = -1;

                foreach (var element in countedLayers)
                {
                    if (IsEffectivelyBridged(element))
                    {
                        itemIndex++;
                        if (combination[itemIndex])
                        {
                            // Include bridge in F for upper limit
                            combValue.F *= element.BridgePortion;
                            // F ends as the product of the chosen portions, the area share of this
                            // path. When Facade and BridgePortion add to 1 for each layer, the F
                            // values of all paths add to 1.
                            combValue.Resistances.Add(element.BridgeResistance);
                        }
                        else
                        {
                            // Regular facade for upper limit
                            combValue.F *= element.Facade;
                            combValue.Resistances.Add(element.ThermalResistance);
                        }
                    }
                    else
                    {
                        combValue.Resistances.Add(element.ThermalResistance);
                    }
                }

                rValues.Add(combValue);
            }

            // Calculate both R' upper and lower using established formulas
            RUpper = 1 / rValues.Sum(v => v.F / v.Resistances.Sum());

            double sumResistanceLower = 0;
            foreach (var element in countedLayers)
            {
                if (IsEffectivelyBridged(element))
                {
                    // Include ONLY the bridge for lower limit
                    sumResistanceLower += 1 / (element.Facade / element.ThermalResistance +
                                             element.BridgePortion / element.BridgeResistance);
                }
                else
                {
                    sumResistanceLower += element.ThermalResistance;
                }
            }
            // Each bridged layer is replaced by its own parallel equivalent, then all layers are
            // summed in series. The example above gives 0.17 + 1/(0.45 + 0.2) ≈ 1.708.
            RLower = sumResistanceLower;
        }
        else
        {
            // No bridged items - both R' upper and lower equal total resistance
            RUpper = countedLayers.Sum(element => element.ThermalResistance);
            // With no bridged layers both bounds equal the series sum, so the U-value is simply
            // its inverse.
            RLower = countedLayers.Sum(element => element.ThermalResistance);
        }


        // Handle NaN from calculations
        if (double.IsNaN(RLower))
        {
            // NaN can arise from 0/0 in the lower-bound formula, for example a zero Facade
            // together with a zero ThermalResistance.
            RLower = 0.001;
        }

        // Only calculate UValue if we have non-zero thermal resistance
        if (TotalThermalResistance > 0)
        {
            // Use the mean of R' upper and R' lower for the UValue
            var meanResistance = (RUpper + RLower) / 2;
            // Mean of the example bounds, (1.773 + 1.708) / 2 ≈ 1.741, gives UValue ≈ 0.574.
            UValue = 1 / meanResistance;
        }
        else
        {
            UValue = 0;
        }

        // Round to 8 decimal places to eliminate floating-point precision noise
        UValue = Math.Round(UValue, 8);

    }

    /// <summary>
    /// Reads TotalThickness, so it depends on CalculationUValue having summed the thicknesses
    /// first. Called on its own, it uses whatever TotalThickness was last set.
    /// </summary>
    public void CalculateTotalHeatCapacity()
    {
        TotalHeatCapacity = 0;
        double countedThickness = 0;
        bool stopCounting = false;

        if (Elements is null) { return; }

        foreach (var el in Elements)
        {
            if (el != null)
            {
                if (stopCounting)
                {
                    break;
                }

                // Only count elements where TC>0.08 and AG=0
                if (el.ThermalConductivity <= 0.08 || el.AirGap != 0)
                    continue;

                // Calculate thickness factor
                var thickness = el.Thickness;
                // Counted thickness is capped at 100 cumulative: a layer crossing the cap
                // contributes only the remainder and ends the walk. Layers skipped by the filter
                // above neither add thickness nor stop the walk.
                var remainingThickness = 100 - countedThickness;
                if (thickness > remainingThickness)
                {
                    thickness = remainingThickness;
                    stopCounting = true;
                }
                // Thickness is divided by 1000 and multiplied by Density and by HeatFlow/1000. For
                // example, 15 thick with density 800 and HeatFlow 1000 gives 0.015 · 800 · 1 = 12.
                var thicknessFactor = thickness / 1000 * el.Density * (el.HeatFlow / 1000);

                TotalHeatCapacity += thicknessFactor;
                countedThickness += thickness;

                // Stop at midpoint of element
                if (countedThickness >= TotalThickness / 2)
                {
                    // Checked after the layer is added, so the layer that crosses half of
                    // TotalThickness still counts in full unless the 100 cap trimmed it.
                    stopCounting = true;
                }
            }
        }

        // Only use plasterboard if total capacity > 80
        if (TotalHeatCapacity > 80)
        {
            // Above 80 the accumulated figure is discarded and replaced by nine times the first
            // layer whose Description contains "Plasterboard" in any case. If no such layer
            // exists, the accumulated figure stays.
            var plasterLayer = Elements
                ?.Where(e => e != null && !string.IsNullOrEmpty(e.Description))
                .FirstOrDefault(e => e!.Description.AsSpan().Contains("Plasterboard".AsSpan(),
                    StringComparison.OrdinalIgnoreCase));

            if (plasterLayer != null)
            {
                var pbThickness = plasterLayer.Thickness;
                var pbDensity = plasterLayer.Density;
                var pbHeatFlow = plasterLayer.HeatFlow;

                TotalHeatCapacity = (pbThickness / 1000) * pbDensity * (pbHeatFlow / 1000) * 9;
            }
        }
        // Rounded to one decimal, so the setter only notifies when the rounded figure changes.
        TotalHeatCapacity = Math.Round(TotalHeatCapacity, 1);
    }

    /// <summary>
    /// Keywords are tested in the order written, so "plaster block" returns 0.2 from the first
    /// test. Text with none of the keywords gets 0.25.
    /// </summary>
    private static double GetReductionFactor(string description)
    {
        var lowerDesc = description.ToLower();
        if (lowerDesc.Contains("plaster") || lowerDesc.Contains("gypsum")) return 0.2;
        if (lowerDesc.Contains("timber") || lowerDesc.Contains("batten")) return 1.0;
        if (lowerDesc.Contains("brick") || lowerDesc.Contains("concrete") || lowerDesc.Contains("block")) return 0.2;
        if (lowerDesc.Contains("air")) return 0;
        return 0.25;
    }

    public double TotalHeatCapacity
    {
        get => _totalHeatCapacity;
        set
        {
            if (value.Equals(_totalHeatCapacity)) return;
            _totalHeatCapacity = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling property's name; the setters above raise only after
    /// the field has changed.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns false and raises nothing when the default comparer finds the values equal.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
