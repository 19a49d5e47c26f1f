using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UValueCalculator.Classes
{
    public class UWall : BaseCalculation, INotifyPropertyChanged
    {
        /// <summary>
        /// Serialises calculation runs across threads. A C# lock is re-entrant, so
        /// RunCalculationIfNeeded can hold it while CalculationUValue takes it again on the same
        /// thread without blocking itself.
        /// </summary>
        private readonly object _calcLock = new object();

        /// <summary>
        /// Set for the length of a run. Setters reached from inside the run (CalculateAirDeltaU can
        /// assign AirLayer, whose setter requests a calculation) find it set and return instead of
        /// starting a nested run.
        /// </summary>
        private bool _isCalculating;
        /// <summary>
        /// Marks that an input changed since the last run. Several queued dispatcher requests share
        /// this one flag, so the first one to run clears it and the later ones return without
        /// recomputing.
        /// </summary>
        private bool _isDirty;
        private string _errorMessage = string.Empty;

        /// <summary>
        /// Runs synchronously when there is no WPF application, as under a test host, or when the
        /// caller is already on the dispatcher thread; otherwise it posts the run at Background
        /// priority, after pending input and rendering work. _isDirty is set before the path is
        /// chosen so that both the direct run and a queued one see the request.
        /// </summary>
        public void RequestCalculation()
        {
            _isDirty = true;

            if (System.Windows.Application.Current == null || System.Windows.Application.Current.Dispatcher?.CheckAccess() == true)
            {
                RunCalculationIfNeeded();
                return;
            }

            // BeginInvoke returns at once and the run happens later on the dispatcher thread, so
            // UValue has not changed yet when RequestCalculation returns to a worker-thread
            // caller.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                new Action(RunCalculationIfNeeded),
                System.Windows.Threading.DispatcherPriority.Background);
        }

        private void RunCalculationIfNeeded()
        {
            // The first check skips the lock when there is nothing to do; the same check is
            // repeated inside the lock because another thread may have finished a run between the
            // two checks.
            if (!_isDirty || _isCalculating)
                return;

            lock (_calcLock)
            {
                if (!_isDirty || _isCalculating)
                    return;

                CalculationUValue();
                // The flag is cleared after CalculationUValue returns, whether it computed or left
                // early because DoCalcNow was false, so requests made while calculation is
                // switched off are not kept for a later run.
                _isDirty = false;
            }
        }

        /// <summary>
        /// Computed views of UValue with no backing field; nothing raises PropertyChanged for them
        /// except CalculationUValue, which names them explicitly each time it sets UValue.
        /// </summary>
        public double UValueRounded => Math.Round(UValue, 2);
        public double UValueRounded4 => Math.Round(UValue, 4);

        /// <summary>
        /// Runs the whole U-value calculation under _calcLock. The order is: reset all deltas,
        /// derive ventilation resistances and write them into the element list, run the base layer
        /// sum, run each correction, then combine. Any exception is caught, recorded in
        /// ErrorMessage and leaves UValue at 0; the finally block clears _isCalculating and raises
        /// change notifications for UValue and both rounded views on every exit.
        /// </summary>
        public override void CalculationUValue()
        {
            // Re-entry from the same thread, such as a setter reached during the run, returns here
            // before touching the lock.
            if (_isCalculating)
                return;

            // Only an explicit false stops the run. With no selected item the null-conditional
            // yields null, which is not equal to false, so the calculation goes ahead.
            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow == false)
                return;

            lock (_calcLock)
            {
                if (_isCalculating)
                    return;

                try
                {
                    _isCalculating = true;
                    ErrorMessage = string.Empty;

                    // Every delta is zeroed first because some are recomputed only for certain
                    // walls: DeltaStud only for light steel frames and WindPostDeltaU only when
                    // IncludeWindPost is set. Without this reset, a value left from an earlier
                    // wall type or setting would still be summed below.
                    AirDeltaU = 0;
                    WallTilesDeltaU = 0;
                    WallBracketDeltaU = 0;
                    FixingDeltaU = 0;
                    DeltaRail = 0;
                    DeltaStud = 0;
                    SheetProfileDelta = 0;
                    SpaceDeltaUDeltaU = 0;
                    FormworkDeltaUV = 0;
                    RainScreedDeltaU = 0;
                    BracketDeltaU = 0;
                    WindPostDeltaU = 0;

                    // Refreshes VentResistance and VentRSe from the current emissivity,
                    // ventilation and thickness settings. Both come out 0 in user-specified mode,
                    // which skips the two element writes below and leaves the elements' own
                    // resistances in place.
                    CalcVentilationResistances();

                    // Index of the first element whose name mentions air or cavity; -1 skips the
                    // cavity write when the list has no such element.
                    int airLayerIndex = FindAirLayerIndex();

                    if (airLayerIndex >= 0 && VentResistance > 0)
                    {
                        // Conductivity mode is switched off while the resistance is written, then
                        // put back as it was: the element takes the resistance as given only in
                        // resistance mode.
                        bool savedUseConductivityMode = Elements[airLayerIndex].UseConductivityMode;
                        Elements[airLayerIndex].UseConductivityMode = false;
                        Elements[airLayerIndex].ThermalResistance = VentResistance;
                        Elements[airLayerIndex].UseConductivityMode = savedUseConductivityMode;
                    }

                    // The external surface element is found by a case-insensitive name search;
                    // when no name matches, VentRSe is still computed but has no effect on the
                    // result.
                    if (VentRSe > 0)
                    {
                        var externalSurfaceElement = Elements.FirstOrDefault(e => e != null &&
                            e.Name.IndexOf("External Surface", StringComparison.OrdinalIgnoreCase) >= 0);
                        if (externalSurfaceElement != null)
                        {
                            bool savedUseConductivityMode = externalSurfaceElement.UseConductivityMode;
                            externalSurfaceElement.UseConductivityMode = false;
                            externalSurfaceElement.ThermalResistance = VentRSe;
                            externalSurfaceElement.UseConductivityMode = savedUseConductivityMode;
                        }
                    }

                    // The base class computes the layer-sum U-value into UValue and
                    // TotalThermalResistance, which the corrections below divide by. Every
                    // correction must therefore come after this call.
                    base.CalculationUValue();

                    // Holds the base U-value before any correction; the steel-frame branch below
                    // replaces it and the twin-skin spacer branch sets it to 0.
                    double uPrime_Total = UValue;

                    // CalculateStudU runs only for the three light steel frame types, so DeltaStud
                    // keeps its reset value of 0 for every other type and adds nothing to the sum
                    // below.
                    if (RequiresStudCalculation(WallType))
                    {
                        CalculateStudU();
                    }

                    // The order matters: CalculateAirDeltaU may reassign AirLayer, and several
                    // methods read TotalThermalResistance from the base run above.
                    CalculateAirDeltaU();
                    CalculateFixingDeltaU();
                    CalculateBracketsDeltaU();
                    CalculateWallTieDeltaU();
                    CalculateRailU();

                    // This method and the three that follow are not gated by wall type; each
                    // contributes whenever its own inputs are positive or its switch is set,
                    // whatever the wall is.
                    CalculateSheetProfileDeltaU();

                    CalculateZSkinPanelUValue();
                    CalculateFormworkDeltaU();
                    CalculateRainScreedDeltaU();

                    // When wind posts are excluded, WindPostDeltaU keeps the 0 set at the start of
                    // the run.
                    if (IncludeWindPost)
                    {
                        CalculateWindPostDeltaU();
                    }

                    // For steel frames the final value is built from the upper and lower
                    // resistance limits weighted by DeltaStud. Example: DeltaStud 0.6, RUpper 5,
                    // RLower 4 gives R = 0.6×5 + 0.4×4 = 4.6, so U′ = 0.2174, plus AirDeltaU and
                    // FixingDeltaU. No other corrections are added, and this result is not rounded
                    // to 6 places.
                    if (WallType == WallTypes.LightSteelFrameColdFrame ||
                        WallType == WallTypes.LightSteelFrameHybrid ||
                        WallType == WallTypes.LightSteelFrameWarmFrame)
                    {
                        // DeltaStud is read through its getter, so the weight has 4 decimal
                        // places. When CalculateStudU left early on a non-positive input,
                        // DeltaStud is 0 and the combined resistance is simply RLower.
                        double rCombined = DeltaStud * RUpper + (1 - DeltaStud) * RLower;
                        uPrime_Total = 1 / rCombined;
                        UValue = uPrime_Total + AirDeltaU + FixingDeltaU;
                        // The finally block still runs after this return, clears the flag again
                        // and raises the same three notifications a second time.
                        _isCalculating = false;
                        OnPropertyChanged(nameof(UValue));
                        OnPropertyChanged(nameof(UValueRounded));
                        OnPropertyChanged(nameof(UValueRounded4));
                        return;
                    }

                    // For the spacer panel the base layer sum is dropped: SpaceDeltaUDeltaU from
                    // CalculateZSkinPanelUValue is a whole panel U-value rather than an increment,
                    // so the result is built from the correction terms alone.
                    if (WallType == WallTypes.TwinSkinMetalPanelSpacer)
                    {
                        uPrime_Total = 0;
                    }

                    // Each term is read through its property getter, which rounds to 4 places. The
                    // stored values may carry more precision than what is summed here. DeltaRail is
                    // the uncovered span fraction, not a U-value increment, so it is not summed.
                    double totalDeltaU = AirDeltaU + WallTilesDeltaU + WallBracketDeltaU +
                                        FixingDeltaU + DeltaStud +
                                        SheetProfileDelta + SpaceDeltaUDeltaU +
                                        FormworkDeltaUV + RainScreedDeltaU +
                                        BracketDeltaU + WindPostDeltaU;

                    // Example: a base U of 0.25 with AirDeltaU 0.0133, FixingDeltaU 0.004 and
                    // every other term 0 gives 0.2673, which the next line rounds to 6 places
                    // without change.
                    UValue = uPrime_Total + totalDeltaU;
                    UValue = Math.Round(UValue, 6);
                }
                catch (Exception ex)
                {
                    // The exception text follows a fixed prefix; ErrorMessage stays set until the
                    // next run clears it at its start.
                    ShowError("Failed to calculate U-value: " + ex.Message);
                    // UValue is zeroed, so bound views show 0 next to the error message rather
                    // than a partly corrected value.
                    UValue = 0;
                }
                finally
                {
                    _isCalculating = false;
                    OnPropertyChanged(nameof(UValue));
                    OnPropertyChanged(nameof(UValueRounded));
                    OnPropertyChanged(nameof(UValueRounded4));
                }
            }
        }

        /// <summary>
        /// Must list the same types as the steel-frame branch in CalculationUValue; a type added
        /// there but not here would be combined with a DeltaStud of 0, which reduces the blend to
        /// RLower alone.
        /// </summary>
        private bool RequiresStudCalculation(WallTypes type)
        {
            return type == WallTypes.LightSteelFrameColdFrame ||
                   type == WallTypes.LightSteelFrameHybrid ||
                   type == WallTypes.LightSteelFrameWarmFrame;
        }

        /// <summary>
        /// Read-only outside the class. Its setter goes through SetField, so a bound view can show
        /// the last calculation error, and the value is reset to empty at the start of every run.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set { SetField(ref _errorMessage, value); }
        }

        private void ShowError(string message)
        {
            ErrorMessage = message;
        }

        /// <summary>
        /// Chooses a cavity resistance (VentResistance) and an external surface resistance
        /// (VentRSe) from Emissivity, Ventilation and VentThickness. User-specified mode zeroes
        /// both. Default mode takes a fixed pair for each Normal or Low combination with Ventilated
        /// or Unventilated. Otherwise, unventilated cavities read a thickness table, ventilated
        /// ones set only the surface value, and slightly ventilated ones take fixed pairs. A
        /// combination that matches no branch, such as Overturn in default mode, leaves both at 0,
        /// and CalculationUValue writes nothing for a value of 0.
        /// </summary>
        private void CalcVentilationResistances()
        {
            double cavityResistance = 0;
            double externalSurfaceResistance = 0;
            // VentThickness is held in millimetres while the tables are keyed in metres; 50 mm
            // becomes 0.05.
            double ventThickM = VentThickness / 1000.0;

            if (UserSpecifiedResistance)
            {
                VentRSe = 0;
                VentResistance = 0;
                return;
            }

            if (DefaultResistance)
            {
                if (Emissivity == EmissivityMode.Normal && Ventilation == VentilationType.Ventilated)
                {
                    externalSurfaceResistance = 0.74;
                    cavityResistance = 0.29;
                }
                else if (Emissivity == EmissivityMode.Normal && Ventilation == VentilationType.Unventilated)
                {
                    externalSurfaceResistance = 0.23;
                    cavityResistance = 1.05;
                }
                else if (Emissivity == EmissivityMode.Low && Ventilation == VentilationType.Ventilated)
                {
                    externalSurfaceResistance = 1.66;
                    cavityResistance = 0.29;
                }
                else if (Emissivity == EmissivityMode.Low && Ventilation == VentilationType.Unventilated)
                {
                    externalSurfaceResistance = 0.23;
                    cavityResistance = 2.53;
                }
            }
            else
            {
                // Example: an unventilated 50 mm cavity looks up 0.05 and gets 0.24 with normal
                // emissivity or 0.27 with low emissivity, while the surface resistance stays 0.
                if (Emissivity == EmissivityMode.Normal && Ventilation == VentilationType.Unventilated)
                {
                    cavityResistance = GetResistanceUnVentilated_Normal(ventThickM);
                }
                else if (Emissivity == EmissivityMode.Low && Ventilation == VentilationType.Unventilated)
                {
                    cavityResistance = GetResistanceUnVentilated_Low(ventThickM);
                }
                else if (Emissivity == EmissivityMode.Overturn && Ventilation == VentilationType.Ventilated)
                {
                    // Driven by EmissivitySpecified rather than the thickness, and any positive
                    // thickness qualifies; the two branches below need more than 0.01 m, so a 10
                    // mm ventilated cavity with Normal or Low emissivity gets no surface value.
                    externalSurfaceResistance = ventThickM > 0 ? GetResistance_Vented_SpecialEmissivity(EmissivitySpecified) : 0;
                }
                else if (Emissivity == EmissivityMode.Normal && Ventilation == VentilationType.Ventilated)
                {
                    externalSurfaceResistance = ventThickM > 0.01 ? 0.74 : 0;
                }
                else if (Emissivity == EmissivityMode.Low && Ventilation == VentilationType.Ventilated)
                {
                    externalSurfaceResistance = ventThickM > 0.01 ? 1.66 : 0;
                }

                // This second chain runs after the first, but no single call assigns in both,
                // because each branch here tests SlightlyVentilated and none above does. Overturn
                // with SlightlyVentilated matches nothing and stays at 0.
                if (Emissivity == EmissivityMode.Normal && Ventilation == VentilationType.SlightlyVentilated)
                {
                    cavityResistance = 1.05;
                    externalSurfaceResistance = 0.74;
                }
                else if (Emissivity == EmissivityMode.Low && Ventilation == VentilationType.SlightlyVentilated)
                {
                    cavityResistance = 2.53;
                    externalSurfaceResistance = 1.66;
                }
            }

            VentResistance = cavityResistance;
            VentRSe = externalSurfaceResistance;
        }

        /// <summary>
        /// Rounds the emissivity to 2 places and returns the value of the case it equals exactly;
        /// anything else, including negative input, falls to the default. Example: 0.254 rounds to
        /// 0.25 and returns 1.56.
        /// </summary>
        public static double GetResistance_Vented_SpecialEmissivity(double SpecEmissivity)
        {
            SpecEmissivity = Math.Round(SpecEmissivity, 2);
            switch (SpecEmissivity)
            {
                case 0.00: return 1.66;
                case 0.01: return 1.66;
                case 0.02: return 2.19;
                case 0.03: return 2.15;
                case 0.04: return 2.12;
                case 0.05: return 2.08;
                case 0.06: return 2.05;
                case 0.07: return 2.01;
                case 0.08: return 1.98;
                case 0.09: return 1.95;
                case 0.10: return 1.92;
                case 0.11: return 1.89;
                case 0.12: return 1.86;
                case 0.13: return 1.83;
                case 0.14: return 1.81;
                case 0.15: return 1.78;
                case 0.16: return 1.75;
                case 0.17: return 1.73;
                case 0.18: return 1.71;
                case 0.19: return 1.68;
                case 0.20: return 1.66;
                case 0.21: return 1.64;
                case 0.22: return 1.62;
                case 0.23: return 1.60;
                case 0.24: return 1.58;
                case 0.25: return 1.56;
                case 0.26: return 1.54;
                case 0.27: return 1.52;
                case 0.28: return 1.50;
                case 0.29: return 1.48;
                case 0.30: return 1.46;
                case 0.31: return 1.45;
                case 0.32: return 1.43;
                case 0.33: return 1.41;
                case 0.34: return 1.40;
                case 0.35: return 1.38;
                case 0.36: return 1.37;
                case 0.37: return 1.35;
                case 0.38: return 1.34;
                case 0.39: return 1.32;
                case 0.40: return 1.31;
                case 0.41: return 1.29;
                case 0.42: return 1.28;
                case 0.43: return 1.27;
                case 0.44: return 1.26;
                case 0.45: return 1.24;
                case 0.46: return 1.23;
                case 0.47: return 1.22;
                case 0.48: return 1.21;
                case 0.49: return 1.19;
                case 0.50: return 1.18;
                case 0.51: return 1.17;
                case 0.52: return 1.16;
                case 0.53: return 1.15;
                case 0.54: return 1.14;
                case 0.55: return 1.13;
                case 0.56: return 1.12;
                case 0.57: return 1.11;
                case 0.58: return 1.10;
                case 0.59: return 1.09;
                case 0.60: return 1.08;
                case 0.61: return 1.07;
                case 0.62: return 1.06;
                case 0.63: return 1.05;
                case 0.64: return 1.04;
                case 0.65: return 1.03;
                case 0.66: return 1.03;
                case 0.67: return 1.02;
                case 0.68: return 1.01;
                case 0.69: return 1.00;
                case 0.70: return 0.99;
                case 0.71: return 0.98;
                case 0.72: return 0.98;
                case 0.73: return 0.97;
                case 0.74: return 0.96;
                case 0.75: return 0.95;
                case 0.76: return 0.95;
                case 0.77: return 0.94;
                case 0.78: return 0.93;
                case 0.79: return 0.93;
                case 0.80: return 0.92;
                case 0.81: return 0.91;
                case 0.82: return 0.91;
                case 0.83: return 0.90;
                case 0.84: return 0.89;
                case 0.85: return 0.89;
                case 0.86: return 0.88;
                case 0.87: return 0.87;
                case 0.88: return 0.87;
                case 0.89: return 0.86;
                case 0.90: return 0.74;
                case 0.91: return 0.74;
                case 1.00: return 0.74;
                case 2.00: return 0.74;
                case 100: return 0.74;
                default: return 0.74;
            }
        }

        /// <summary>
        /// Takes a thickness in metres, rounds it to 2 places and returns the value of the matching
        /// case. Values above 0.78 and negative values match no case and take the default.
        /// Math.Round here rounds a midpoint to the even digit, and a binary double may sit just
        /// either side of a midpoint, so a thickness on a half step can land on either neighbour.
        /// Example: 0.123 rounds to 0.12 and returns 0.46.
        /// </summary>
        public static double GetResistanceUnVentilated_Normal(double thickness)
        {
            thickness = Math.Round(thickness, 2);
            switch (thickness)
            {
                case 0.00: return 0.00;
                case 0.01: return 0.06;
                case 0.02: return 0.11;
                case 0.03: return 0.15;
                case 0.04: return 0.20;
                case 0.05: return 0.24;
                case 0.06: return 0.28;
                case 0.07: return 0.31;
                case 0.08: return 0.34;
                case 0.09: return 0.38;
                case 0.10: return 0.41;
                case 0.11: return 0.43;
                case 0.12: return 0.46;
                case 0.13: return 0.48;
                case 0.14: return 0.51;
                case 0.15: return 0.53;
                case 0.16: return 0.55;
                case 0.17: return 0.57;
                case 0.18: return 0.59;
                case 0.19: return 0.61;
                case 0.20: return 0.62;
                case 0.21: return 0.64;
                case 0.22: return 0.66;
                case 0.23: return 0.66;
                case 0.24: return 0.68;
                case 0.25: return 0.70;
                case 0.26: return 0.71;
                case 0.27: return 0.73;
                case 0.28: return 0.74;
                case 0.29: return 0.75;
                case 0.30: return 0.76;
                case 0.31: return 0.77;
                case 0.32: return 0.78;
                case 0.33: return 0.79;
                case 0.34: return 0.80;
                case 0.35: return 0.81;
                case 0.36: return 0.81;
                case 0.37: return 0.82;
                case 0.38: return 0.83;
                case 0.39: return 0.84;
                case 0.40: return 0.85;
                case 0.41: return 0.86;
                case 0.42: return 0.87;
                case 0.43: return 0.88;
                case 0.44: return 0.89;
                case 0.45: return 0.89;
                case 0.46: return 0.90;
                case 0.47: return 0.91;
                case 0.48: return 0.91;
                case 0.49: return 0.92;
                case 0.50: return 0.92;
                case 0.51: return 0.93;
                case 0.52: return 0.94;
                case 0.53: return 0.94;
                case 0.54: return 0.95;
                case 0.55: return 0.95;
                case 0.56: return 0.96;
                case 0.57: return 0.96;
                case 0.58: return 0.97;
                case 0.59: return 0.97;
                case 0.60: return 0.98;
                case 0.61: return 0.98;
                case 0.62: return 0.99;
                case 0.63: return 0.99;
                case 0.64: return 0.99;
                case 0.65: return 1.00;
                case 0.66: return 1.00;
                case 0.67: return 1.01;
                case 0.68: return 1.01;
                case 0.69: return 1.01;
                case 0.70: return 1.02;
                case 0.71: return 1.02;
                case 0.72: return 1.02;
                case 0.73: return 1.03;
                case 0.74: return 1.03;
                case 0.75: return 1.04;
                case 0.76: return 1.04;
                case 0.77: return 1.04;
                case 0.78: return 1.04;
                default: return 1.05;
            }
        }

        /// <summary>
        /// Same lookup as GetResistanceUnVentilated_Normal with its own values and the same default
        /// above 0.78. Example: 0.2 m returns 0.96 here against 0.62 from the normal table.
        /// </summary>
        public static double GetResistanceUnVentilated_Low(double thickness)
        {
            thickness = Math.Round(thickness, 2);
            switch (thickness)
            {
                case 0.00: return 0.00;
                case 0.01: return 0.06;
                case 0.02: return 0.11;
                case 0.03: return 0.17;
                case 0.04: return 0.22;
                case 0.05: return 0.27;
                case 0.06: return 0.33;
                case 0.07: return 0.38;
                case 0.08: return 0.43;
                case 0.09: return 0.48;
                case 0.10: return 0.52;
                case 0.11: return 0.57;
                case 0.12: return 0.62;
                case 0.13: return 0.66;
                case 0.14: return 0.71;
                case 0.15: return 0.75;
                case 0.16: return 0.79;
                case 0.17: return 0.84;
                case 0.18: return 0.88;
                case 0.19: return 0.92;
                case 0.20: return 0.96;
                case 0.21: return 1.00;
                case 0.22: return 1.04;
                case 0.23: return 1.08;
                case 0.24: return 1.11;
                case 0.25: return 1.15;
                case 0.26: return 1.19;
                case 0.27: return 1.22;
                case 0.28: return 1.26;
                case 0.29: return 1.29;
                case 0.30: return 1.33;
                case 0.31: return 1.36;
                case 0.32: return 1.39;
                case 0.33: return 1.43;
                case 0.34: return 1.46;
                case 0.35: return 1.49;
                case 0.36: return 1.52;
                case 0.37: return 1.55;
                case 0.38: return 1.58;
                case 0.39: return 1.61;
                case 0.40: return 1.64;
                case 0.41: return 1.67;
                case 0.42: return 1.70;
                case 0.43: return 1.73;
                case 0.44: return 1.76;
                case 0.45: return 1.78;
                case 0.46: return 1.81;
                case 0.47: return 1.84;
                case 0.48: return 1.86;
                case 0.49: return 1.89;
                case 0.50: return 1.91;
                case 0.51: return 1.94;
                case 0.52: return 1.96;
                case 0.53: return 1.99;
                case 0.54: return 2.01;
                case 0.55: return 2.04;
                case 0.56: return 2.06;
                case 0.57: return 2.08;
                case 0.58: return 2.11;
                case 0.59: return 2.13;
                case 0.60: return 2.15;
                case 0.61: return 2.17;
                case 0.62: return 2.20;
                case 0.63: return 2.22;
                case 0.64: return 2.24;
                case 0.65: return 2.26;
                case 0.66: return 2.28;
                case 0.67: return 2.30;
                case 0.68: return 2.32;
                case 0.69: return 2.34;
                case 0.70: return 2.36;
                case 0.71: return 2.38;
                case 0.72: return 2.40;
                case 0.73: return 2.42;
                case 0.74: return 2.44;
                case 0.75: return 2.46;
                case 0.76: return 2.48;
                case 0.77: return 2.49;
                case 0.78: return 2.51;
                default: return 2.53;
            }
        }

        /// <summary>
        /// Sets AirDeltaU from AirLevel, where levels 1 and 2 give a correction and any other level
        /// gives 0. Twin-skin spacer and the two timber types take fixed values per level; every
        /// other type scales a level factor by the square of the air layer's share of
        /// TotalThermalResistance. After the type branch, the value is dropped to 0 when it is
        /// below 3 % of the base U-value 1/TotalThermalResistance. The twin-skin case returns
        /// before both the layer lookup and that threshold.
        /// </summary>
        private void CalculateAirDeltaU()
        {
            AirDeltaU = 0;

            if (WallType == WallTypes.TwinSkinMetalPanelSpacer)
            {
                double twinSkinResult;

                switch (AirLevel)
                {
                    case 1: twinSkinResult = 0.0092; break;
                    case 2: twinSkinResult = 0.0366; break;
                    default: twinSkinResult = 0; break;
                }

                AirDeltaU = twinSkinResult;
                return;
            }

            // An AirLayer of 0 or one beyond the list triggers a name search, and a found index is
            // written back through the AirLayer setter, whose request does not start a nested run.
            // When the search fails, an AirLayer of 0 passes the next check and element 0 is used.
            if (AirLayer <= 0 || Elements == null || AirLayer >= Elements.Count)
            {
                int foundAirLayer = FindAirLayerIndex();
                if (foundAirLayer >= 0)
                    AirLayer = foundAirLayer;
            }

            if (AirLayer < 0 || Elements == null || AirLayer >= Elements.Count)
                return;

            // Only the general branch below reads this element's resistance; the timber branches
            // need a valid layer index just to get past the check above.
            UElement airElement = Elements[AirLayer];

            bool isInsulationBetweenBeams = WallType == WallTypes.TimberFramedInsulationBetweenBeams;

            if (WallType == WallTypes.TimberFramedWarmFrameOrHybrid)
            {
                double timberResult;

                switch (AirLevel)
                {
                    case 1: timberResult = 0.0033; break;
                    case 2: timberResult = 0.0133; break;
                    default: timberResult = 0; break;
                }

                AirDeltaU = timberResult;
            }
            else if (isInsulationBetweenBeams)
            {
                double generalResult;

                switch (AirLevel)
                {
                    case 1: generalResult = 0.007; break;
                    case 2: generalResult = 0.015; break;
                    default: generalResult = 0; break;
                }

                AirDeltaU = generalResult;
            }
            else
            {
                // Example: an air layer of R 0.5 in a total R of 4.0 gives a ratio of 0.125² =
                // 0.015625; at AirLevel 2 that is 0.04 × 0.015625 = 0.000625, stored as 0.0006.
                // The base U of 0.25 sets a threshold of 0.0075 below, so this value is then
                // zeroed.
                double layerResistance = airElement.ThermalResistance;
                double totalResistance = TotalThermalResistance;

                if (layerResistance <= 0 || totalResistance <= 0)
                    return;

                double resistanceRatio = Math.Pow(layerResistance / totalResistance, 2);

                double airLevelValue;

                switch (AirLevel)
                {
                    case 1: airLevelValue = 0.01; break;
                    case 2: airLevelValue = 0.04; break;
                    default: airLevelValue = 0; break;
                }

                AirDeltaU = Math.Round(airLevelValue * resistanceRatio, 4);
            }

            // When TotalThermalResistance is 0 this is positive infinity, so the threshold zeroes
            // any timber-branch value; the general branch has already returned in that case.
            // Example for timber at AirLevel 2: 0.0133 against a total R of 4 clears the 0.0075
            // threshold and is kept.
            double baseUValue = 1 / TotalThermalResistance;

            if (AirDeltaU < 0.03 * baseUValue) AirDeltaU = 0;
            AirDeltaU = Math.Round(AirDeltaU, 4);
        }

        /// <summary>
        /// Matches by lowercase substring, so any name containing air or cavity qualifies, for
        /// example a layer named Cavity insulation, while names containing surface resistance are
        /// passed over. Returns the first match in list order, or -1 when there is none or the list
        /// is null.
        /// </summary>
        private int FindAirLayerIndex()
        {
            if (Elements == null) return -1;

            for (int i = 0; i < Elements.Count; i++)
            {
                string name = Elements[i].Name?.ToLowerInvariant() ?? "";
                if (name.Contains("air") || name.Contains("cavity"))
                {
                    if (!name.Contains("surface resistance"))
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Fixing correction 0.75 × n × λ × A / d, with A converted from mm² to m² and the
        /// insulation thickness d from mm to m. Example: 2.5 fixings at λ 17 with 12.5 mm² through
        /// 100 mm give 0.75 × 2.5 × 0.0002125 / 0.1 = 0.003984, stored as 0.0040. Plastic fixings,
        /// or a non-positive λ or cross-section, give 0. The fixing setters also call this
        /// directly, outside the lock, so the value updates before the requested run recomputes it.
        /// </summary>
        private void CalculateFixingDeltaU()
        {
            FixingDeltaU = 0;

            if (IsPlasticFixing) return;

            if (FixingLambda <= 0 || FixingCrossSection <= 0 || Elements == null) return;

            // The insulation layer is found first; FixingLayer serves only as a fallback when no
            // insulation layer is identified and the index is in range.
            int insulationIndex = FindInsulationLayerIndex();
            if (insulationIndex < 0 && FixingLayer >= 0 && FixingLayer < Elements.Count)
                insulationIndex = FixingLayer;

            if (insulationIndex >= 0 && insulationIndex < Elements.Count)
            {
                double crossSecArea = FixingCrossSection / 1000000.0;
                double insulationThickness = Elements[insulationIndex].Thickness / 1000.0;

                // A zero-thickness layer would divide by zero, so the delta stays at 0.
                if (insulationThickness == 0) return;

                FixingDeltaU = 0.75 * FixingNumber * (FixingLambda * crossSecArea) / insulationThickness;
                FixingDeltaU = Math.Round(FixingDeltaU, 4);
            }
        }

        /// <summary>
        /// Prefers an element whose name equals InsulationType, ignoring case, unless the type is
        /// empty or None. Otherwise it picks the thickest element with conductivity below 0.1; the
        /// strict greater-than keeps the earliest of equal thicknesses, and an element of zero
        /// thickness is never chosen because the running maximum starts at 0. Returns -1 when
        /// nothing qualifies.
        /// </summary>
        private int FindInsulationLayerIndex()
        {
            if (Elements == null) return -1;

            if (!string.IsNullOrEmpty(InsulationType) && InsulationType != "None")
            {
                for (int i = 0; i < Elements.Count; i++)
                {
                    if (Elements[i].Name.Equals(InsulationType, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }

            int index = -1;
            double maxThickness = 0;
            for (int i = 0; i < Elements.Count; i++)
            {
                if (Elements[i].ThermalConductivity < 0.1 && Elements[i].Thickness > maxThickness)
                {
                    maxThickness = Elements[i].Thickness;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Bracket correction 0.8 × n × λ × A × (Rlayer/Rtotal)² / Rtotal, with A converted from
        /// mm² to m². Example: 2 brackets of 100 mm² at λ 50 through a layer of R 2 in a total R of
        /// 4 give 0.8 × 2 × 50 × 0.0001 × 0.25 / 4 = 0.0005. Unlike the air and tie corrections, no
        /// 3 % threshold is applied.
        /// </summary>
        private void CalculateBracketsDeltaU()
        {
            WallBracketDeltaU = 0;

            // Any non-positive count, cross-section or λ gives 0, and BracketsLayer must be below
            // the element count.
            if (WallBracketsNumber <= 0 || WallBracketCrossSection <= 0 || WallBracketLambda <= 0 || Elements == null || Elements.Count <= BracketsLayer)
                return;

            double totalResistance = TotalThermalResistance;
            double layerResistance = Elements[BracketsLayer].ThermalResistance;

            double crossSecArea = WallBracketCrossSection / 1000000.0;
            double ratio = Math.Pow(layerResistance / totalResistance, 2);
            WallBracketDeltaU = 0.8 * WallBracketsNumber * WallBracketLambda * crossSecArea * ratio / totalResistance;
            WallBracketDeltaU = Math.Round(WallBracketDeltaU, 4);
        }

        /// <summary>
        /// Tie correction 0.5 × (λtie − λlayer) × (A / d) × n, where the layer's own conductivity
        /// is subtracted from the tie's and d is the layer thickness in metres; the result is
        /// zeroed when below 3 % of the base U. Example: 2.5 ties of 12.5 mm² at λ 17 through 75 mm
        /// of λ 0.035 give 0.5 × 16.965 × 0.0001667 × 2.5 ≈ 0.0035, and with a total R of 4 the
        /// threshold is 0.0075, so the delta becomes 0.
        /// </summary>
        private void CalculateWallTieDeltaU()
        {
            WallTilesDeltaU = 0;

            // Plastic ties add nothing, whatever the other tie inputs hold.
            if (IsPlasticTie) return;

            if (WallTilesNumber <= 0 || WallTilesCrossSection <= 0 || WallTilesLambda <= 0 || Elements == null || Elements.Count <= WallTileLayer) return;
            if (Elements[WallTileLayer].Thickness <= 0) return;

            double n_f = WallTilesNumber;
            double Af = WallTilesCrossSection / 1000000.0;
            double lambda_f = WallTilesLambda;
            // The layer thickness is the divisor; a layer with no thickness was left out above.
            double thickness_i = Elements[WallTileLayer].Thickness / 1000.0;
            double a_f = 0.5;
            double lambda_i = Elements[WallTileLayer].ThermalConductivity;
            double deltaLambda = lambda_f - lambda_i;

            WallTilesDeltaU = a_f * deltaLambda * (Af / thickness_i) * n_f;

            double baseUValue = 1 / TotalThermalResistance;
            if (WallTilesDeltaU < 0.03 * baseUValue) WallTilesDeltaU = 0;

            WallTilesDeltaU = Math.Round(WallTilesDeltaU, 4);
        }

        /// <summary>
        /// The share of the rail spacing not covered by rail: width 50 at spacing 600 gives 1 −
        /// 0.0833 = 0.9167. Width and spacing must be in the same unit, and a width larger than the
        /// spacing gives a negative value.
        /// </summary>
        private void CalculateRailU()
        {
            DeltaRail = 0;

            if (RailWidth <= 0 || RailSpace <= 0) return;

            DeltaRail = 1 - RailWidth / RailSpace;
            DeltaRail = Math.Round(DeltaRail, 4);
        }

        /// <summary>
        /// Sheet-profile correction: profile width over separation, times a value interpolated from
        /// the liner table at the profile depth, raised by 10 % when the insulation is compressed.
        /// Example: width 100, separation 1000 and depth 30 lie between table depths 22 and 33,
        /// giving 0.0495 + (8/11) × 0.0255 ≈ 0.06805; times 0.1 that is 0.0068, or 0.0075 when
        /// compressed.
        /// </summary>
        private void CalculateSheetProfileDeltaU()
        {
            SheetProfileDelta = 0;

            if (SheetProfileSeperation <= 0 || SheetProfileWidth <= 0 || SheetProfileDepth <= 0) return;

            double partA = SheetProfileWidth / SheetProfileSeperation;
            double partB = InterpolateLinerBase(SheetProfileDepth);

            SheetProfileDelta = partA * partB;

            if (SheetProfileInsulationCompressed)
            {
                SheetProfileDelta = SheetProfileDelta * 1.1;
            }

            SheetProfileDelta = Math.Round(SheetProfileDelta, 4);
        }

        /// <summary>
        /// Rows must stay in ascending depth order with no repeated depth, because
        /// InterpolateLinerBase walks adjacent pairs and divides by their depth difference. Depths
        /// outside the first and last rows are clamped to those rows' values.
        /// </summary>
        private static readonly (double depth, double psiMmSqrtC)[] LinerProfileTable =
        {
            (0,0),(1,0.002),(2,0.006),(3,0.006),(7,0.013),(10,0.02),(11,0.02),
            (22,0.0495),(33,0.075),(40,0.1),(50,0.133),(100,0.533),(120,0.8)
        };

        /// <summary>
        /// A depth exactly on a row boundary is caught by the earlier pair and returns that row's
        /// value, as the later pair would. The final return 0 is reached only for NaN, which fails
        /// every comparison.
        /// </summary>
        private double InterpolateLinerBase(double depth)
        {
            if (depth <= LinerProfileTable[0].depth)
                return LinerProfileTable[0].psiMmSqrtC;

            if (depth >= LinerProfileTable[LinerProfileTable.Length - 1].depth)
                return LinerProfileTable[LinerProfileTable.Length - 1].psiMmSqrtC;

            for (int i = 0; i < LinerProfileTable.Length - 1; i++)
            {
                var (d1, psi1) = LinerProfileTable[i];
                var (d2, psi2) = LinerProfileTable[i + 1];

                if (depth >= d1 && depth <= d2)
                {
                    double t = (depth - d1) / (d2 - d1);
                    return psi1 + t * (psi2 - psi1);
                }
            }

            return 0;
        }

        /// <summary>
        /// The result is a whole panel U-value, not an increment: U from fixed surface resistances
        /// 0.13 and 0.04 plus the insulation layer, blended with the spacer's psi by a bridged
        /// share beta = 0.05 / separation × 0.5. Example: λ 0.04, 100 mm and 1000 mm separation
        /// with Detail B give U = 1/2.67 = 0.3745, beta 0.025, and 0.975 × 0.3745 + 0.025 × 3 =
        /// 0.4402. It runs for every wall type whose spacer inputs are positive.
        /// </summary>
        private void CalculateZSkinPanelUValue()
        {
            SpaceDeltaUDeltaU = 0;

            double lambdaIns = SpacerInsulationLambda;
            double insulationThickM = SpaceInsulationThickness / 1000.0;
            double seperationM = SpacerSeperation / 1000.0;

            if (lambdaIns <= 0 || insulationThickM <= 0 || seperationM <= 0) return;

            double Rsi = 0.13;
            double Rse = 0.04;
            double Rins = insulationThickM / lambdaIns;

            double U = 1.0 / (Rsi + Rins + Rse);

            double psi = GetSpacerPsi(ZSpacerDetailType);

            double beta = (0.05 / seperationM) * 0.5;
            double deltaU = (1 - beta) * U + beta * psi;

            SpaceDeltaUDeltaU = Math.Round(deltaU, 4);
        }

        /// <summary>
        /// Case and surrounding spaces are ignored; null or an unrecognised label gives 0, which
        /// leaves only the (1 − beta) × U share in the blend.
        /// </summary>
        private double GetSpacerPsi(string type)
        {
            switch (type?.Trim().ToUpperInvariant())
            {
                case "DETAIL A": return 5.0;
                case "DETAIL B": return 3.0;
                case "DETAIL C": return 2.1;
                default: return 0;
            }
        }

        /// <summary>
        /// FormworkDeltaUV is the copy that CalculationUValue sums, while FormworkDeltaU is the
        /// input set by the user or by the plastic and metal switches.
        /// </summary>
        private void CalculateFormworkDeltaU()
        {
            FormworkDeltaUV = Math.Round(FormworkDeltaU, 4);
        }

        /// <summary>
        /// Two separate rainscreen terms: a linear one, length × linear transmittance / area, in
        /// RainScreedDeltaU, and a point one, count per square metre × point transmittance, in
        /// BracketDeltaU. Example: length 10, transmittance 0.05 and area 20 give 0.025; 2 per m²
        /// at 0.01 give 0.02. The default switch bypasses both and puts a fixed 0.3 into
        /// BracketDeltaU. A non-positive area returns before the point term, so that term also
        /// stays 0.
        /// </summary>
        private void CalculateRainScreedDeltaU()
        {
            RainScreedDeltaU = 0;
            BracketDeltaU = 0;

            if (RainScreedDefault)
            {
                BracketDeltaU = 0.3;
                return;
            }

            if (RainScreedArea <= 0) return;

            if (RainScreedLength > 0 && RainScreedThermalTransmittance > 0)
            {
                RainScreedDeltaU = (RainScreedLength * RainScreedThermalTransmittance) / RainScreedArea;
                RainScreedDeltaU = Math.Round(RainScreedDeltaU, 4);
            }

            if (NumPerMeterSquared > 0 && PointThermalTransmittance > 0)
            {
                BracketDeltaU = NumPerMeterSquared * PointThermalTransmittance;
                BracketDeltaU = Math.Round(BracketDeltaU, 4);
            }
        }

        /// <summary>
        /// Computes the weight used by the steel-frame branch: 0.8 × RLower/RUpper + c − 0.2 ×
        /// (600/spacing) − 0.04 × (depth/100), with c 0.32 when OffGroundJoistFlange50 is set and
        /// 0.24 otherwise. Example: RLower 4, RUpper 5, spacing 600 and depth 100 give 0.64 + 0.24
        /// − 0.2 − 0.04 = 0.64, or 0.72 with the flange flag. A non-positive RUpper, RLower, depth
        /// or spacing leaves DeltaStud at 0.
        /// </summary>
        private void CalculateStudU()
        {
            DeltaStud = 0;

            if (RUpper <= 0 || RLower <= 0 || StudDepth <= 0 || StudSpace <= 0) return;

            double studSpaceMm = StudSpace;
            double studDepthMm = StudDepth;
            double deltaU;

            if (OffGroundJoistFlange50)
                deltaU = 0.8 * (RLower / RUpper) + 0.32 - 0.2 * (600 / studSpaceMm) - 0.04 * (studDepthMm / 100);
            else
                deltaU = 0.8 * (RLower / RUpper) + 0.24 - 0.2 * (600 / studSpaceMm) - 0.04 * (studDepthMm / 100);

            // The clamp keeps the weight a fraction between 0 and 1, so the combined resistance in
            // CalculationUValue lies between RLower and RUpper.
            deltaU = Math.Max(0, Math.Min(deltaU, 1));
            DeltaStud = Math.Round(deltaU, 6);
        }

        /// <summary>
        /// A specified psi value is taken as the delta directly and wins over the geometry.
        /// Otherwise length and area give 0.18 × length / area; example: length 3 and area 30 give
        /// 0.018. With no psi and a non-positive length or area, the delta stays 0.
        /// </summary>
        private void CalculateWindPostDeltaU()
        {
            WindPostDeltaU = 0;

            if (!IncludeWindPost) return;

            if (IncludeWindPost_Psi_Specified && WindPostsPsiValue > 0)
            {
                WindPostDeltaU = WindPostsPsiValue;
                WindPostDeltaU = Math.Round(WindPostDeltaU, 4);
                return;
            }

            if (WindPostLength > 0 && WindPostArea > 0)
            {
                WindPostDeltaU = 0.18 * WindPostLength / WindPostArea;
                WindPostDeltaU = Math.Round(WindPostDeltaU, 4);
                return;
            }

            if (WindPostArea > 0 && WindPostLength > 0 && WindPostLambda > 0)
            {
                double areaM2 = WindPostArea / 1000000.0;
                double lengthM = WindPostLength / 1000.0;
                WindPostDeltaU = 0.8 * (WindPostLambda * areaM2) / lengthM;
                WindPostDeltaU = Math.Round(WindPostDeltaU, 4);
            }

            WindPostDeltaU = Math.Round(WindPostDeltaU, 4);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The caller-name default lets a property setter call this with no argument;
        /// CalculationUValue passes names explicitly for the computed rounded views.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true only on a real change, and the setters use that to skip recalculation when
        /// a value is assigned unchanged. The comparison uses the raw field, not the rounded value
        /// a getter returns.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// In this class only the three light steel frame types, TwinSkinMetalPanelSpacer,
        /// TimberFramedWarmFrameOrHybrid and TimberFramedInsulationBetweenBeams change the
        /// calculation path; the rest take the general air-gap formula and the plain sum.
        /// Underlying values follow declaration order, so inserting a member renumbers those after
        /// it.
        /// </summary>
        public enum WallTypes
        {
            MasonrySolidWall,
            MasonryCavityWallUnfilled,
            MasonryFullCavityFillInjected,
            MasonryFullCavityFillSlabs,
            MasonryPartialCavityFill,
            DiaphragmWall,
            TimberFramedInsulationBetweenStuds,
            TimberFramedInsulationBetweenBeams,
            TimberFramedWarmFrameOrHybrid,
            LightSteelFrameColdFrame,
            LightSteelFrameHybrid,
            LightSteelFrameWarmFrame,
            MetalFacedCompositePanels,
            TwinSkinMetalPanelBracketSystems,
            TwinSkinMetalPanelSpacer,
            CurtainWall,
            StructuralInsulatedPanels,
            InsulatedConcreteFormwork,
            WallWithRainscreenCladding,
            OtherExternalWallType,
            InternalPartitionWall,
        }

        WallTypes _wallType;
        /// <summary>
        /// Changing the wall type requests a recalculation, since the type selects the stud,
        /// air-gap and combination branches.
        /// </summary>
        public WallTypes WallType
        {
            get { return _wallType; }
            set
            {
                if (SetField(ref _wallType, value))
                {
                    OnPropertyChanged(nameof(WallType));
                    RequestCalculation();
                }
            }
        }

        public double PropExternalSurfaceResistance { get; set; }
        public double PropInternalSurfaceResistance { get; set; }
        public double PropTotalThickness { get; set; }
        public double PropUValue { get; set; }
        public double PropRupper { get; set; }
        public double PropRlower { get; set; }
        public double Wall_TotalThermalResistance { get; set; }
        public bool IsLightSteelWall { get; set; }
        public double StudSpacing { get; set; }
        public bool IsConcrete { get; set; }
        public int ConnectorType { get; set; }
        public double Connectors { get; set; }
        public double Wall_Total_Thickness { get; set; }

        /// <summary>
        /// Normal and Low choose fixed or tabled resistances; Overturn has an effect only with
        /// ventilated cavities outside default mode, where the surface resistance comes from
        /// EmissivitySpecified.
        /// </summary>
        public enum EmissivityMode
        {
            Normal = 0,
            Low = 1,
            Overturn = 2,
        }

        private EmissivityMode _emissivity;
        /// <summary>
        /// The ventilation-dependent setters recompute VentResistance and VentRSe straight away, so
        /// bound views update even when the run is queued or stopped by DoCalcNow; the run
        /// recomputes them anyway.
        /// </summary>
        public EmissivityMode Emissivity
        {
            get { return _emissivity; }
            set
            {
                if (SetField(ref _emissivity, value))
                {
                    CalcVentilationResistances();
                    RequestCalculation();
                }
            }
        }

        private bool _defaultResistance;
        /// <summary>
        /// When set, the fixed pairs in CalcVentilationResistances replace the thickness tables and
        /// the ventilated thresholds.
        /// </summary>
        public bool DefaultResistance
        {
            get { return _defaultResistance; }
            set
            {
                if (SetField(ref _defaultResistance, value))
                {
                    CalcVentilationResistances();
                    RequestCalculation();
                }
            }
        }

        private bool _userSpecifiedResistance;
        /// <summary>
        /// Takes precedence over DefaultResistance: both derived resistances become 0, and the
        /// element list keeps the resistances it already holds.
        /// </summary>
        public bool UserSpecifiedResistance
        {
            get { return _userSpecifiedResistance; }
            set
            {
                if (SetField(ref _userSpecifiedResistance, value))
                {
                    CalcVentilationResistances();
                    RequestCalculation();
                }
            }
        }

        private int _openingsValue;
        public int OpeningsValue
        {
            get { return _openingsValue; }
            set
            {
                if (SetField(ref _openingsValue, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _emissivitySpecified;
        /// <summary>
        /// Read only in the Overturn ventilated case. Unlike the other ventilation inputs, its
        /// setter does not recompute resistances directly, so VentRSe changes only when the
        /// requested run calls CalcVentilationResistances.
        /// </summary>
        public double EmissivitySpecified
        {
            get { return _emissivitySpecified; }
            set
            {
                if (SetField(ref _emissivitySpecified, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _ventThickness;
        /// <summary>
        /// In millimetres; divided by 1000 before the table lookups and the 0.01 m thresholds.
        /// </summary>
        public double VentThickness
        {
            get { return _ventThickness; }
            set
            {
                if (SetField(ref _ventThickness, value))
                {
                    CalcVentilationResistances();
                    RequestCalculation();
                }
            }
        }

        public enum VentilationType
        {
            Ventilated,
            SlightlyVentilated,
            Unventilated,
        }

        /// <summary>
        /// Starts at Unventilated rather than the first enum member, so a new wall outside default
        /// mode reads the unventilated cavity table from the start.
        /// </summary>
        private VentilationType _ventilation = VentilationType.Unventilated;
        public VentilationType Ventilation
        {
            get { return _ventilation; }
            set
            {
                if (SetField(ref _ventilation, value))
                {
                    CalcVentilationResistances();
                    RequestCalculation();
                }
            }
        }

        private double _ventResistance;
        /// <summary>
        /// Output of CalcVentilationResistances; its setter raises change notification but requests
        /// no run, so writing it from inside the calculation does not loop.
        /// </summary>
        public double VentResistance
        {
            get { return _ventResistance; }
            set
            {
                SetField(ref _ventResistance, value);
            }
        }

        private double _ventRSe;
        public double VentRSe
        {
            get { return _ventRSe; }
            set
            {
                SetField(ref _ventRSe, value);
            }
        }

        private double _openingLength;
        public double OpeningLength
        {
            get { return _openingLength; }
            set
            {
                if (SetField(ref _openingLength, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _default_DeltaU;
        public double Default_DeltaU
        {
            get { return _default_DeltaU; }
            set
            {
                SetField(ref _default_DeltaU, value);
            }
        }

        private double _fixingRecessed;
        public double FixingRecessed
        {
            get { return _fixingRecessed; }
            set
            {
                if (SetField(ref _fixingRecessed, value))
                {
                    RequestCalculation();
                }
            }
        }

        private bool _includeWindPost;
        public bool IncludeWindPost
        {
            get { return _includeWindPost; }
            set
            {
                if (SetField(ref _includeWindPost, value))
                {
                    RequestCalculation();
                }
            }
        }

        private bool _includeWindPost_Psi_Specified;
        public bool IncludeWindPost_Psi_Specified
        {
            get { return _includeWindPost_Psi_Specified; }
            set
            {
                if (SetField(ref _includeWindPost_Psi_Specified, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _windPostsPsiValue;
        public double WindPostsPsiValue
        {
            get { return _windPostsPsiValue; }
            set
            {
                if (SetField(ref _windPostsPsiValue, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _windPostArea;
        public double WindPostArea
        {
            get { return _windPostArea; }
            set
            {
                if (SetField(ref _windPostArea, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _windPostLength;
        public double WindPostLength
        {
            get { return _windPostLength; }
            set
            {
                if (SetField(ref _windPostLength, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _windPostLambda;
        public double WindPostLambda
        {
            get { return _windPostLambda; }
            set
            {
                if (SetField(ref _windPostLambda, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _windPostDeltaU;
        /// <summary>
        /// The delta properties share one pattern: the setter stores the full value and notifies
        /// without requesting a run, and the getter rounds to 4 places, which is the precision
        /// summed in CalculationUValue.
        /// </summary>
        public double WindPostDeltaU
        {
            get { return Math.Round(_windPostDeltaU, 4); }
            set
            {
                SetField(ref _windPostDeltaU, value);
            }
        }

        private int _airLevel;
        /// <summary>
        /// Values 1 and 2 select a correction in CalculateAirDeltaU; 0 and any other value give
        /// none.
        /// </summary>
        public int AirLevel
        {
            get { return _airLevel; }
            set
            {
                if (SetField(ref _airLevel, value))
                {
                    RequestCalculation();
                }
            }
        }

        private int _airLayer = 1;
        /// <summary>
        /// Index into Elements, starting at 1; CalculateAirDeltaU replaces a 0 or out-of-range
        /// value with the first air or cavity element it finds.
        /// </summary>
        public int AirLayer
        {
            get { return _airLayer; }
            set
            {
                if (SetField(ref _airLayer, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _airDeltaU;
        public double AirDeltaU
        {
            get { return Math.Round(_airDeltaU, 4); }
            set
            {
                SetField(ref _airDeltaU, value);
            }
        }

        private double _deltaRail;
        public double DeltaRail
        {
            get { return Math.Round(_deltaRail, 4); }
            set
            {
                SetField(ref _deltaRail, value);
            }
        }

        private double _deltaStud;
        /// <summary>
        /// Stored at 6 places by CalculateStudU but read back at 4, so the weight in the
        /// steel-frame formula has 4 decimal places.
        /// </summary>
        public double DeltaStud
        {
            get { return Math.Round(_deltaStud, 4); }
            set
            {
                SetField(ref _deltaStud, value);
            }
        }

        private double _studDepth;
        public double StudDepth
        {
            get { return _studDepth; }
            set
            {
                if (SetField(ref _studDepth, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _studSpace;
        public double StudSpace
        {
            get { return _studSpace; }
            set
            {
                if (SetField(ref _studSpace, value))
                {
                    RequestCalculation();
                }
            }
        }

        /// <summary>
        /// The Description attributes carry display text; this enum serves both the fixing inputs
        /// and the wall-tie inputs.
        /// </summary>
        public enum WallTieTypes
        {
            [System.ComponentModel.Description("Double Triangle Type")]
            DoubleTriangle,
            [System.ComponentModel.Description("Vertical Twist Type")]
            VerticalTwist,
        }

        public enum WallTieMaterials
        {
            [System.ComponentModel.Description("Stainless Steel")]
            StainlessSteel,
            [System.ComponentModel.Description("Mild Steel (Galvanised)")]
            MildSteel,
        }

        private WallTieTypes _fixingType;
        /// <summary>
        /// Changing type or material overwrites the fixing count, cross-section and conductivity
        /// with defaults, replacing any values entered before.
        /// </summary>
        public WallTieTypes FixingType
        {
            get { return _fixingType; }
            set
            {
                if (SetField(ref _fixingType, value))
                {
                    ApplyFixingDefaults();
                    RequestCalculation();
                }
            }
        }

        private WallTieMaterials _fixingMaterial;
        public WallTieMaterials FixingMaterial
        {
            get { return _fixingMaterial; }
            set
            {
                if (SetField(ref _fixingMaterial, value))
                {
                    ApplyFixingDefaults();
                    RequestCalculation();
                }
            }
        }

        /// <summary>
        /// Each default goes through its property setter, so every value that changes recomputes
        /// FixingDeltaU and issues its own calculation request ahead of the caller's; on the
        /// dispatcher thread each such request runs at once.
        /// </summary>
        private void ApplyFixingDefaults()
        {
            if (FixingType == WallTieTypes.DoubleTriangle)
            {
                FixingNumber = 2.5;
                FixingCrossSection = 12.5;
            }
            else
            {
                FixingNumber = 2.5;
                FixingCrossSection = 80;
            }

            if (FixingMaterial == WallTieMaterials.StainlessSteel)
            {
                FixingLambda = 17;
            }
            else
            {
                FixingLambda = 50;
            }
        }

        /// <summary>
        /// Index into Elements, used only when FindInsulationLayerIndex finds no insulation layer.
        /// </summary>
        private int _fixingLayer = 1;
        public int FixingLayer
        {
            get { return _fixingLayer; }
            set
            {
                if (SetField(ref _fixingLayer, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _fixingNumber;
        public double FixingNumber
        {
            get { return _fixingNumber; }
            set
            {
                if (SetField(ref _fixingNumber, value))
                {
                    CalculateFixingDeltaU();
                    RequestCalculation();
                }
            }
        }

        private double _fixingCrossSection;
        public double FixingCrossSection
        {
            get { return _fixingCrossSection; }
            set
            {
                if (SetField(ref _fixingCrossSection, value))
                {
                    CalculateFixingDeltaU();
                    RequestCalculation();
                }
            }
        }

        /// <summary>
        /// Alias that reads and writes FixingCrossSection, so it shares that property's
        /// recomputation and notification; change notification carries the FixingCrossSection name,
        /// not this one.
        /// </summary>
        public double FixingCrossSec
        {
            get { return FixingCrossSection; }
            set { FixingCrossSection = value; }
        }

        private double _fixingLambda;
        public double FixingLambda
        {
            get { return _fixingLambda; }
            set
            {
                if (SetField(ref _fixingLambda, value))
                {
                    CalculateFixingDeltaU();
                    RequestCalculation();
                }
            }
        }

        private double _fixingDeltaU;
        public double FixingDeltaU
        {
            get { return Math.Round(_fixingDeltaU, 4); }
            set
            {
                SetField(ref _fixingDeltaU, value);
            }
        }

        private int _bracketsLayer = 1;
        /// <summary>
        /// Index into Elements for the layer whose share of the total resistance scales the bracket
        /// correction.
        /// </summary>
        public int BracketsLayer
        {
            get { return _bracketsLayer; }
            set
            {
                if (SetField(ref _bracketsLayer, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _wallBracketsNumber;
        public double WallBracketsNumber
        {
            get { return _wallBracketsNumber; }
            set
            {
                if (SetField(ref _wallBracketsNumber, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _wallBracketCrossSection;
        public double WallBracketCrossSection
        {
            get { return _wallBracketCrossSection; }
            set
            {
                if (SetField(ref _wallBracketCrossSection, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _wallBracketLambda;
        public double WallBracketLambda
        {
            get { return _wallBracketLambda; }
            set
            {
                if (SetField(ref _wallBracketLambda, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _wallBracketDeltaU;
        public double WallBracketDeltaU
        {
            get { return Math.Round(_wallBracketDeltaU, 4); }
            set
            {
                SetField(ref _wallBracketDeltaU, value);
            }
        }

        private WallTieTypes _wallTieType;
        /// <summary>
        /// Parallel to FixingType and FixingMaterial, but drives the wall-tie inputs that
        /// CalculateWallTieDeltaU reads.
        /// </summary>
        public WallTieTypes WallTieType
        {
            get { return _wallTieType; }
            set
            {
                if (SetField(ref _wallTieType, value))
                {
                    ApplyWallTieDefaults();
                    RequestCalculation();
                }
            }
        }

        private WallTieMaterials _wallTieMaterial;
        public WallTieMaterials WallTieMaterial
        {
            get { return _wallTieMaterial; }
            set
            {
                if (SetField(ref _wallTieMaterial, value))
                {
                    ApplyWallTieDefaults();
                    RequestCalculation();
                }
            }
        }

        private bool _isPlasticTie;
        public bool IsPlasticTie
        {
            get { return _isPlasticTie; }
            set
            {
                if (SetField(ref _isPlasticTie, value))
                {
                    RequestCalculation();
                }
            }
        }

        private bool _isPlasticFixing;
        public bool IsPlasticFixing
        {
            get { return _isPlasticFixing; }
            set
            {
                if (SetField(ref _isPlasticFixing, value))
                {
                    CalculateFixingDeltaU();
                    RequestCalculation();
                }
            }
        }

        /// <summary>
        /// Applies the same defaults as the fixing defaults, but to the wall-tie inputs that
        /// CalculateWallTieDeltaU reads.
        /// </summary>
        private void ApplyWallTieDefaults()
        {
            // Unlike the fixing setters, the tie setters do not recompute their delta directly, so
            // WallTilesDeltaU changes only in the requested run.
            WallTilesNumber = 2.5;

            if (WallTieType == WallTieTypes.DoubleTriangle)
            {
                WallTilesCrossSection = 12.5;
            }
            else
            {
                WallTilesCrossSection = 80;
            }

            if (WallTieMaterial == WallTieMaterials.StainlessSteel)
            {
                WallTilesLambda = 17;
            }
            else
            {
                WallTilesLambda = 50;
            }
        }

        private int _wallTileLayer = 1;
        /// <summary>
        /// Index into Elements; that layer's thickness and conductivity enter the tie formula, and
        /// a layer of zero thickness turns the correction off.
        /// </summary>
        public int WallTileLayer
        {
            get { return _wallTileLayer; }
            set
            {
                if (SetField(ref _wallTileLayer, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _wallTilesNumber;
        public double WallTilesNumber
        {
            get { return _wallTilesNumber; }
            set
            {
                if (SetField(ref _wallTilesNumber, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _wallTilesCrossSection;
        public double WallTilesCrossSection
        {
            get { return _wallTilesCrossSection; }
            set
            {
                if (SetField(ref _wallTilesCrossSection, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _wallTilesLambda;
        public double WallTilesLambda
        {
            get { return _wallTilesLambda; }
            set
            {
                if (SetField(ref _wallTilesLambda, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _wallTilesDeltaU;
        public double WallTilesDeltaU
        {
            get { return Math.Round(_wallTilesDeltaU, 4); }
            set
            {
                SetField(ref _wallTilesDeltaU, value);
            }
        }

        private double _railWidth;
        /// <summary>
        /// Must be in the same unit as RailSpace, since CalculateRailU divides one by the other.
        /// </summary>
        public double RailWidth
        {
            get { return _railWidth; }
            set
            {
                if (SetField(ref _railWidth, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _railSpace;
        public double RailSpace
        {
            get { return _railSpace; }
            set
            {
                if (SetField(ref _railSpace, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _railThickness;
        public double RailThickness
        {
            get { return _railThickness; }
            set
            {
                if (SetField(ref _railThickness, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _sheetProfileSeperation;
        public double SheetProfileSeperation
        {
            get { return _sheetProfileSeperation; }
            set
            {
                if (SetField(ref _sheetProfileSeperation, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _sheetProfileDepth;
        /// <summary>
        /// Interpolated against the liner table and clamped to its depth range of 0 to 120.
        /// </summary>
        public double SheetProfileDepth
        {
            get { return _sheetProfileDepth; }
            set
            {
                if (SetField(ref _sheetProfileDepth, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _sheetProfileWidth;
        public double SheetProfileWidth
        {
            get { return _sheetProfileWidth; }
            set
            {
                if (SetField(ref _sheetProfileWidth, value))
                {
                    RequestCalculation();
                }
            }
        }

        private bool _sheetProfileInsulationCompressed;
        public bool SheetProfileInsulationCompressed
        {
            get { return _sheetProfileInsulationCompressed; }
            set
            {
                if (SetField(ref _sheetProfileInsulationCompressed, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _sheetProfileDelta;
        public double SheetProfileDelta
        {
            get { return Math.Round(_sheetProfileDelta, 4); }
            set
            {
                SetField(ref _sheetProfileDelta, value);
            }
        }

        private string _zSpacerDetailType = string.Empty;
        /// <summary>
        /// Matched against the labels in GetSpacerPsi, ignoring case and surrounding spaces.
        /// </summary>
        public string ZSpacerDetailType
        {
            get { return _zSpacerDetailType; }
            set
            {
                if (SetField(ref _zSpacerDetailType, value))
                    RequestCalculation();
            }
        }

        private double _spacerInsulationLambda;
        public double SpacerInsulationLambda
        {
            get { return _spacerInsulationLambda; }
            set
            {
                if (SetField(ref _spacerInsulationLambda, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _spaceInsulationThickness;
        /// <summary>
        /// Divided by 1000 before use, as is SpacerSeperation.
        /// </summary>
        public double SpaceInsulationThickness
        {
            get { return _spaceInsulationThickness; }
            set
            {
                if (SetField(ref _spaceInsulationThickness, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _spacerSeperation;
        public double SpacerSeperation
        {
            get { return _spacerSeperation; }
            set
            {
                if (SetField(ref _spacerSeperation, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _spacerOuterThickness;
        public double SpacerOuterThickness
        {
            get { return _spacerOuterThickness; }
            set
            {
                if (SetField(ref _spacerOuterThickness, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _spacerInnerThickness;
        public double SpacerInnerThickness
        {
            get { return _spacerInnerThickness; }
            set
            {
                if (SetField(ref _spacerInnerThickness, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _spaceDeltaUDeltaU;
        public double SpaceDeltaUDeltaU
        {
            get { return Math.Round(_spaceDeltaUDeltaU, 4); }
            set
            {
                SetField(ref _spaceDeltaUDeltaU, value);
            }
        }

        private bool _formworkPlastic;
        /// <summary>
        /// Plastic and metal formwork exclude each other: switching one on switches the other off
        /// and forces FormworkDeltaU to its fixed value. Switching either off changes nothing else
        /// and requests no run, so the last FormworkDeltaU stays in effect.
        /// </summary>
        public bool FormworkPlastic
        {
            get { return _formworkPlastic; }
            set
            {
                if (SetField(ref _formworkPlastic, value))
                {
                    if (value)
                    {
                        // The metal setter receives false, so it does nothing more and does not
                        // call back into this setter.
                        FormworkMetal = false;
                        FormworkDeltaU = 0.08;
                        CalculateFormworkDeltaU();
                        RequestCalculation();
                    }
                }
            }
        }

        private bool _formworkMetal;
        public bool FormworkMetal
        {
            get { return _formworkMetal; }
            set
            {
                if (SetField(ref _formworkMetal, value))
                {
                    if (value)
                    {
                        FormworkPlastic = false;
                        // As plastic forces its 0.08, metal sets its own 0.01.
                        FormworkDeltaU = 0.01;
                        CalculateFormworkDeltaU();
                        RequestCalculation();
                    }
                }
            }
        }

        private double _formworkDeltaU;
        /// <summary>
        /// Can also be set by the user directly; a later switch to plastic or metal overwrites it.
        /// </summary>
        public double FormworkDeltaU
        {
            get { return _formworkDeltaU; }
            set
            {
                if (SetField(ref _formworkDeltaU, value))
                {
                    CalculateFormworkDeltaU();
                    RequestCalculation();
                }
            }
        }

        private double _formworkDeltaUV;
        public double FormworkDeltaUV
        {
            get { return Math.Round(_formworkDeltaUV, 4); }
            set
            {
                SetField(ref _formworkDeltaUV, value);
            }
        }

        private bool _rainScreedDefault;
        /// <summary>
        /// When set, CalculateRainScreedDeltaU ignores the length, area and point inputs and uses a
        /// fixed point term.
        /// </summary>
        public bool RainScreedDefault
        {
            get { return _rainScreedDefault; }
            set
            {
                if (SetField(ref _rainScreedDefault, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _rainScreedLength;
        public double RainScreedLength
        {
            get { return _rainScreedLength; }
            set
            {
                if (SetField(ref _rainScreedLength, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _rainScreedArea;
        public double RainScreedArea
        {
            get { return _rainScreedArea; }
            set
            {
                if (SetField(ref _rainScreedArea, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _rainScreedThermalTransmittance;
        public double RainScreedThermalTransmittance
        {
            get { return _rainScreedThermalTransmittance; }
            set
            {
                if (SetField(ref _rainScreedThermalTransmittance, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _numPerMeterSquared;
        public double NumPerMeterSquared
        {
            get { return _numPerMeterSquared; }
            set
            {
                if (SetField(ref _numPerMeterSquared, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _pointThermalTransmittance;
        public double PointThermalTransmittance
        {
            get { return _pointThermalTransmittance; }
            set
            {
                if (SetField(ref _pointThermalTransmittance, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _rainScreedDeltaU;
        public double RainScreedDeltaU
        {
            get { return Math.Round(_rainScreedDeltaU, 4); }
            set
            {
                SetField(ref _rainScreedDeltaU, value);
            }
        }

        private double _bracketDeltaU;
        public double BracketDeltaU
        {
            get { return Math.Round(_bracketDeltaU, 4); }
            set
            {
                SetField(ref _bracketDeltaU, value);
            }
        }

        /// <summary>
        /// Set while one flange setter clears the other, so the cleared setter does not act on the
        /// first. Only OffGroundJoistFlange50 enters the stud formula; the 80 flag has an effect
        /// only by clearing it.
        /// </summary>
        private bool _isUpdatingFlange;
        private bool _offGroundJoistFlange50;
        public bool OffGroundJoistFlange50
        {
            get { return _offGroundJoistFlange50; }
            set
            {
                if (SetField(ref _offGroundJoistFlange50, value))
                {
                    if (value && !_isUpdatingFlange)
                    {
                        try { _isUpdatingFlange = true; OffGroundJoistFlange80 = false; }
                        finally { _isUpdatingFlange = false; }
                    }
                    RequestCalculation();
                }
            }
        }

        private bool _offGroundJoistFlange80;
        public bool OffGroundJoistFlange80
        {
            get { return _offGroundJoistFlange80; }
            set
            {
                if (SetField(ref _offGroundJoistFlange80, value))
                {
                    if (value && !_isUpdatingFlange)
                    {
                        try { _isUpdatingFlange = true; OffGroundJoistFlange50 = false; }
                        finally { _isUpdatingFlange = false; }
                    }
                    RequestCalculation();
                }
            }
        }

        private string _insulationType = string.Empty;
        /// <summary>
        /// Matched against element names ignoring case; empty or None falls back to the thickest
        /// low-conductivity layer.
        /// </summary>
        public string InsulationType
        {
            get { return _insulationType; }
            set
            {
                if (SetField(ref _insulationType, value))
                {
                    RequestCalculation();
                }
            }
        }

        private bool _includeAdjFactions;
        public bool IncludeAdjFactions
        {
            get { return _includeAdjFactions; }
            set
            {
                if (SetField(ref _includeAdjFactions, value))
                {
                    RequestCalculation();
                }
            }
        }

        public string Name { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string PropName { get; set; } = string.Empty;
        public List<UElement> PropElements { get; set; } = new List<UElement>();
        public string PropHeatFlow { get; set; } = string.Empty;
        public string FlangeWidth { get; set; } = string.Empty;
        public string SteelType { get; set; } = string.Empty;
        public string PropFList { get; set; } = string.Empty;
        public string Slightly_AirSpace { get; set; } = string.Empty;
    }
}
