/*
 * Computes a floor's U-value for the chosen FloorTypes case by adding ground, ventilation,
 * joist-bridging, fixing and edge-insulation terms to the layer resistances that BaseCalculation
 * supplies. Most input properties store their value and then call CalculationUValue. That method
 * sets _isCalculating while it runs, so the property writes it makes itself (Uf, Ug, Rse,
 * DeltaStud, the fixing values) do not start a nested pass. The ground path runs through
 * CharacteristicDimension, CalculateUg and CalculateVentilationUx, and the floor deck is combined
 * with that path in series as 1/(1/Ufloor + 1/(Ug + Ux)). The edge-insulation and fixing
 * corrections are stored in EdgeOverall and DeltaUFixing and added afterwards. A pass that
 * finishes without an early return raises change notifications for UValue and its two rounded
 * views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace UValueCalculator.Classes
{
    /// <summary>
    /// Holds every floor input as a notifying property. UValue and the resistances RUpper, RLower
    /// and TotalThermalResistance come from BaseCalculation, whose CalculationUValue is run inside
    /// each floor pass before the switch on FloorType.
    /// </summary>
    public class UFloor : BaseCalculation, INotifyPropertyChanged
    {
        public string Name { get; set; } = "Floor";

        public string Type { get; set; }
        private double _exposedPerimeter;
        private double _floorArea;
        private double _wallThickness;
        private double _lambdaGround;
        /// <summary>
        /// Until they are set, InternalTemp and ExternalTemp report these defaults of 18 and 6;
        /// changing either one reruns the calculation.
        /// </summary>
        private double _InternalTemp = 18;
        private double _ExternalTemp = 6;
        private FloorTypes _floorType;
        private double _DeltaUFixing;
        private double _NumFixing;
        private double _CrossSectionFixing;
        private double _lambdaFixing;
        private int _NumLayer;
        /// <summary>
        /// Starts at 1 so that the FixingLayer &gt; 0 check in CalculateFixingDeltaU passes without
        /// user input. The ΔU formula itself uses NumLayer, not this value.
        /// </summary>
        private int _fixingLayer = 1;
        private bool _DisplayTemp;
        private bool _DisplayParameter;
        private double _deltaStud;
        private double _UnderFloor_Rg;
        private double _UnderFloor_FH;
        private double _UnderFloor_FD;
        private double _UnderFloor_UValue;
        /// <summary>
        /// These three defaults feed the ventilation term 1450·m·v·fw/B′: 1450 × 0.0015 × 5 × 0.05
        /// = 0.54375, divided by B′, so about 0.109 W/m²K when B′ is 5 m.
        /// </summary>
        private double _UnderFloor_v = 5;
        private double _UnderFloor_fw = 0.05;
        private double _UnderFloor_m = 0.0015;
        private double _EdgeInsulation_Horizontal_depth;
        private double _EdgeInsulation_Horizontal_DN;
        private double _EdgeInsulation_Horizontal_Lambda;
        private double _EdgeInsulation_Lambda;
        private double _EdgeOverall;
        private double _EdgeInsulation_Vertical_depth;
        private double _EdgeInsulation_Vertical_DN;
        private double _EdgeInsulation_Vertical_Lambda;
        private double _OffGroundJoistSpacing;
        private double _OffGroundJoistDepth;
        private bool _OffGroundJoistFlange50;
        private bool _OffGroundJoistFlange80;
        private double _FloorDeckDetailTranmittance;
        private double _FloorDeckDetailResistance;
        private string _FloorDeckDetailFloorType = string.Empty;
        private bool _FloorDeckDetailSurfaceResistance;
        /// <summary>
        /// Surface resistance in m²K/W, added in series by FloorDeckDetailTranmittanceWithSurfaces
        /// and also summed in CalculateWeightedResistance.
        /// </summary>
        private const double SurfaceResistanceImperial = 0.97;


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments; setters that also update a sibling property pass nameof for it.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the old one under the default
        /// comparer, so writing the same value again causes no notification.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        /// <summary>
        /// The selected type picks which branch of CalculationUValue runs. This setter recalculates
        /// without checking _isCalculating, because CalculationUValue guards itself against
        /// re-entry.
        /// </summary>
        public FloorTypes FloorType
        {
            set
            {
                if (_floorType != value)
                {
                    _floorType = value;
                    OnPropertyChanged();
                    CalculationUValue();
                }
            }
            get => _floorType;
        }
        /// <summary>
        /// Fixing inputs refresh DeltaUFixing before recalculating. The _isCalculating check skips
        /// both steps when the value is written during a calculation pass.
        /// </summary>
        public double LambdaFixing
        {
            set
            {
                if (value.Equals(_lambdaFixing)) return;
                _lambdaFixing = value;
                if (!_isCalculating)
                {
                    CalculateFixingDeltaU();
                    CalculationUValue();
                }
                OnPropertyChanged();
            }
            get => _lambdaFixing;
        }

        /// <summary>
        /// Written by CalculateFixingDeltaU and by the steel-joist branch. It only raises a
        /// notification and never recalculates, so assigning it inside CalculationUValue cannot
        /// re-enter the calculation.
        /// </summary>
        public double DeltaUFixing
        {
            set
            {
                if (value.Equals(_DeltaUFixing)) return;
                _DeltaUFixing = value;
                OnPropertyChanged();
            }
            get => _DeltaUFixing;
        }

        /// <summary>
        /// Index into Elements of the layer whose thickness CalculateFixingDeltaU divides by. An
        /// out-of-range index gives a zero fixing correction instead of an exception.
        /// </summary>
        public int NumLayer
        {
            set
            {
                if (value.Equals(_NumLayer)) return;
                _NumLayer = value;
                if (!_isCalculating)
                {
                    CalculationUValue();
                }
                OnPropertyChanged();
            }
            get => _NumLayer;
        }
        public double NumFixing
        {
            set
            {
                if (value.Equals(_NumFixing)) return;
                _NumFixing = value;
                if (!_isCalculating)
                {
                    CalculateFixingDeltaU();
                    CalculationUValue();
                }
                OnPropertyChanged();
            }

            get => _NumFixing;
        }
        public double CrossSectionFixing
        {
            set
            {
                if (value.Equals(_CrossSectionFixing)) return;
                _CrossSectionFixing = value;
                if (!_isCalculating)
                {
                    CalculateFixingDeltaU();
                    CalculationUValue();
                }
                OnPropertyChanged();
            }

            get => _CrossSectionFixing;
        }

        /// <summary>
        /// Read-only rounded views for display. CalculationUValue raises their notifications
        /// itself, since they have no setter of their own.
        /// </summary>
        public double UValueRounded => Math.Round(UValue, 2);
        public double UValueRounded4 => Math.Round(UValue, 4);

        public int FixingLayer
        {
            set
            {
                if (value.Equals(_fixingLayer)) return;
                _fixingLayer = value;
                if (!_isCalculating)
                {
                    CalculateFixingDeltaU();
                    CalculationUValue();
                }
                OnPropertyChanged();
            }

            get => _fixingLayer;
        }
        public double ExternalTemp
        {
            set
            {
                if (value.Equals(_ExternalTemp)) return;
                _ExternalTemp = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _ExternalTemp;
        }
        public double InternalTemp
        {
            set
            {
                if (value.Equals(_InternalTemp)) return;
                _InternalTemp = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _InternalTemp;
        }
        public bool DisplayTemp
        {
            set
            {
                if (value.Equals(_DisplayTemp)) return;
                _DisplayTemp = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _DisplayTemp;
        }
        public bool DisplayParameter
        {
            set
            {
                if (value.Equals(_DisplayParameter)) return;
                _DisplayParameter = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _DisplayParameter;
        }
        /// <summary>
        /// Stores the value as given (CalculateStudU passes six decimals) but reads back rounded to
        /// four. So the weighted resistance in the insulation-between branch uses the four-decimal
        /// fraction.
        /// </summary>
        public double DeltaStud
        {
            set
            {
                SetField(ref _deltaStud, value);
            }
            get => Math.Round(_deltaStud, 4);
        }

        /// <summary>
        /// Added to 0.17 and Rse inside CalculateUg's equivalent thickness dt. The under-floor
        /// inputs that follow feed CalculateVentilationUx and Calculate_UnderFloor.
        /// </summary>
        public double UnderFloor_Rg
        {
            set
            {
                if (value.Equals(_UnderFloor_Rg)) return;
                _UnderFloor_Rg = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _UnderFloor_Rg;
        }

        public double UnderFloor_v
        {
            set
            {
                if (value.Equals(_UnderFloor_v)) return;
                _UnderFloor_v = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _UnderFloor_v;
        }

        public double UnderFloor_fw
        {
            set
            {
                if (value.Equals(_UnderFloor_fw)) return;
                _UnderFloor_fw = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _UnderFloor_fw;
        }

        public double UnderFloor_m
        {
            set
            {
                if (value.Equals(_UnderFloor_m)) return;
                _UnderFloor_m = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _UnderFloor_m;
        }
        public double UnderFloor_FH
        {
            set
            {
                if (value.Equals(_UnderFloor_FH)) return;
                _UnderFloor_FH = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _UnderFloor_FH;
        }
        public double UnderFloor_FD
        {
            set
            {
                if (value.Equals(_UnderFloor_FD)) return;
                _UnderFloor_FD = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _UnderFloor_FD;
        }

        public double EdgeInsulation_Lambda
        {
            set
            {
                if (value.Equals(_EdgeInsulation_Lambda)) return;
                _EdgeInsulation_Lambda = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _EdgeInsulation_Lambda;
        }
        /// <summary>
        /// Serves both as an input and as the store for Calculate_EdgeInsulationCorrection's
        /// result. During a pass the recalculation this setter calls returns at once because of the
        /// re-entry guard.
        /// </summary>
        public double EdgeOverall
        {
            set
            {
                if (value.Equals(_EdgeOverall)) return;
                _EdgeOverall = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _EdgeOverall;
        }

        public double UnderFloor_UValue
        {
            set
            {
                if (value.Equals(_UnderFloor_UValue)) return;
                _UnderFloor_UValue = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _UnderFloor_UValue;
        }

        /// <summary>
        /// Each edge-insulation input recomputes EdgeOverall before the recalculation. Depth and
        /// thickness are entered in millimetres and converted to metres inside the correction.
        /// </summary>
        public double EdgeInsulation_Horizontal_depth
        {
            set
            {
                if (value.Equals(_EdgeInsulation_Horizontal_depth)) return;
                _EdgeInsulation_Horizontal_depth = value;
                Calculate_EdgeInsulationCorrection();
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _EdgeInsulation_Horizontal_depth;
        }
        public double EdgeInsulation_Horizontal_DN
        {
            set
            {
                if (value.Equals(_EdgeInsulation_Horizontal_DN)) return;
                _EdgeInsulation_Horizontal_DN = value;
                Calculate_EdgeInsulationCorrection();
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _EdgeInsulation_Horizontal_DN;
        }
        public double EdgeInsulation_Horizontal_Lambda
        {
            set
            {
                if (value.Equals(_EdgeInsulation_Horizontal_Lambda)) return;
                _EdgeInsulation_Horizontal_Lambda = value;
                Calculate_EdgeInsulationCorrection();
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _EdgeInsulation_Horizontal_Lambda;
        }
        public double EdgeInsulation_Vertical_Lambda
        {
            set
            {
                if (value.Equals(_EdgeInsulation_Vertical_Lambda)) return;
                _EdgeInsulation_Vertical_Lambda = value;
                Calculate_EdgeInsulationCorrection();
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _EdgeInsulation_Vertical_Lambda;
        }
        public double EdgeInsulation_Vertical_depth
        {
            set
            {
                if (value.Equals(_EdgeInsulation_Vertical_depth)) return;
                _EdgeInsulation_Vertical_depth = value;
                Calculate_EdgeInsulationCorrection();
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _EdgeInsulation_Vertical_depth;
        }
        public double EdgeInsulation_Vertical_DN
        {
            set
            {
                if (value.Equals(_EdgeInsulation_Vertical_DN)) return;
                _EdgeInsulation_Vertical_DN = value;
                Calculate_EdgeInsulationCorrection();
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _EdgeInsulation_Vertical_DN;
        }
        /// <summary>
        /// Setting either flange flag true clears the other and notifies it, so at most one is
        /// true; setting one false leaves the other as it is. CalculateStudU tests only
        /// OffGroundJoistFlange50, so the 80 flag and the all-false state both get its 0.24
        /// constant.
        /// </summary>
        public bool OffGroundJoistFlange80
        {
            set
            {
                if (value.Equals(_OffGroundJoistFlange80)) return;
                _OffGroundJoistFlange80 = value;
                if (_OffGroundJoistFlange80)
                {
                    _OffGroundJoistFlange50 = false;
                    OnPropertyChanged(nameof(OffGroundJoistFlange50));
                }
                if (!_isCalculating)
                {
                    CalculationUValue();
                }
                OnPropertyChanged();
            }
            get => _OffGroundJoistFlange80;
        }

        public bool OffGroundJoistFlange50
        {
            set
            {
                if (value.Equals(_OffGroundJoistFlange50)) return;
                _OffGroundJoistFlange50 = value;
                if (_OffGroundJoistFlange50)
                {
                    _OffGroundJoistFlange80 = false;
                    OnPropertyChanged(nameof(OffGroundJoistFlange80));
                }
                if (!_isCalculating)
                {
                    CalculationUValue();
                }
                OnPropertyChanged();
            }
            get => _OffGroundJoistFlange50;
        }
        /// <summary>
        /// Joist depth and spacing are in millimetres and feed CalculateStudU. A value of zero or
        /// below makes that method return early, leaving DeltaStud at the 0 set at the start of
        /// CalculationUValue.
        /// </summary>
        public double OffGroundJoistDepth
        {
            set
            {
                if (value.Equals(_OffGroundJoistDepth)) return;
                _OffGroundJoistDepth = value;
                if (!_isCalculating)
                {
                    CalculationUValue();
                }
                OnPropertyChanged();
            }
            get => _OffGroundJoistDepth;
        }
        public double OffGroundJoistSpacing
        {
            set
            {
                if (value.Equals(_OffGroundJoistSpacing)) return;
                _OffGroundJoistSpacing = value;
                if (!_isCalculating)
                {
                    CalculationUValue();
                }
                OnPropertyChanged();
            }
            get => _OffGroundJoistSpacing;
        }

        /// <summary>
        /// Notifies the two values derived from it before recalculating. The floor-deck branch of
        /// CalculationUValue uses this bare value, not the surface-adjusted one.
        /// </summary>
        public double FloorDeckDetailTranmittance
        {
            set
            {
                if (value.Equals(_FloorDeckDetailTranmittance)) return;
                _FloorDeckDetailTranmittance = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FloorDeckDetailTranmittanceWithSurfaces));
                OnPropertyChanged(nameof(FloorDeckDetailResistance));
                CalculationUValue();
            }
            get => _FloorDeckDetailTranmittance;
        }

        /// <summary>
        /// Only the displayed FloorDeckDetailTranmittanceWithSurfaces depends on this flag, so the
        /// setter raises notifications without recalculating UValue.
        /// </summary>
        public bool FloorDeckDetailSurfaceResistance
        {
            set
            {
                if (value.Equals(_FloorDeckDetailSurfaceResistance)) return;
                _FloorDeckDetailSurfaceResistance = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FloorDeckDetailTranmittanceWithSurfaces));
            }
            get => _FloorDeckDetailSurfaceResistance;

        }

        /// <summary>
        /// Example: a bare 1.0 W/m²K with the flag set gives 1/(1 + 0.97) ≈ 0.508.
        /// </summary>
        public double FloorDeckDetailTranmittanceWithSurfaces
        {
            get
            {
                return FloorDeckDetailSurfaceResistance ?
                    AddSurfaceResistances(FloorDeckDetailTranmittance, SurfaceResistanceImperial)
                    : FloorDeckDetailTranmittance;
            }
        }

        public double FloorDeckDetailResistance
        {
            // Uses double division, so a zero transmittance yields positive infinity instead of
            // throwing.
            get => 1 / FloorDeckDetailTranmittance;
        }

        /// <summary>
        /// Converts to resistance, adds the surface resistance in series and converts back. A uBare
        /// of 0 makes rBare infinite and the result 0.
        /// </summary>
        private double AddSurfaceResistances(double uBare, double rSurface)
        {
            double rBare = 1 / uBare;
            double rBuilt = rBare + rSurface;
            return 1 / rBuilt;
        }


        public string FloorDeckDetailFloorType
        {
            set
            {
                if (value == _FloorDeckDetailFloorType) return;
                _FloorDeckDetailFloorType = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _FloorDeckDetailFloorType;
        }

        /// <summary>
        /// Assigning LambdaGround from the lookup runs that setter's own recalculation, and then
        /// this setter runs another. For "User Defined" the lookup returns the stored
        /// _lambdaGround, so the user's value is kept.
        /// </summary>
        public string GroundType
        {
            set
            {
                if (value == _groundType) return;
                _groundType = value;
                LambdaGround = GroundThermalConductivity();
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _groundType;
        }

        public double ExposedPerimeter
        {
            set
            {
                if (value.Equals(_exposedPerimeter)) return;
                _exposedPerimeter = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _exposedPerimeter;
        }

        public double FloorArea
        {
            set
            {
                if (value.Equals(_floorArea)) return;
                _floorArea = value;
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _floorArea;
        }

        public double WallThickness
        {
            set
            {
                if (value.Equals(_wallThickness)) return;
                _wallThickness = value;
                if (!_isCalculating)
                {
                    CalculationUValue();
                }
                OnPropertyChanged();
            }
            get => _wallThickness;
        }

        /// <summary>
        /// CalculateUg reads this property, while the slab and edge formulas call
        /// GroundThermalConductivity instead. The two agree after a GroundType change, but they
        /// differ if this property is written directly while a named ground type is selected.
        /// </summary>
        public double LambdaGround
        {
            set
            {
                if (value.Equals(_lambdaGround)) return;
                _lambdaGround = value;
                if (!_isCalculating)
                {
                    CalculationUValue();
                }
                OnPropertyChanged();
            }
            get => _lambdaGround;
        }

        /// <summary>
        /// The steel-joist in-situ branches set this to 0.04 during a pass, and the _isCalculating
        /// check keeps that write from recalculating.
        /// </summary>
        public double Rse
        {
            set
            {
                if (value.Equals(_rse)) return;
                _rse = value;
                if (!_isCalculating)
                {
                    CalculationUValue();
                }
                OnPropertyChanged();
            }
            get => _rse;
        }

        /// <summary>
        /// Uf, Ug and Ux have private setters that are written inside CalculationUValue. The
        /// recalculation they call returns immediately there, because _isCalculating is already
        /// set.
        /// </summary>
        public double Uf
        {
            private set
            {
                if (value.Equals(_uf)) return;
                _uf = value;
                // Trigger recalculation when Uf changes
                CalculationUValue();  // Ensure dependent properties are recalculated
                OnPropertyChanged();
            }
            get => _uf;
        }

        public double Ug
        {
            private set
            {
                if (value.Equals(_ug)) return;
                _ug = value;
                // Trigger recalculation when Ug changes
                CalculationUValue();  // Ensure dependent properties are recalculated
                OnPropertyChanged();
            }
            get => _ug;
        }


        public double Ux
        {
            private set
            {
                if (value.Equals(_ux)) return;
                _ux = value;
                // Trigger recalculation when Ux changes
                CalculationUValue();  // Ensure dependent properties are recalculated
                OnPropertyChanged();
            }
            get => _ux;
        }


        private bool _suspenedSteelJoistHeldOff;

        /// <summary>
        /// Held off and held on are kept mutually exclusive in the same way as the flange flags.
        /// The steel-joist branches treat held off as the solid case, and anything else, including
        /// both false, as the in-situ case with ground and ventilation terms.
        /// </summary>
        public bool SuspenedSteelJoistHeldOFF
        {
            set
            {
                if (value.Equals(_suspenedSteelJoistHeldOff)) return;
                _suspenedSteelJoistHeldOff = value;
                if (_suspenedSteelJoistHeldOff)
                {
                    _suspenedSteelJoistHeldOn = false;
                    OnPropertyChanged(nameof(SuspenedSteelJoistHeldOn));
                }
                CalculationUValue();
                OnPropertyChanged();
            }
            get => _suspenedSteelJoistHeldOff;
        }

        private bool _suspenedSteelJoistHeldOn;
        public bool SuspenedSteelJoistHeldOn
        {
            get => _suspenedSteelJoistHeldOn;
            set
            {
                if (value.Equals(_suspenedSteelJoistHeldOn)) return;
                _suspenedSteelJoistHeldOn = value;
                if (_suspenedSteelJoistHeldOn)
                {
                    _suspenedSteelJoistHeldOff = false;
                    OnPropertyChanged(nameof(SuspenedSteelJoistHeldOFF));
                }
                CalculationUValue();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only inside CalculationUValue's try block. The finally resets it even when a branch
        /// returns early.
        /// </summary>
        bool _isCalculating;

        private double _totalHeatCapacity;

        private double _uValue;

        public double TotalHeatCapacity
        {
            get => _totalHeatCapacity;
            set
            {
                SetField(ref _totalHeatCapacity, value);
            }
        }

        /// <summary>
        /// Sums areal heat capacity, thickness in metres × Density × HeatFlow/1000, walking the
        /// layers from the first element. Layers with conductivity ≤ 0.08 or a nonzero AirGap are
        /// skipped but still count their thickness. The walk stops once 100 mm of counted thickness
        /// is reached or half the total thickness is passed.
        /// </summary>
        public void CalculateTotalHeatCapacity()
        {
            // Each += below goes through SetField, so listeners see intermediate totals while the
            // loop runs.
            TotalHeatCapacity = 0;
            double removedThickness = 0;
            bool hasLimited80Kjm2 = false;

            if (Elements == null)
                return;


            // Total thickness of all non-null elements, used for the half-thickness stop.
            var totalThickness = Elements.Where(e => e != null).Sum(e => e.Thickness);
            foreach (var element in Elements)
            {
                if (element == null) continue;

                if (hasLimited80Kjm2) break;

                // Insulating or air-gap layers add to removedThickness, so they use up part of the
                // 100 mm budget without adding heat capacity.
                if (element.ThermalConductivity <= 0.08 || element.AirGap != 0)
                {
                    removedThickness += element.Thickness;
                    continue;
                }

                double considered = element.Thickness;

                // Example: after a skipped 25 mm insulation layer, a 100 mm layer with Density
                // 2000 and HeatFlow 1000 is clipped to 75 mm. That gives 0.075 × 2000 × 1.0 = 150,
                // and the flag ends the walk.
                double remaining = 100 - removedThickness;
                if (remaining <= 0) break;
                if (considered > remaining)
                {
                    considered = remaining;
                    hasLimited80Kjm2 = true;
                }

                double heatCapacity = (considered / 1000.0) * element.Density * (element.HeatFlow / 1000.0);
                TotalHeatCapacity += heatCapacity;
                removedThickness += considered;

                if (removedThickness >= totalThickness / 2)
                {
                    hasLimited80Kjm2 = true;
                }
            }

            // Above 80, the total is replaced by a value from the first element whose Description
            // or Name contains "Plasterboard", ignoring case. Without such an element, the summed
            // total stays.
            if (TotalHeatCapacity > 80)
            {
                var plasterBoard = Elements.FirstOrDefault(e => e != null && (
                    (!string.IsNullOrEmpty(e.Description) && e.Description.AsSpan().Contains("Plasterboard".AsSpan(), StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrEmpty(e.Name) && e.Name.AsSpan().Contains("Plasterboard".AsSpan(), StringComparison.OrdinalIgnoreCase))
                ));
                if (plasterBoard != null)
                    TotalHeatCapacity = (plasterBoard.Thickness / 1000) * plasterBoard.Density * (plasterBoard.HeatFlow / 1000) * 9; // est 9% airgap in PB
            }

            // Rounded to one decimal after any replacement.
            TotalHeatCapacity = Math.Round(TotalHeatCapacity, 1);
        }


        /// <summary>
        /// Does nothing when re-entered or when the selected entry has DoCalcNow explicitly false.
        /// A null SelectedUinfo makes that comparison false, so the calculation goes ahead.
        /// </summary>
        public override void CalculationUValue()
        {
            if (_isCalculating) { return; }

            if (CurrentData.Instance.SelectedUinfo?.DoCalcNow == false)
            {
                return;
            }
            try
            {
                // UValue and DeltaStud are cleared before the guard is raised. The heat capacity
                // and the base layer calculation then run before any floor branch reads RUpper,
                // RLower or UValue.
                UValue = 0;
                DeltaStud = 0;
                _isCalculating = true;
                CalculateTotalHeatCapacity();
                base.CalculationUValue();
                double U_floor;
                // B′ = A/(0.5P), or 0 when area or perimeter is not positive. Most branches pass
                // it to CalculateUg and CalculateVentilationUx.
                double B_prime = CharacteristicDimension();
                switch (FloorType)
                {
                    // The exposed floor adds only the fixing correction to the UValue left by the
                    // base calculation.
                    case FloorTypes.ExposedFloor:

                        CalculateFixingDeltaU();
                        UValue += DeltaUFixing;
                        break;
                    // Replaces the base result with the under-floor series value from
                    // CalculateSuspendedFloorUValue, then adds the edge correction, which is zero
                    // or negative.
                    case FloorTypes.OtherGroundFloorType:
                        UValue = CalculateSuspendedFloorUValue();
                        Calculate_EdgeInsulationCorrection();
                        UValue += EdgeOverall;
                        break;
                    case FloorTypes.SuspendedNumericalValueForFloorDeck:
                        // The deck U is given directly and put in series with ground plus
                        // ventilation as 1/(1/Udeck + 1/(Ug + Ux)). Example: Udeck 0.5 and Ug + Ux
                        // 0.87 give 1/(2 + 1.149) ≈ 0.318. The result is added to the base UValue
                        // rather than replacing it.
                        var U_bare = FloorDeckDetailTranmittance;
                        var U_series = CalculateUg(B_prime);
                        var U_vent = CalculateVentilationUx(B_prime);
                        var U_wall = U_series + U_vent;
                        var U_Deck_series = 1 / ((1 / U_bare) + (1 / U_wall));
                        Calculate_EdgeInsulationCorrection();
                        UValue += EdgeOverall + U_Deck_series;
                        break;

                    // The timber deck U is the reciprocal of the mean of RUpper and RLower, then
                    // placed in series with ground plus ventilation. Example: RUpper 4 and RLower
                    // 3 give Uf = 1/3.5 ≈ 0.286.
                    case FloorTypes.SuspendedTimberFloor:
                        double lambda_g = GroundThermalConductivity();
                        double B_prime2 = WallThickness / 1000 + lambda_g * (TotalThermalResistance + Rse);
                        Uf = 1 / ((RUpper + RLower) / 2);
                        var U_ground = CalculateUg(B_prime);
                        U_vent = CalculateVentilationUx(B_prime);
                        U_wall = U_ground + U_vent;
                        U_floor = 1 / ((1 / Uf) + (1 / U_wall));
                        UValue = U_floor;
                        Calculate_EdgeInsulationCorrection();
                        UValue += EdgeOverall;
                        break;

                    case FloorTypes.SuspendedSteelJoistsInsulationAboveOnly:

                        // Cleared before the in-situ hold check, so an early return leaves no
                        // fixing correction behind.
                        DeltaUFixing = 0;

                        if (SuspenedSteelJoistHeldOn) //suspened insitu
                        {
                            // Returning here skips the UValue notifications, leaving UValue at
                            // whatever the base calculation set.
                            if (FloorArea == 0 || ExposedPerimeter == 0) // hold button
                            {
                                return;
                            }
                        }
                        CalculateStudU();

                        CalculateFixingDeltaU();

                        // The joist-level resistance is the mean of RUpper and RLower rounded to
                        // three decimals, and the fixing correction is also rounded to three.
                        var total_r = Math.Round((RUpper + RLower) / 2, 3);

                        double Uj = 1 / total_r;

                        double Ufix = Math.Round(DeltaUFixing, 3);

                        // The solid case adds the fixing correction to 1/Rmean. The in-situ case
                        // instead starts from the UValue left by the base calculation plus the
                        // fixing correction, and puts that in series with ground and ventilation
                        // using Rse 0.04.
                        if (SuspenedSteelJoistHeldOFF)//suspened solid
                        {
                            UValue = Uj + Ufix;
                        }
                        else
                        { // else suspened insitu
                            B_prime = CharacteristicDimension();
                            Rse = 0.04;
                            var Ug = CalculateUg(B_prime);
                            U_vent = CalculateVentilationUx(B_prime);
                            var Ur = UValue + Ufix;
                            U_wall = Ug + U_vent;
                            U_floor = 1 / ((1 / Ur) + (1 / (U_wall)));
                            UValue = U_floor;
                        }



                        break;

                    case FloorTypes.SuspendedSteelJoistsInsulationBetween:
                        U_floor = 0;

                        if (SuspenedSteelJoistHeldOn) //suspened insitu
                        {
                            if (FloorArea == 0 || ExposedPerimeter == 0) // hold button
                            {
                                return;
                            }
                        }
                        CalculateStudU();

                        CalculateFixingDeltaU();
                        // DeltaStud weights RUpper and (1 − DeltaStud) weights RLower. Example: δ
                        // 0.74 with RUpper 4 and RLower 3.5 gives 2.96 + 0.91 = 3.87, so U_floor ≈
                        // 0.258. With DeltaStud left at 0, the result is 1/RLower.
                        double weightedResistance = DeltaStud * RUpper + (1 - DeltaStud) * RLower;
                        U_floor = 1 / weightedResistance;
                        if (SuspenedSteelJoistHeldOFF)//suspened solid
                        {
                            UValue = U_floor + DeltaUFixing;
                        }
                        else
                        { // else suspened insitu
                            // In-situ case: the joist U plus fixings is put in series with ground
                            // plus ventilation, and the edge correction is added afterwards.
                            B_prime = CharacteristicDimension();
                            Rse = 0.04;
                            var Ug = CalculateUg(B_prime);
                            var Ur = U_floor + DeltaUFixing;
                            U_vent = CalculateVentilationUx(B_prime);
                            var overall = Ug + U_vent;

                            var gamma = 1 / ((1 / Ur) + (1 / (overall)));

                            Calculate_EdgeInsulationCorrection();

                            U_floor = gamma + EdgeOverall;
                            UValue = U_floor;
                        }
                        break;


                    // Keeps the UValue from the base calculation, with no ground terms added.
                    case FloorTypes.InternalIntermediateFloor:
                        break;

                    default:


                        // The remaining suspended types (beam and block, concrete beam, precast
                        // planks, composite) share one path chosen by the enum name prefix, so
                        // renaming a member changes which path it takes.
                        if (FloorType.ToString().StartsWith("Suspended"))
                        {
                            Uf = 1 / ((RUpper + RLower) / 2);
                            lambda_g = GroundThermalConductivity();
                            double surfaceResistance = 0.04;
                            if (FloorType == FloorTypes.SuspendedConcreteBeamFloor) surfaceResistance = 0.17;
                            B_prime2 = WallThickness / 1000 + lambda_g * (TotalThermalResistance + surfaceResistance);
                            U_ground = CalculateUg(B_prime);
                            B_prime = CharacteristicDimension();
                            U_vent = CalculateVentilationUx(B_prime);
                            U_wall = U_ground + U_vent;
                            U_floor = 1 / ((1 / Uf) + (1 / U_wall));
                            Calculate_EdgeInsulationCorrection();
                            UValue = U_floor + EdgeOverall;
                        }
                        else
                        {
                            // For a slab, dt = w/1000 + λg(Rf + 0.04), with the wall thickness w
                            // in millimetres.
                            lambda_g = GroundThermalConductivity();
                            B_prime = CharacteristicDimension();
                            B_prime2 = WallThickness / 1000 + lambda_g * (TotalThermalResistance + 0.04);
                            // Example slab: λg 2, wall 300 mm and Rf 2.0 give dt = 0.3 + 2 × 2.04
                            // = 4.38. With B′ 5, dt < B′, so U = 4/(15.708 + 4.38) ×
                            // ln(15.708/4.38 + 1) ≈ 0.199 × 1.523 ≈ 0.303.
                            if (FloorType == FloorTypes.SlabOnGroundFloor)
                            {
                                if (B_prime2 < B_prime)
                                {
                                    U_floor = (2 * lambda_g / (Math.PI * B_prime + B_prime2)) * Math.Log((Math.PI * B_prime / B_prime2) + 1);
                                }
                                else
                                {
                                    U_floor = lambda_g / (0.457 * B_prime + B_prime2);
                                }

                            }
                            else
                            {
                                // Unlike the slab branch, here the switch point is dt < 0.5B′. The
                                // formula uses 0.5B′ inside the log and λg/(0.457dt + B′) in the
                                // well-insulated case.
                                U_floor = B_prime2 < 0.5 * B_prime ? 2 * lambda_g / (Math.PI * B_prime) * Math.Log(1 + 0.5 * B_prime / B_prime2) : lambda_g / (0.457 * B_prime2 + B_prime);
                            }
                            Calculate_EdgeInsulationCorrection();
                            UValue = U_floor + EdgeOverall;
                        }

                        break;
                }
                // Reached only when no branch returned early. The rounded views are raised here
                // because they have no setters.
                OnPropertyChanged(nameof(UValue));
                OnPropertyChanged(nameof(UValueRounded));
                OnPropertyChanged(nameof(UValueRounded4));
            }
            finally
            {
                _isCalculating = false;
            }
        }
        /// <summary>
        /// δ = 0.8·RLower/RUpper + c − 0.2·600/s − 0.04·d/100, where c is 0.32 for the 50 flange
        /// and 0.24 otherwise; it is clamped to 0..1 and stored to six decimals. Example: RUpper 4,
        /// RLower 3.5, spacing 600 and depth 200 with the 50 flange give 0.7 + 0.32 − 0.2 − 0.08 =
        /// 0.74.
        /// </summary>
        private void CalculateStudU()
        {
            if (RUpper <= 0 || RLower <= 0 || OffGroundJoistSpacing <= 0 || OffGroundJoistDepth <= 0) { return; } // if hold true goes back to user defined situation
            double joist_spacing_mm = OffGroundJoistSpacing;    // s
            double joist_depth_mm = OffGroundJoistDepth;        // d
            double deltaStud;

            if (OffGroundJoistFlange50)
            {
                deltaStud = 0.8 * (RLower / RUpper) + 0.32 - 0.2 * (600 / joist_spacing_mm) - 0.04 * (joist_depth_mm / 100);
            }
            else
            {
                deltaStud = 0.8 * (RLower / RUpper) + 0.24 - 0.2 * (600 / joist_spacing_mm) - 0.04 * (joist_depth_mm / 100);
            }

            deltaStud = Math.Max(0, Math.Min(deltaStud, 1));    // ensure 0 ≤ δ ≤ 1
            DeltaStud = Math.Round(deltaStud, 6);

        }


        /// <summary>
        /// Writes the reciprocal of the base class's WeightedAverageResistance straight to UValue.
        /// </summary>
        private void CalculateInternalIntermediateFloorUValue()

        {
            UValue = 1 / WeightedAverageResistance;
        }


        /// <summary>
        /// ΔU = 0.53 · n · λf · Af / d, with Af converted from mm² to m² and d the thickness in
        /// metres of the element at index NumLayer. Example: 4 fixings/m², λf 50 and 12.6 mm² on a
        /// 100 mm layer give 0.53 × 4 × 50 × 0.0000126 / 0.1 ≈ 0.013356.
        /// </summary>
        private void CalculateFixingDeltaU()
        {
            DeltaUFixing = 0; // when deleting items causes issues as the indexes dont match

            if (NumLayer < 0 || NumLayer >= Elements.Count)
                return;

            // Any input at zero or below returns with the correction left at zero.
            if (FixingLayer <= 0 || CrossSectionFixing <= 0 || NumFixing <= 0 || LambdaFixing <= 0)
            {
                return;
            }

            try
            {
                UElement upperLayer = Elements[NumLayer];
                // A zero-thickness layer would divide by zero in the formula, so it returns with
                // ΔU 0.
                if (upperLayer.Thickness <= 0)
                {
                    return;
                }

                double layerThickness = upperLayer.Thickness / 1000; // mm to m

                // A factor of 1.0, so the area is simply converted from mm².
                double fixingDensity = 1.0; // fixing density (pcs/m²)
                double fixingArea = CrossSectionFixing * fixingDensity / 1000000; // mm² to m²
                double fixingCount = NumFixing;   // pcs/m²
                double fixingLambda = LambdaFixing;

                double deltaU = 0.53 * fixingCount * fixingLambda * fixingArea * (1 / layerThickness);
                DeltaUFixing = Math.Round(deltaU, 6);

            }
            catch
            {
                // Any exception while reading the layer also gives zero.
                DeltaUFixing = 0;
            }
        }


        private double CalculateWeightedResistance(double p, double R_bridge, double R_layer)
        {
            double R1 = p / R_bridge + (1 - p) / R_layer;
            double REquivalent = 1 / R1;
            double dd2 = Convert.ToDouble(Elements[1]);
            double R_general = SurfaceResistanceImperial + dd2 + REquivalent + 0.23;
            double R_prime = 1 / R_general;
            return R_prime;
        }

        /// <summary>
        /// The deck U is 1/TotalThermalResistance, and FloorType decides which combination follows;
        /// any other type returns 0. Setting Ug here goes through its private setter, whose
        /// recalculation returns because a pass is already running.
        /// </summary>
        private double CalculateSuspendedFloorUValue()
        {
            double B_prime = CharacteristicDimension();
            Ug = CalculateUg(B_prime);
            double U_floor = 0;
            double U_fl = 1 / TotalThermalResistance;

            if (FloorType == FloorTypes.SuspendedNumericalValueForFloorDeck)
            {
                Calculate_UnderFloor(Ug, U_fl);
                U_floor = FloorDeckDetailTranmittance + UnderFloor_UValue + CalculateVentilationUx(B_prime);
            }
            else
            if (FloorType == FloorTypes.SuspendedSteelJoistsInsulationBetween)
            {
                CalculateFixingDeltaU();
                U_floor += Calculate_UnderFloor(Ug, U_fl);
                U_floor += DeltaUFixing;
            }
            else
            if (FloorType == FloorTypes.OtherGroundFloorType)
            {
                U_floor = Calculate_UnderFloor(Ug, U_fl);
            }
            return U_floor;
        }

        /// <summary>
        /// Uses the same series form as the main branches, with the ventilation term built inline
        /// from its own B′. The Uf parameter is the deck U passed in, not the Uf property.
        /// </summary>
        private double Calculate_UnderFloor(double Ug, double Uf)
        {
            double B_prime = CharacteristicDimension();
            double fh = UnderFloor_FH;
            double m = UnderFloor_m;
            double Uv = (2 * fh * UnderFloor_UValue / B_prime) + (1450 * m * UnderFloor_v * UnderFloor_fw / B_prime);
            double U_wall = Ug + Uv;
            return 1 / ((1 / Uf) + (1 / U_wall));
        }

        /// <summary>
        /// dt = w/1000 + λg(0.17 + Rg + Rse). The thin-insulation formula applies when dt &lt; B′,
        /// otherwise λg/(0.457B′ + dt); a B′ of 0 takes the second form and gives λg/dt. Example:
        /// λg 2, wall 300 mm, Rg 0, Rse 0.04 and B′ 5 give dt 0.72 and U = 4/16.428 × ln(22.817) ≈
        /// 0.2435 × 3.1275 ≈ 0.762.
        /// </summary>
        private double CalculateUg(double B_prime)
        {
            double lambda_g = LambdaGround;
            double B_prime2 = WallThickness / 1000 + lambda_g * (0.17 + UnderFloor_Rg + Rse);
            if (B_prime2 < B_prime)
                return (2 * lambda_g / (Math.PI * B_prime + B_prime2)) * Math.Log((Math.PI * B_prime / B_prime2) + 1);
            return lambda_g / (0.457 * B_prime + B_prime2);
        }

        /// <summary>
        /// Uses the square root of the floor area as the dimension and the same logarithmic form as
        /// CalculateUg, with WallThickness in place of dt.
        /// </summary>
        private double CalculateWallUg()
        {
            double B = Math.Sqrt(FloorArea);
            double lambda_g = GroundThermalConductivity();
            double Ug = (2 * lambda_g) / (Math.PI * B + WallThickness) * Math.Log((Math.PI * B / WallThickness) + 1);
            return Ug;
        }
        /// <summary>
        /// Starts at 0.17 and adds the resistance of each layer that is not marked IsBridged.
        /// </summary>
        private double TotalResistances()
        {
            double resistances = 0.17;
            foreach (UElement floor in Elements)
            {
                if (!floor.IsBridged)
                {
                    resistances += floor.ThermalResistance;
                }
            }
            return resistances;
        }
        /// <summary>
        /// Sum of all layer thicknesses plus WallThickness.
        /// </summary>
        private double TotalEquivalentThickness()
        {
            double thickness = 0;
            foreach (UElement floor in Elements)
            {
                thickness += floor.Thickness;
            }
            thickness += WallThickness;
            return thickness;
        }

        private string _groundType = string.Empty;
        /// <summary>
        /// Fixed conductivities by ground type. An unrecognised or empty name falls back to 2, the
        /// same as "Default".
        /// </summary>
        private double GroundThermalConductivity()
        {
            double groundThermalConductivity;
            switch (GroundType)
            {
                case "Default":
                    groundThermalConductivity = 2;
                    break;
                case "Clay/Silt":
                    groundThermalConductivity = 1.5;
                    break;
                case "Sand/Gravel":
                    groundThermalConductivity = 2;
                    break;
                case "Rock":
                    groundThermalConductivity = 3.5;
                    break;
                case "User Defined":
                    groundThermalConductivity = _lambdaGround;
                    break;
                default:
                    groundThermalConductivity = 2;
                    break;
            }
            return groundThermalConductivity;
        }
        /// <summary>
        /// Example: 100 m² with a 40 m exposed perimeter gives 100/20 = 5 m; a zero or negative
        /// area or perimeter returns 0.
        /// </summary>
        public double CharacteristicDimension()
        {
            double characteristicDimension = 0;
            if (FloorArea > 0 && ExposedPerimeter > 0)
            {
                characteristicDimension = FloorArea / (0.5 * ExposedPerimeter);
            }
            return characteristicDimension;
        }


        /// <summary>
        /// Computes 2·h·Uw/B′ + 1450·m·v·fw/B′, and every caller in this class passes B′ as the
        /// argument. With UnderFloor_FH at 0 and the default inputs, only the second term remains,
        /// 0.54375/B′.
        /// </summary>
        public double CalculateVentilationUx(double perimeter)
        {
            return (2 * (UnderFloor_FH * UnderFloor_UValue / perimeter)) + 1450 * (UnderFloor_m * UnderFloor_v * UnderFloor_fw / perimeter);
        }

        /// <summary>
        /// Calculate U-value
        /// </summary>
        /// <param name="Uw">Ground floor U-value</param>
        /// <param name="Uf">Wall U-value</param>
        /// <returns>Overall U-value</returns>
        public double CalculateOverallUValue(double Uf, double Uw)
        {
            // Combines the two transmittances in series.
            double resistance = 1 / Uf + 1 / Uw;
            return 1 / resistance;
        }

        #region Insulation Correction


        /// <summary>
        /// Standalone edge correction: R′ = dn/λn − dn/λg and D′ = R′λg, then ψ = −λg·D′/(π·dt²),
        /// which is added to the base U as 2ψ/CharacteristicDimension.
        /// </summary>
        public class EdgeInsulationCorrection
        {
            public double InsulationThickness { get; set; }        // d₉ (m)
            public double InsulationLambda { get; set; }           // Insulation thermal conductivity λₙ (W/(m·K))
            public double GroundThermalConductivity { get; set; } = 1.5;// λg ground thermal cond
            public double FloorTotalEquivalentThickness { get; set; }               // dt, total thickness (m)
            public double FloorBaseUValue { get; set; }           // Current floor U-value before correction (Ug)
            public string Orientation { get; set; } = "vertical";   // "horizontal" or "vertical"
            public double CharacteristicDimension { get; set; }       // Typically 2 × length or width
            private double Rn => InsulationThickness / InsulationLambda;
            private double RPrime => Rn - InsulationThickness / GroundThermalConductivity;
            private double DPrime => RPrime * GroundThermalConductivity;

            /// <summary>
            /// Example: dn 0.05 m, λn 0.035, λg 1.5 and dt 1 give R′ = 1.4286 − 0.0333 = 1.3952, D′
            /// ≈ 2.093 and ψ ≈ −1.5 × 2.093/π ≈ −0.999.
            /// </summary>
            public double GammaGe()
            {
                if (FloorTotalEquivalentThickness <= 0)
                    throw new InvalidOperationException("Total equivalent thickness (dt) must be positive.");

                if (DPrime <= 0)
                    return 0; // No correction needed

                return -GroundThermalConductivity * DPrime / (Math.PI * Math.Pow(FloorTotalEquivalentThickness, 2));
            }

            /// <summary>
            /// Returns corrected floor U-value including edge insulation
            /// </summary>
            public double CorrectedUValue()
            {
                // Example: ψ −0.999 with a CharacteristicDimension of 5 lowers the U-value by 2 ×
                // 0.999/5 ≈ 0.40.
                double ψ = GammaGe();
                return FloorBaseUValue + 2 * ψ / CharacteristicDimension;
            }
        }
        private double _uf;
        private double _ug;
        private double _ux;
        /// <summary>
        /// _rse starts at 0.04, the same value the steel-joist branches write.
        /// </summary>
        private double _rse = 0.04;

        /// <summary>
        /// ψ for horizontal insulation is −(λg/π)[ln(D/dt + 1) − ln(D/(dt + D′) + 1)], and vertical
        /// insulation uses 2D in place of D; each ψ becomes a U correction of 2ψ/B′. Suspended
        /// types use dt2 and all other types use dt.
        /// </summary>
        private void Calculate_EdgeInsulationCorrection()
        {
            double edge_horizontal = 0;
            double edge_vertical = 0;

            // Without geometry there is no correction, and EdgeOverall is reset so an earlier
            // value is not reused.
            if (FloorArea <= 0 || ExposedPerimeter <= 0)
            {
                EdgeOverall = 0;
                return;
            }

            double lambda_g = GroundThermalConductivity();
            double B = FloorArea / (0.5 * ExposedPerimeter);             // B′ = A / (0.5P)
            // The slab dt adds no surface resistances to TotalThermalResistance, while the
            // suspended dt2 uses 0.17 + Rse and ignores the layers.
            double dt = WallThickness / 1000 + lambda_g * TotalThermalResistance; // for slab on ground
            double dt2 = WallThickness / 1000 + lambda_g * (0.17 + Rse);         // for suspended floor

            // Horizontal insulation correction
            if (EdgeInsulation_Horizontal_depth > 0 && EdgeInsulation_Horizontal_DN > 0 && EdgeInsulation_Horizontal_Lambda > 0)
            {
                double dn = EdgeInsulation_Horizontal_DN / 1000;           // mm → m


                double λn = EdgeInsulation_Horizontal_Lambda;

                double depth_h = EdgeInsulation_Horizontal_depth / 1000;         // mm → m

                // Example: dn 50 mm, λn 0.035 and λg 2 give D′ = (1.4286 − 0.025) × 2 ≈ 2.807.
                // With D 1 m, dt 1 and B′ 5, ψ = −(2/π)(ln 2 − ln 1.263) ≈ −0.293, and the
                // correction is 2 × −0.293/5 ≈ −0.117.
                double Dprime = (dn / λn - dn / lambda_g) * lambda_g;               // D′

                if (FloorType.ToString().StartsWith("Suspended"))
                {
                    double hh = -(lambda_g / Math.PI) *
                                   (Math.Log((depth_h / dt2) + 1) - Math.Log(depth_h / (dt2 + Dprime) + 1));

                    edge_horizontal = 2 * hh / B;
                }
                else
                {
                    // Slab on ground
                    double hh = -(lambda_g / Math.PI) *
                                   (Math.Log((depth_h / dt) + 1) - Math.Log(depth_h / (dt + Dprime) + 1));

                    edge_horizontal = 2 * hh / B;
                }
            }

            // Vertical insulation correction
            if (EdgeInsulation_Vertical_depth > 0 && EdgeInsulation_Vertical_DN > 0 && EdgeInsulation_Vertical_Lambda > 0)
            {
                double dn = EdgeInsulation_Vertical_DN / 1000;             // mm → m


                double λn = EdgeInsulation_Vertical_Lambda;

                double depth_v = EdgeInsulation_Vertical_depth / 1000;           // mm → m

                double Dprime = (dn / λn - dn / lambda_g) * lambda_g;               // D′

                double p2 = 0;
                if (FloorType.ToString().StartsWith("Suspended"))
                {
                    // Vertical insulation reaching depth D is entered as 2D, so the same 1 m
                    // example with dt 1 uses ln 3 − ln(1 + 2/3.807).
                    p2 = -(lambda_g / Math.PI) * (Math.Log((2 * depth_v / dt2) + 1) - Math.Log(2 * depth_v / (dt2 + Dprime) + 1));
                    edge_vertical = 2 * p2 / B;
                }
                else
                {
                    // Slab on ground
                    p2 = -(lambda_g / Math.PI) * (Math.Log((2 * depth_v / dt) + 1) - Math.Log(2 * depth_v / (dt + Dprime) + 1));
                    edge_vertical = 2 * p2 / B;
                }
            }

            double edge = edge_horizontal + edge_vertical;
            // Only a net reduction is kept. A positive total, which a negative D′ would produce
            // when the insulation conducts better than the ground, becomes 0.
            if (edge < 0)
            {
                EdgeOverall = edge;
            }
            else
            {
                EdgeOverall = 0;
            }
        }
        #endregion

        /// <summary>
        /// The numeric values are fixed explicitly. The default branch of CalculationUValue and the
        /// edge correction both group the Suspended members by their name prefix.
        /// </summary>
        public enum FloorTypes
        {
            SlabOnGroundFloor = 0,
            SuspendedTimberFloor = 1,
            SuspendedBeamAndBlockFloor = 2,
            SuspendedConcreteBeamFloor = 3,
            SuspendedPrecastConcretePlanks = 4,
            SuspendedCompositeSteelAndConcrete = 5,
            SuspendedSteelJoistsInsulationBetween = 6,
            SuspendedSteelJoistsInsulationAboveOnly = 7,
            SuspendedNumericalValueForFloorDeck = 8,
            OtherGroundFloorType = 9,
            ExposedFloor = 10,
            InternalIntermediateFloor = 11
        }
    }
}
