/*
 * Models one layer of a building element for a U-value calculation: thickness, width and height,
 * conductivity and resistance, a bridging path and air-cavity settings, with PropertyChanged
 * raised for bound views. Setters for dimensions, conductivity, resistance, bridge and air inputs
 * call RecalculateThermalValues. It derives bridge resistance and bridge portion, then either
 * computes an air cavity's resistance or converts between conductivity and resistance according to
 * UseConductivityMode. All setters share the _isRecalculating flag, so values written during a
 * recalculation do not start another one. Calculate_rLower is separate and reads
 * ThermalResistance, BridgeResistance and BridgePortion, so those must be current before it is
 * called.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace UValueCalculator.Classes
{
    public class UElement : INotifyPropertyChanged
    {
        // MVVM
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without an
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when the default equality comparer sees
        /// a difference, returning whether anything changed.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// These two flags choose which branches RecalculateThermalValues runs; setting either one
        /// raises PropertyChanged but does not recalculate by itself.
        /// </summary>
        private bool _isBridged, _isAirLayer;
        private double _thickness, _width, _height;
        private double _thermalResistance;
        private double _thermalConductivity;
        /// <summary>
        /// True means conductivity is the input and resistance is derived; false means resistance
        /// is the input and conductivity is derived.
        /// </summary>
        private bool _useConductivityMode = true; // Default to fixed conductivity mode


        /// <summary>
        /// Each new instance gets its own GUID string.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Company { get; set; } = string.Empty;
        public bool IsSurfaceLayer { get; set; }

        public bool IsAirLayer
        {
            get { return _isAirLayer; }
            set
            {
                if (value == _isAirLayer) return;
                _isAirLayer = value;
                OnPropertyChanged();
            }
        }

        public bool IsBridged
        {
            get { return _isBridged; }
            set
            {
                if (value == _isBridged) return;
                _isBridged = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// These three are plain auto-properties that raise no PropertyChanged, so bound views do
        /// not see changes to them.
        /// </summary>
        public short Index { get; set; }
        public short ElementIndex { get; set; }
        public short Position { get; set; }

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        private string _description = string.Empty;
        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                OnPropertyChanged();
            }
        }

        public string Category { get; set; } = string.Empty;
        public double Density { get; set; }


        /// <summary>
        /// Differences under 0.0001 are ignored. In conductivity mode a user edit recomputes
        /// ThermalResistance; in resistance mode the new value is only stored.
        /// </summary>
        public double ThermalConductivity
        {
            get { return _thermalConductivity; }
            set
            {
                if (Math.Abs(value - _thermalConductivity) < 0.0001) return;
                _thermalConductivity = value;
                OnPropertyChanged();
                if (UseConductivityMode && !_isRecalculating)
                {
                    RecalculateThermalValues("Conductivity");
                }
            }
        }

        /// <summary>
        /// Mirrors ThermalConductivity: a user edit recalculates only in resistance mode, where
        /// conductivity is then derived from this value.
        /// </summary>
        public double ThermalResistance
        {
            get { return _thermalResistance; }
            set
            {
                if (Math.Abs(value - _thermalResistance) < 0.0001) return;
                _thermalResistance = value;
                OnPropertyChanged();
                if (!UseConductivityMode && !_isRecalculating)
                {
                    RecalculateThermalValues("Resistance");
                }
            }
        }

        /// <summary>
        /// Thickness is in millimetres; every formula divides it by 1000. In resistance mode with a
        /// positive resistance, a user edit throws before anything is stored.
        /// </summary>
        public double Thickness
        {
            get { return _thickness; }
            set
            {
                if (Math.Abs(value - _thickness) < 0.001) return; // Avoid tiny floating point loops
                                                                  // If we are in R-Value mode, and the user tries to set a new thickness...
                if (!UseConductivityMode && _thermalResistance > 0 && !_isRecalculating)
                {
                    // Throwing an exception prevents the UI from updating
                    throw new ArgumentException("Cannot change thickness when specific Thermal Resistance is set. Switch to Conductivity Mode first.");
                }
                // This point is reached during a recalculation too, where the thickness guard
                // above is skipped.
                _thickness = value;
                OnPropertyChanged();
                if (!_isRecalculating)
                {
                    RecalculateThermalValues("Thickness");
                }
            }
        }

        /// <summary>
        /// Width and Height feed only the bridge portion, and only for a bridged layer without a
        /// manual percentage.
        /// </summary>
        public double Width
        {
            get { return _width; }
            set
            {
                if (Math.Abs(value - _width) < 0.001) return;
                _width = value;
                OnPropertyChanged();
                if (!_isRecalculating)
                {
                    RecalculateThermalValues("Width");
                }
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                if (Math.Abs(value - _height) < 0.001) return;
                _height = value;
                OnPropertyChanged();
                if (!_isRecalculating)
                {
                    RecalculateThermalValues("Height");
                }
            }
        }


        /// <summary>
        /// Area is stored as given; nothing here derives it from Width and Height.
        /// </summary>
        public double Area { get; set; }
        /// <summary>
        /// This is the unbridged fraction; a BridgePortion of 0.12 gives 0.88.
        /// </summary>
        public double Facade => 1 - BridgePortion;

        public double Centres { get; set; }
        public bool IgnoreBridge { get; set; }
        public double AirGap { get; set; }
        public double AirGapThermalResistance { get; set; }
        public double HeatFlow { get; set; }

        private string _bridgeName = string.Empty;
        public string BridgeName
        {
            get { return _bridgeName; }
            set
            {
                if (value == _bridgeName) return;
                _bridgeName = value;
                OnPropertyChanged();
            }
        }

        private double _bridgeWidth;
        public double BridgeWidth
        {
            get { return _bridgeWidth; }
            set
            {
                // This uses exact equality rather than a tolerance, so any change triggers a
                // bridge-portion recalculation.
                if (value.Equals(_bridgeWidth)) return;
                _bridgeWidth = value;
                OnPropertyChanged();
                if (!_isRecalculating)
                {
                    RecalculateThermalValues("BridgeWidth");
                }
            }
        }

        private double _bridgeConductivity;
        public double BridgeConductivity
        {
            get { return _bridgeConductivity; }
            set
            {
                // A change recomputes BridgeResistance when the layer is bridged and Thickness is
                // positive.
                if (value.Equals(_bridgeConductivity)) return;
                _bridgeConductivity = value;
                OnPropertyChanged();
                if (!_isRecalculating)
                {
                    RecalculateThermalValues("BridgeConductivity");
                }
            }
        }

        private double _bridgeResistance;
        /// <summary>
        /// This has no recalculation of its own; RecalculateThermalValues writes it from Thickness
        /// and BridgeConductivity.
        /// </summary>
        public double BridgeResistance
        {
            get { return _bridgeResistance; }
            set
            {
                if (value.Equals(_bridgeResistance)) return;
                _bridgeResistance = value;
                OnPropertyChanged();
            }
        }

        private double _bridgePortion;
        /// <summary>
        /// The stored value is always a fraction from 0 to 1. Inputs above 1 and up to 100 are read
        /// as percentages, so 12 becomes 0.12. Inputs above 100 become 1 and negatives become 0.
        /// Exactly 1 stays 1, and 1.5 becomes 0.015.
        /// </summary>
        public double BridgePortion
        {
            get { return _bridgePortion; }
            set
            {
                double newVal = value;
                if (newVal > 1 && newVal <= 100) newVal = newVal / 100;
                else if (newVal > 100) newVal = 1;
                if (newVal < 0) newVal = 0;
                // The comparison happens after normalising, so setting 12 and then 0.12 raises
                // only one notification.
                if (newVal.Equals(_bridgePortion)) return;
                _bridgePortion = newVal;
                OnPropertyChanged();
            }
        }

        private double _bridgeThickness;
        public double BridgeThickness
        {
            get { return _bridgeThickness; }
            set
            {
                if (value.Equals(_bridgeThickness)) return;
                _bridgeThickness = value;
                OnPropertyChanged();
            }
        }

        public bool BridgeIsStud { get; set; }

        /// <summary>
        /// When true, RecalculateThermalValues leaves BridgePortion as the user entered it.
        /// </summary>
        private bool _useManualBridgingPercent;
        public bool UseManualBridgingPercent
        {
            get { return _useManualBridgingPercent; }
            set
            {
                if (value == _useManualBridgingPercent) return;
                _useManualBridgingPercent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// RLower is written by Calculate_rLower; the values from here down are only stored in this
        /// class.
        /// </summary>
        public double RUpper { get; set; }
        public double RLower { get; set; }
        public double CorrectionAirGap { get; set; }
        public string RecalculateTR { get; set; } = string.Empty;
        public short AGCorrectionLevel { get; set; }
        public double AGDeltaU { get; set; }
        public bool IncludeAG { get; set; }
        public bool OneDimension { get; set; }
        public string SlightlyAirSpace { get; set; } = string.Empty;
        public double EmissivityValue { get; set; }
        public double OpeningLength { get; set; }

        /// <summary>
        /// Parallel-path lower bound: combines the unbridged and bridged paths by area-weighted
        /// conductance. A ThermalResistance or BridgeResistance of 0 gives an infinite term and
        /// RLower becomes 0 rather than throwing. A layer with no bridge portion has no bridged
        /// path, so its lower bound is its own resistance.
        /// </summary>
        public void Calculate_rLower()
        {
            //(fF +fWB )/ rlower = fF / R + fWB / RCFw
            RLower = 1 / (Facade / ThermalResistance + (BridgePortion > 0 ? BridgePortion / BridgeResistance : 0));
        }

        /// <summary>
        /// The setter has no equality check, so every assignment notifies and recalculates. Only
        /// "Vertical" is treated specially; any other string, including the default, uses the
        /// horizontal coefficient.
        /// </summary>
        private string _airOrientation = "Horizontal";
        public string AirOrientation
        {
            get => _airOrientation;
            set
            {
                _airOrientation = value;
                OnPropertyChanged();
                if (!_isRecalculating) RecalculateThermalValues("AirLayer");
            }
        }

        private string _airVentilation = "Unventilated";
        /// <summary>
        /// Only "Unventilated" and "Slightly Ventilated" are recognised; any other value gives the
        /// cavity zero resistance.
        /// </summary>
        public string AirVentilation
        {
            get => _airVentilation;
            set
            {
                _airVentilation = value;
                OnPropertyChanged();
                if (!_isRecalculating) RecalculateThermalValues("AirLayer");
            }
        }

        /// <summary>
        /// The emissivities are used only for air layers; a value of zero or below is replaced by
        /// 0.9 in the calculation.
        /// </summary>
        private double _emissivity1 = 0.90;
        public double Emissivity1
        {
            get => _emissivity1;
            set
            {
                _emissivity1 = value;
                OnPropertyChanged();
                if (!_isRecalculating) RecalculateThermalValues("AirLayer");
            }
        }

        private double _emissivity2 = 0.90;
        public double Emissivity2
        {
            get => _emissivity2;
            set
            {
                _emissivity2 = value;
                OnPropertyChanged();
                if (!_isRecalculating) RecalculateThermalValues("AirLayer");
            }
        }

        /// <summary>
        /// Toggling the mode recalculates at once. Switching to conductivity mode re-derives
        /// resistance, and switching to resistance mode re-derives conductivity.
        /// </summary>
        public bool UseConductivityMode
        {
            get { return _useConductivityMode; }
            set
            {
                if (value == _useConductivityMode) return;
                _useConductivityMode = value;
                OnPropertyChanged();

                // When the mode is toggled, RE-RUN the calculation to lock the other field!
                RecalculateThermalValues("");
            }
        }

        /// <summary>
        /// While true, derived writes inside RecalculateThermalValues do not trigger nested
        /// recalculations, and the Thickness guard is bypassed.
        /// </summary>
        private bool _isRecalculating = false;

        /// <summary>
        /// Which branches run depends only on IsBridged, IsAirLayer and UseConductivityMode. The
        /// bridge step runs first and does not return. The air branch returns before the standard
        /// branch, so mode has no effect on air layers.
        /// </summary>
        private void RecalculateThermalValues(string source = "")
        {
            // The guard is checked here as well as in the setters, because the UseConductivityMode
            // setter calls this method without checking the flag.
            if (_isRecalculating) return;
            _isRecalculating = true;

            // The finally block clears the flag on the early returns in the air branch and if a
            // setter throws.
            try
            {
                if (IsBridged)
                {
                    // Calculate bridge resistance from thickness and conductivity
                    if (BridgeConductivity > 0 && Thickness > 0)
                    {
                        // Bridge resistance = thickness / conductivity
                        BridgeResistance = (Thickness / 1000.0) / BridgeConductivity;
                    }

                    // Recalculate bridging percentage from Width + BridgeWidth
                    if (!UseManualBridgingPercent && Width > 0 && Height > 0 && BridgeWidth > 0)
                    {
                        // Width 600, Height 1200 and BridgeWidth 50 give total 650×1250 = 812500
                        // and pane 720000, so the portion is 92500/812500 ≈ 0.1138. With both
                        // sizes positive the result always lies between 0 and 1, so
                        // BridgePortion's percentage rule never applies.
                        double totalArea = (Width + BridgeWidth) * (Height + BridgeWidth); // Outer boundary including studs
                        double paneArea = Width * Height; // Inner glass area

                        if (totalArea > 0)
                        {
                            BridgePortion = (totalArea - paneArea) / totalArea;
                        }
                    }
                }
                if (IsAirLayer)
                {
                    // A zero-thickness cavity gets zero resistance and conductivity; the finally
                    // block still clears the flag.
                    if (Thickness <= 0)
                    {
                        ThermalResistance = 0.0;
                        ThermalConductivity = 0.0;
                        return;
                    }

                    // Air layer thermal resistance based on EN ISO 6946 for enclosed cavities

                    double t_m = Thickness / 1000.0; // Convert mm to meters

                    // Step 1: Surface emissivities
                    double e_user1 = Emissivity1 > 0 ? Emissivity1 : 0.9;
                    // With both emissivities at 0.9, the radiative coefficient below is
                    // 5.1/(1/0.9+1/0.9−1) ≈ 4.173.
                    double e_user2 = Emissivity2 > 0 ? Emissivity2 : 0.9;

                    // Radiative coefficient from the two surfaces
                    double h_rad = 1.0 / (1.0 / e_user1 + 1.0 / e_user2 - 1.0) * 5.1;

                    // Step 2: Convective coefficient from orientation
                    double h_conv;
                    // The 0.025/t term wins for thin cavities: below 20 mm for vertical and below
                    // about 12.8 mm otherwise.
                    if (AirOrientation == "Vertical")
                    {
                        h_conv = Math.Max(1.25, 0.025 / t_m);
                    }
                    else
                    {
                        h_conv = Math.Max(1.95, 0.025 / t_m);
                    }

                    // A 25 mm vertical cavity with default emissivities gives 1/(1.25+4.173) ≈
                    // 0.184.
                    double R_air_initial = 1.0 / (h_conv + h_rad);

                    // Step 3: Apply ventilation
                    if (AirVentilation == "Unventilated")
                    {
                        // The result is rounded to three decimals, and the write does not
                        // recalculate because the flag is set.
                        ThermalResistance = Math.Round(R_air_initial, 3);
                    }
                    else if (AirVentilation == "Slightly Ventilated")
                    {
                        // Slightly ventilated cavity: half the unventilated resistance
                        ThermalResistance = Math.Round(R_air_initial / 2.0, 3);
                    }
                    else // "Strongly Ventilated" or any other value
                    {
                        // Any other ventilation string, including "Strongly Ventilated", gives
                        // zero resistance.
                        ThermalResistance = 0.0;
                    }

                    // Calculate effective conductivity from resistance
                    // λ = (thickness in meters) / R
                    if (ThermalResistance > 0)
                    {
                        // This gives an equivalent conductivity; 0.025 m over 0.184 gives 0.1359.
                        ThermalConductivity = Math.Round(t_m / ThermalResistance, 4);
                    }
                    else
                    {
                        ThermalConductivity = 0.0;
                    }

                    // Returning here skips the conductivity/resistance conversion below.
                    return;
                }

                // Standard layer calculation
                if (UseConductivityMode)
                {
                    // --- MODE 1: CONDUCTIVITY LOCKED ---

                    // Priority: If user edits Conductivity, thickness, or resistance, Conductivity rules!
                    if (Thickness > 0 && ThermalConductivity > 0)
                    {
                        // A 100 mm layer with conductivity 0.04 gives R = 0.1/0.04 = 2.5.
                        ThermalResistance = (Thickness / 1000.0) / ThermalConductivity;
                    }
                    else if (ThermalConductivity <= 0 && Thickness > 0)
                    {
                        // A zero thickness has no conductivity to derive R from, so a surface
                        // layer given by its resistance keeps it.
                        ThermalResistance = 0.0;
                    }
                }
                else
                {
                    // --- MODE 3: RESISTANCE LOCKED ---
                    // Only runs if Mode is NOT Conductivity

                    // Only adjust conductivity when absolutely necessary
                    if (Thickness > 0 && ThermalResistance > 0)
                    {
                        // A 100 mm layer with R 2.5 gives 0.04. With zero thickness or zero
                        // resistance, conductivity keeps its previous value.
                        ThermalConductivity = (Thickness / 1000.0) / ThermalResistance;
                    }
                }
            }
            finally
            {
                // Clearing the flag here lets the next user edit recalculate again.
                _isRecalculating = false;
            }
        }

    }
}
