/*
 * Turns a roof build-up into a corrected U-value, starting from the layer-by-layer result of
 * BaseCalculation. Most input setters go through SetField, which raises PropertyChanged only on a
 * real change, and then call RequestCalculation. RequestCalculation runs CalculationUValue at once
 * on the UI thread or when there is no WPF Application, and otherwise queues it on the dispatcher.
 * CalculationUValue zeroes the deltas, runs the base calculation and takes a roof-type branch for
 * the pitched, tapered and steel-beam cases. It sets UValue to zero when total resistance is not
 * positive; otherwise it runs each correction method, each of which writes one delta property, and
 * adds nine of those deltas to UValue. _calcLock and _isCalculating allow one run at a time, and
 * any exception leaves UValue at zero with the text in ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UValueCalculator.Classes
{
    /// <summary>
    /// Represents a roof structure with various insulation and layer properties for thermal performance calculation.
    /// </summary>
    public class URoof : BaseCalculation, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Shared by RunCalculationIfNeeded and CalculationUValue. Monitor locks are re-entrant, so
        /// the nested lock that CalculationUValue takes on the same thread does not block.
        /// </summary>
        private readonly object _calcLock = new();
        /// <summary>
        /// True only while CalculationUValue runs, so nested or overlapping calls are turned away.
        /// It is reset in a finally block, so a thrown exception cannot leave it set.
        /// </summary>
        private bool _isCalculating;
        /// <summary>
        /// Set by RequestCalculation and cleared by RunCalculationIfNeeded after a run, so
        /// dispatcher callbacks that arrive later find nothing left to do.
        /// </summary>
        private bool _isDirty;
        private bool _hasTaperedInsulation;
        /// <summary>
        /// Guard used by the two flange setters while one of them clears the other.
        /// </summary>
        private bool _isUpdatingFlange;

        private RoofTypes _roofType;

        // Dual‐slope / tapered
        public int TaperedLayerIndex { get; set; } = 2; // the insulation layer that tapers
        /// <summary>
        /// Tapered inputs read by CalculateTaperedUValue: an area and an added taper thickness in
        /// millimetres for each of the rectangular and apex zones. Their setters raise
        /// PropertyChanged but do not request a recalculation.
        /// </summary>
        private double _taperedAreaRectangular = 100;
        private double _taperedThicknessRectangular = 80;
        private double _taperedAreaApex = 15;
        private double _taperedThicknessApex = 80;

        // Computed outputs
        public double TaperedU_Rect { get; private set; }
        public double TaperedU_Apex { get; private set; }
        public double TaperedTotalHeatFlow { get; private set; }
        private int _taperedInsulationLayerIndex = 2;
        /// <summary>
        /// Enables the tapered branch of CalculationUValue for FlatRoofTaperedInsulationLayer. Like
        /// the other tapered settings, changing it does not start a recalculation by itself.
        /// </summary>
        public bool HasTaperedInsulation
        {
            get => _hasTaperedInsulation;
            set => SetField(ref _hasTaperedInsulation, value);
        }

        public double TaperedAreaRectangular
        {
            get => _taperedAreaRectangular;
            set => SetField(ref _taperedAreaRectangular, value);
        }

        public double TaperedThicknessRectangular
        {
            get => _taperedThicknessRectangular;
            set => SetField(ref _taperedThicknessRectangular, value);
        }

        public double TaperedAreaApex
        {
            get => _taperedAreaApex;
            set => SetField(ref _taperedAreaApex, value);
        }

        public double TaperedThicknessApex
        {
            get => _taperedThicknessApex;
            set => SetField(ref _taperedThicknessApex, value);
        }

        /// <summary>
        /// Index into Elements of the layer that CalculateTaperedUValue treats as tapered. That
        /// layer's own thickness is the base to which half the taper is added.
        /// </summary>
        public int TaperedInsulationLayerIndex
        {
            get => _taperedInsulationLayerIndex;
            set => SetField(ref _taperedInsulationLayerIndex, value);
        }
        public string Name { get; set; } = string.Empty;

        public string PropName { get; set; } = string.Empty;
        public List<UElement> PropElements { get; set; } = new();
        public string PropHeatFlow { get; set; } = string.Empty;
        public double[] PropResistances { get; set; } = Array.Empty<double>();

        public string Type { get; set; } = string.Empty;
        #endregion

        #region Roof Type Enum

        /// <summary>
        /// Selects the path through CalculationUValue. Four types get their own branch,
        /// FlatRoofInverted enables the inverted correction, and the two twin-skin types use fixed
        /// tables in CalculateAirDeltaU.
        /// </summary>
        public enum RoofTypes
        {
            PitchedRoofInsulatedCeiling,
            PitchedRoofInsulatedSlope,
            PitchedRoofInsulatedSlopeFlatCeiling,
            FlatRoofInsulationBetweenTimberJoists,
            FlatRoofInsulationBetweenSteelBeams,
            FlatRoofWarmDecks,
            FlatRoofInverted,
            FlatRoofTaperedInsulationLayer,
            MetalFacedCompositePanel,
            TwinSkinMetalPanelBracketSystem,
            TwinSkinMetalPanelSpacerSystem,
            StructuralInsulatedPanel,
            OtherExternalRoofType,
            InternalIntermediateCeiling
        }

        /// <summary>
        /// A change of type triggers a recalculation, because both the branch taken and several of
        /// the corrections depend on it.
        /// </summary>
        public RoofTypes RoofType
        {
            get => _roofType;
            set
            {
                if (SetField(ref _roofType, value))
                {
                    RequestCalculation();
                }
            }
        }

        #endregion

        #region Calculated Properties

        public double PropExternalSurfaceResistance { get; set; }
        public double PropInternalSurfaceResistance { get; set; }
        public double PropTotalThickness { get; set; }
        public double PropUValue { get; set; }
        public double PropRupper { get; set; }
        public double PropRlower { get; set; }
        public double PropTotalThermalResistance { get; set; }
        public bool DontChange { get; set; }
        public double PropDeltaAir { get; set; }
        public double PropDeltaU { get; set; }
        public bool PropPitched { get; set; }
        public bool PropFlat { get; set; }
        public bool PropPitched1 { get; set; }
        public bool PropPitched2 { get; set; }
        public bool PropPitched3 { get; set; }
        public bool PropFlatInverted { get; set; }
        public bool PropHasLoftHatch { get; set; }
        public int PropLoftHatchInsu { get; set; }
        public double PropRecessedLightFraction { get; set; }
        public double PropPitchedRoofPitch { get; set; }
        public double PropPitchedLightFittings { get; set; }
        public double PropFlatRoofCorrection { get; set; }
        public int PropPitchedRoofSpaceID { get; set; }
        public double PropFlatFx { get; set; }
        public double PropFlatPrecipitation { get; set; }
        public int PropFlatLayerID { get; set; }

        #endregion

        #region BackingField + Public Properties (tracking changes)

        /// <summary>
        /// Every input in this region follows one pattern: SetField stores the value and raises
        /// PropertyChanged only when the value differs, and only then is RequestCalculation called.
        /// Assigning the same value again does nothing.
        /// </summary>
        private double _roofRecessedFixing;
        public double RoofRecessedFixing
        {
            get => _roofRecessedFixing;
            set
            {
                if (SetField(ref _roofRecessedFixing, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _roofRecessedBrackets;
        public double RoofRecessedBrackets
        {
            get => _roofRecessedBrackets;
            set
            {
                if (SetField(ref _roofRecessedBrackets, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _roofRecessedTiles;
        public double RoofRecessedTiles
        {
            get => _roofRecessedTiles;
            set
            {
                if (SetField(ref _roofRecessedTiles, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _roofNumFixing;
        public double RoofNumFixing
        {
            get => _roofNumFixing;
            set
            {
                if (SetField(ref _roofNumFixing, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _roofNumB;
        public double RoofNumB
        {
            get => _roofNumB;
            set
            {
                if (SetField(ref _roofNumB, value))
                {
                    RequestCalculation();
                }
            }
        }

        /// <summary>
        /// Fixing cross-section in mm². CalculateFixingDeltaUF divides it by 1e6 to get m², so 32
        /// becomes 0.000032.
        /// </summary>
        private double _RoofCrossSection;
        public double RoofCrossSection
        {
            get => _RoofCrossSection;
            set
            {
                if (SetField(ref _RoofCrossSection, value))
                {
                    RequestCalculation();
                }
            }
        }

        /// <summary>
        /// Index of the layer below the one whose resistance drives ApplyInvertedRoofCorrection.
        /// That method reads Elements[InvertedLayerNum + 1].
        /// </summary>
        private int _InvertedLayerNum;
        public int InvertedLayerNum
        {
            get => _InvertedLayerNum;
            set
            {
                if (SetField(ref _InvertedLayerNum, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _RoofCrossSectionB;
        public double RoofCrossSectionB
        {
            get => _RoofCrossSectionB;
            set
            {
                if (SetField(ref _RoofCrossSectionB, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _RoofCrossSectionT;
        public double RoofCrossSectionT
        {
            get => _RoofCrossSectionT;
            set
            {
                if (SetField(ref _RoofCrossSectionT, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _FixingLambdaF;
        public double FixingLambdaF
        {
            get => _FixingLambdaF;
            set
            {
                if (SetField(ref _FixingLambdaF, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _FixingLambdaT;
        public double FixingLambdaT
        {
            get => _FixingLambdaT;
            set
            {
                if (SetField(ref _FixingLambdaT, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _FixingLambdaB;
        public double FixingLambdaB
        {
            get => _FixingLambdaB;
            set
            {
                if (SetField(ref _FixingLambdaB, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _FactorRoofInverted;
        public double FactorRoofInverted
        {
            get => _FactorRoofInverted;
            set
            {
                if (SetField(ref _FactorRoofInverted, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _RateRoofInverted;
        public double RateRoofInverted
        {
            get => _RateRoofInverted;
            set
            {
                if (SetField(ref _RateRoofInverted, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _RoofloftInsulationThickness;
        public double RoofloftInsulationThickness
        {
            get => _RoofloftInsulationThickness;
            set
            {
                if (SetField(ref _RoofloftInsulationThickness, value))
                {
                    RequestCalculation();
                }
            }
        }

        /// <summary>
        /// Fraction of the ceiling area taken by the loft hatch. Any value above zero enables the
        /// loft hatch step, and it scales the hatch-minus-ceiling U in
        /// CalculateLoftHatchCorrection.
        /// </summary>
        private double _LoftFraction;
        public double LoftFraction
        {
            get => _LoftFraction;
            set
            {
                if (SetField(ref _LoftFraction, value))
                {
                    RequestCalculation();
                }
            }
        }

        private string _SpacerDetailType = string.Empty;
        public string SpacerDetailType
        {
            get => _SpacerDetailType;
            set
            {
                if (SetField(ref _SpacerDetailType, value))
                {
                    RequestCalculation();
                }
            }
        }

        private string _RoofCorrection = string.Empty;
        public string RoofCorrection
        {
            get => _RoofCorrection;
            set
            {
                if (SetField(ref _RoofCorrection, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _SpacerLambda;
        public double SpacerLambda
        {
            get => _SpacerLambda;
            set
            {
                if (SetField(ref _SpacerLambda, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _DelatLoftFraction;
        public double DelatLoftFraction 
        {
            // The getter rounds to 4 places, so CalculationUValue adds the rounded figure to
            // UValue. For example, a stored 0.015623 is read as 0.0156.
            get => Math.Round(_DelatLoftFraction, 4); 
            set => SetField(ref _DelatLoftFraction, value); 
        }


        /// <summary>
        /// Set by ApplyInvertedRoofCorrection, which already rounds to 4 places, so the getter's
        /// rounding leaves that value unchanged.
        /// </summary>
        private double _DeltaInverted;
        // NOTE: The stored value is unrounded; rounding happens only in the getter.
        public double DeltaInverted
        {
            get => Math.Round(_DeltaInverted, 4);
            set => SetField(ref _DeltaInverted, value);
        }

        /// <summary>
        /// CalculateBeamU stores six decimals but this getter returns four. A stored 0.573333 is
        /// therefore read as 0.5733 by the steel-beam blend.
        /// </summary>
        private double _DeltaBeam;
        public double DeltaBeam
        {
            get => Math.Round(_DeltaBeam, 4);
            set => SetField(ref _DeltaBeam, value);
        }

        private string _HatchType = string.Empty;
        public string HatchType
        {
            get => _HatchType;
            set
            {
                // Only a real change of hatch type is mapped to a thickness. If the thickness also
                // changes, the assignment to RoofloftInsulationThickness requests a calculation of
                // its own as well.
                if (SetField(ref _HatchType, value))
                {
                    double thickness;
                    switch (value)
                    {
                        case "Uninsulated":
                            thickness = 0;
                            break;
                        case "Insulated50mm":
                            thickness = 50;
                            break;
                        case "Insulated100mm":
                            thickness = 100;
                            break;
                        // Unrecognised text is treated like an uninsulated hatch with thickness 0,
                        // which matches the 4.0 default in GetHatchUValue.
                        default:
                            thickness = 0;
                            break;
                    }

                    // This thickness feeds ApplyLoftHatchCorrection: 0 gives 0.015, 50 gives 0.003
                    // and 100 gives 0.0013.
                    RoofloftInsulationThickness = thickness;
                    RequestCalculation();
                }
            }
        }

        private double _DeltaSpacer;
        public double DeltaSpacer
        {
            get => Math.Round(_DeltaSpacer, 4);
            set => SetField(ref _DeltaSpacer, value);
        }

        /// <summary>
        /// Holds the table value that ApplyLoftHatchCorrection picks for the hatch insulation
        /// thickness.
        /// </summary>
        private double _DelatLoftThickness;
        public double DelatLoftThickness
        {
            get => Math.Round(_DelatLoftThickness, 4);
            set => SetField(ref _DelatLoftThickness, value);
        }

        /// <summary>
        /// The spacer inputs are in millimetres. CalculateZSkinPanelUValue reads these backing
        /// fields directly and converts them to metres.
        /// </summary>
        private double _SpaceInsulationThickness;
        public double SpaceInsulationThickness
        {
            get => _SpaceInsulationThickness;
            set
            {
                if (SetField(ref _SpaceInsulationThickness, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _SpacerSeperation;
        public double SpacerSeperation
        {
            get => _SpacerSeperation;
            set
            {
                if (SetField(ref _SpacerSeperation, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _SpacerOuterThickness;
        public double SpacerOuterThickness
        {
            get => _SpacerOuterThickness;
            set
            {
                if (SetField(ref _SpacerOuterThickness, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _SpacerInnerThickness;
        public double SpacerInnerThickness
        {
            get => _SpacerInnerThickness;
            set
            {
                if (SetField(ref _SpacerInnerThickness, value))
                {
                    RequestCalculation();
                }
            }
        }

        private bool _SheetProfileInsulationCompressed;
        public bool SheetProfileInsulationCompressed
        {
            get => _SheetProfileInsulationCompressed;
            set
            {
                if (SetField(ref _SheetProfileInsulationCompressed, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _SheetProfileSeperation;
        public double SheetProfileSeperation
        {
            get => _SheetProfileSeperation;
            set
            {
                if (SetField(ref _SheetProfileSeperation, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _SheetProfileDepth;
        public double SheetProfileDepth
        {
            get => _SheetProfileDepth;
            set
            {
                if (SetField(ref _SheetProfileDepth, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _SheetProfileWidth;
        public double SheetProfileWidth
        {
            get => _SheetProfileWidth;
            set
            {
                if (SetField(ref _SheetProfileWidth, value))
                {
                    RequestCalculation();
                }
            }
        }

        /// <summary>
        /// Picks the air-gap factor in CalculateAirDeltaU: 0 means none, 1 and 2 select the two
        /// table values, and any other number is treated as 0.
        /// </summary>
        private int _AirLevel;
        public int AirLevel
        {
            get => _AirLevel;
            set
            {
                if (SetField(ref _AirLevel, value))
                {
                    RequestCalculation();
                }
            }
        }

        /// <summary>
        /// Index into Elements of the air layer, defaulting to 1. Any index outside Elements sets
        /// AirDeltaU to 0, even for the twin-skin tables.
        /// </summary>
        private int _AirLayer = 1;
        public int AirLayer
        {
            get => _AirLayer;
            set
            {
                if (SetField(ref _AirLayer, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _AirLambda;
        public double AirLambda
        {
            get => _AirLambda;
            set
            {
                if (SetField(ref _AirLambda, value))
                {
                    RequestCalculation();
                }
            }
        }

        private int _Loft_Layer = 1;
        public int Loft_Layer
        {
            get => _Loft_Layer;
            set
            {
                if (SetField(ref _Loft_Layer, value))
                {
                    RequestCalculation();
                }
            }
        }

        /// <summary>
        /// Fixing_Layer and Tiles_Layer index into Elements. Their correction methods check the
        /// range and leave the delta at 0 when the index is outside it.
        /// </summary>
        private int _Fixing_Layer = 1;
        public int Fixing_Layer
        {
            get => _Fixing_Layer;
            set
            {
                if (SetField(ref _Fixing_Layer, value))
                {
                    RequestCalculation();
                }
            }
        }

        private int _Tiles_Layer = 1;
        public int Tiles_Layer
        {
            get => _Tiles_Layer;
            set
            {
                if (SetField(ref _Tiles_Layer, value))
                {
                    RequestCalculation();
                }
            }
        }

        private int _Brackets_Layer = 1;
        public int Brackets_Layer
        {
            get => _Brackets_Layer;
            set
            {
                if (SetField(ref _Brackets_Layer, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _Pitched;
        public double Pitched
        {
            get => _Pitched;
            set
            {
                if (SetField(ref _Pitched, value))
                {
                    // Any pitch above zero sets PropPitched. A later value of zero or below leaves
                    // PropPitched as it was.
                    if (value > 0)
                    {
                        PropPitched = true;
                    }

                    RequestCalculation();
                }
            }
        }

        private double _RoofSpacelayer;
        public double RoofSpacelayer
        {
            get => _RoofSpacelayer;
            set
            {
                if (SetField(ref _RoofSpacelayer, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _RailSpacing;
        public double RailSpacing
        {
            get => _RailSpacing;
            set
            {
                if (SetField(ref _RailSpacing, value))
                {
                    RequestCalculation();
                }
            }
        }

        /// <summary>
        /// Beam depth in mm. CalculateBeamU counts the depth per 100 mm and uses the spacing as
        /// 600/s.
        /// </summary>
        private double _BeamDepth;
        public double BeamDepth
        {
            get => _BeamDepth;
            set
            {
                if (SetField(ref _BeamDepth, value))
                {
                    RequestCalculation();
                }
            }
        }

        private double _Beamspacing;
        public double Beamspacing
        {
            get => _Beamspacing;
            set
            {
                if (SetField(ref _Beamspacing, value))
                {
                    RequestCalculation();
                }
            }
        }

        /// <summary>
        /// Read together with RailSpacing; CalculateRailCorrectionFactor uses the ratio
        /// width/spacing.
        /// </summary>
        private double _RailWidth;
        public double RailWidth
        {
            get => _RailWidth;
            set
            {
                if (SetField(ref _RailWidth, value))
                {
                    RequestCalculation();
                }
            }
        }

        // DeltaLambdaSheet, DeltaLambda (air), DeltaLambdaF, etc. are stored un-rounded
        // and rounded in their getters.
        private double _DeltaLambdaSheet;
        public double DeltaLambdaSheet
        {
            get => Math.Round(_DeltaLambdaSheet, 4);
            set => SetField(ref _DeltaLambdaSheet, value);
        }

        /// <summary>
        /// The fixed twin-skin air values such as 0.0095 are already exact at 4 places, so the
        /// getter leaves them unchanged.
        /// </summary>
        private double _AirDeltaU;
        public double AirDeltaU
        {
            get => Math.Round(_AirDeltaU, 4);
            set => SetField(ref _AirDeltaU, value);
        }

        private double _DeltaLambdaF;
        public double DeltaLambdaF
        {
            get => Math.Round(_DeltaLambdaF, 4);
            set => SetField(ref _DeltaLambdaF, value);
        }

        private double _DeltaLambdaB;
        public double DeltaLambdaB
        {
            get => Math.Round(_DeltaLambdaB, 4);
            set => SetField(ref _DeltaLambdaB, value);
        }

        private double _DeltaLambdaT;
        public double DeltaLambdaT
        {
            get => Math.Round(_DeltaLambdaT, 4);
            set => SetField(ref _DeltaLambdaT, value);
        }

        private double _DelatRail;
        public double DelatRail
        {
            get => Math.Round(_DelatRail, 4);
            set => SetField(ref _DelatRail, value);
        }

        /// <summary>
        /// Holds 1/total from CalculatePitchedTotalResistance, so it is a U-value. It is read back
        /// rounded to 4 places, so the u used in the loft hatch step has at most 4 decimals.
        /// </summary>
        private double _DeltaPitched;
        public double DeltaPitched
        {
            get => Math.Round(_DeltaPitched, 4);
            set => SetField(ref _DeltaPitched, value);
        }

        private bool _OffGroundJoistFlange50;
        public bool OffGroundJoistFlange50
        {
            get => _OffGroundJoistFlange50;
            set
            {
                if (SetField(ref _OffGroundJoistFlange50, value))
                {
                    // Setting one flange flag to true clears the other, so at most one is true
                    // after a true assignment. Setting a flag to false clears only that flag,
                    // which can leave both false; CalculateBeamU then uses the 0.24 constant.
                    if (!_isUpdatingFlange && value) // Check the guard flag
                    {
                        try
                        {
                            _isUpdatingFlange = true; // Set the guard
                            // Clearing the other flag runs its setter, which raises its own change
                            // and requests its own calculation before this setter's request.
                            OffGroundJoistFlange80 = false;
                        }
                        finally
                        {
                            _isUpdatingFlange = false; // Reset the guard
                        }
                    }
                    RequestCalculation();
                }
            }
        }

        private string _errorMessage = string.Empty;

        public string ErrorMessage
        {
            get => _errorMessage;
            private set => SetField(ref _errorMessage, value);
        }

        /// <summary>
        /// Errors go to ErrorMessage, which raises PropertyChanged for binding. CalculationUValue
        /// clears it at the start of each run.
        /// </summary>
        private void ShowError(string message)
        {
            ErrorMessage = message;
        }

        private bool _OffGroundJoistFlange80;
        public bool OffGroundJoistFlange80
        {
            get => _OffGroundJoistFlange80;
            set
            {
                if (SetField(ref _OffGroundJoistFlange80, value))
                {
                    if (!_isUpdatingFlange && value) // Check the guard flag
                    {
                        try
                        {
                            _isUpdatingFlange = true; // Set the guard
                            OffGroundJoistFlange50 = false;
                        }
                        finally
                        {
                            _isUpdatingFlange = false; // Reset the guard
                        }
                    }
                    RequestCalculation();
                }
            }
        }

        #endregion

        #region Property Changed

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the property name when this is called from a setter or from
        /// SetField.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns whether the value changed, and setters use that result to decide whether to
        /// request a recalculation. Doubles are compared exactly, so 0.1 + 0.2 against 0.3 counts
        /// as a change.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Requests a recalculation of the U/R values. Multiple property
        /// changes will result in just one calculation run on the next dispatcher tick.
        /// </summary>
        public void RequestCalculation()
        {
            // Marked dirty before choosing where to run, so whichever run comes next, direct or
            // queued, sees the pending work.
            _isDirty = true;

            // If the app is null (unit test) or we're already on the UI thread, just do it now
            if (System.Windows.Application.Current == null ||
                System.Windows.Application.Current.Dispatcher?.CheckAccess() == true)
            {
                RunCalculationIfNeeded();
            }
            else
            {
                // Queue it up to run right after the next dispatcher iteration
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action(RunCalculationIfNeeded),
                    System.Windows.Threading.DispatcherPriority.Background
                );
            }
        }

        /// <summary>
        /// Checks the flags once outside the lock and again inside it, because another thread may
        /// have run and cleared the work while this one waited.
        /// </summary>
        private void RunCalculationIfNeeded()
        {
            if (_isDirty && !_isCalculating)
            {
                lock (_calcLock)
                {
                    if (_isDirty && !_isCalculating)
                    {
                        CalculationUValue();
                        // Cleared even when CalculationUValue returned early, for example when
                        // DoCalcNow is false. Such a request is then dropped until the next
                        // change.
                        _isDirty = false;
                    }
                }
            }
        }

        /// <summary>
        /// Two-decimal form for display. It has no setter, so its change event is raised at the end
        /// of every CalculationUValue run.
        /// </summary>
        public double UValueRounded => Math.Round(UValue, 2);

        public double UValueRounded4 => Math.Round(UValue, 4);

        #endregion

        #region Main Calculation Logic

        /// <summary>
        /// Corrections that divide by TotalThermalResistance run after the base calculation and the
        /// steel-beam blend, because they read the resistance those steps leave behind.
        /// </summary>
        public override void CalculationUValue()
        {
            // Skips the whole run when a calculation is already in progress or when the selected
            // info has DoCalcNow set to false. With a null SelectedUinfo the comparison is false,
            // so the calculation goes ahead.
            if (_isCalculating || CurrentData.Instance.SelectedUinfo?.DoCalcNow == false)
            {
                return;
            }

            lock (_calcLock)
            {
                // Checked again inside the lock, because another thread may have started a run
                // between the first check and taking the lock.
                if (_isCalculating)
                {
                    return;
                }

                try
                {
                    _isCalculating = true;
                    // Deltas are zeroed first so that values from the previous run stay out of the
                    // final sum. DelatLoftFraction and DelatLoftThickness, for instance, are
                    // written only when the loft hatch step runs.
                    ErrorMessage = string.Empty;

                    // Reset or zero out intermediate deltas
                    DeltaInverted = 0;
                    totalDeltaU = 0;
                    AirDeltaU = 0;
                    PropUValue = 0;
                    DeltaLambdaF = 0;
                    DelatLoftFraction = 0;
                    DelatLoftThickness = 0;
                    DeltaSpacer = 0;
                    DeltaLambdaSheet = 0;
                    DeltaPitched = 0;
                    DelatRail = 0;
                    DeltaBeam = 0;
                    DeltaLambdaB = 0;
                    DeltaLambdaT = 0;
                    base.CalculationUValue();
                    // If TotalThermalResistance is 0, this gives infinity rather than throwing.
                    // The resistance check further down then sets UValue to 0.
                    double u = 1 / TotalThermalResistance;

                    // =======================================================
                    // 1) Roof-type logic
                    // =======================================================
                    if (RoofType == RoofTypes.TwinSkinMetalPanelSpacerSystem)
                    {
                        // Force a zero unless recessed logic modifies it
                        UValue = 0;
                    }
                    else if (RoofType == RoofTypes.PitchedRoofInsulatedSlopeFlatCeiling)
                    {
                        // Scales the first RoofSpacelayer element resistances by cos(pitch) and
                        // stores 1/total in DeltaPitched. Its return value is not used here.
                        CalculatePitchedTotalResistance();
                        // DeltaPitched holds 1/total, the U-value along the cos-reduced path, and
                        // goes on to the loft hatch step. With no pitch or space-layer count it is
                        // not set, and u stays the plain 1/R.
                        if (DeltaPitched > 0) u = DeltaPitched;
                    }
                    else if (RoofType == RoofTypes.FlatRoofTaperedInsulationLayer)
                    {
                        // The air and fixing deltas are computed here and computed again with the
                        // same inputs in the corrections step.
                        CalculateAirDeltaU();
                        CalculateFixingDeltaUF();

                        // The tapered result replaces UValue only when HasTaperedInsulation is set
                        // and the result is positive. Otherwise the base UValue stays in place, and
                        // the tapered layer is not looked up.
                        double taperedU = HasTaperedInsulation ? CalculateTaperedUValue() : 0;
                        if (taperedU > 0 && HasTaperedInsulation)
                        {
                            UValue = taperedU;
                        }

                    }
                    else if (RoofType == RoofTypes.FlatRoofInsulationBetweenSteelBeams)
                    {
                        // Steel-beam roofs replace the base resistance with a blend of RUpper and
                        // RLower, weighted by DeltaBeam.
                        CalculateBeamU();

                        if (DeltaBeam > 0)
                        {
                            // A DeltaBeam-weighted blend of the two bounds. For example, with
                            // DeltaBeam 0.3, RLower 2.0 and RUpper 3.0 this gives 0.3*3.0 +
                            // 0.7*2.0 = 2.3.
                            TotalThermalResistance = DeltaBeam * RUpper + (1 - DeltaBeam) * RLower;
                            UValue = 1 / TotalThermalResistance;
                        }
                        else
                        {
                            // With no beam correction, the base calculation runs again, so UValue
                            // and TotalThermalResistance go back to the plain layer result.
                            base.CalculationUValue();
                        }
                    }
                    else
                    {
                        // Every type without its own branch, including
                        // TwinSkinMetalPanelBracketSystem, uses the plain 1/R as the ceiling U for
                        // the loft hatch step.
                        u = 1.0 / TotalThermalResistance;
                    }

                    // =======================================================
                    // 2) Check resistance
                    // =======================================================
                    if (TotalThermalResistance <= 0)
                    {
                        // The return still runs the finally block, so the UValue change events are
                        // raised with the zero.
                        UValue = 0;
                        return;
                    }

                    // =======================================================
                    // 3) Loft hatch correction
                    // =======================================================
                    if (RoofloftInsulationThickness > 0 || LoftFraction > 0)
                    {
                        // The thickness term comes from the table in ApplyLoftHatchCorrection, and
                        // the area term is worked out from u. For a ceiling U of 0.2, an
                        // Insulated50mm hatch and LoftFraction 0.01, the area term is 0.01 × (1.8
                        // − 0.2) = 0.016.
                        ApplyLoftHatchCorrection(RoofloftInsulationThickness);
                        DelatLoftFraction = CalculateLoftHatchCorrection(u);
                    }

                    // =======================================================
                    // 4) Other corrections
                    // =======================================================
                    CalculateAirDeltaU();
                    // Each correction method resets its own delta and leaves it at 0 when its
                    // inputs are missing, out of range or not positive, so these calls are safe to
                    // run for every roof type.
                    CalculateFixingDeltaUF();
                    CalculateTilesDeltaU();
                    CalculateFixingDeltaUB();
                    if (RoofType == RoofTypes.FlatRoofInverted) ApplyInvertedRoofCorrection();
                    CalculateZSkinPanelUValue();
                    CalculateSheetProfileDeltaU();
                    CalculateBeamU();
                    CalculateRailCorrectionFactor();

                    // =======================================================
                    // 5) Combine all corrections into final U
                    // =======================================================
                    // Note: Only round once all the adding is complete.
                    UValue += DelatLoftFraction
                            + DeltaLambdaSheet
                            + AirDeltaU
                            + DeltaSpacer
                            + DeltaLambdaB
                            + DeltaInverted
                            + DeltaLambdaF
                            + DeltaLambdaT
                            + DelatLoftThickness;

                    // UValue keeps six places here; UValueRounded and UValueRounded4 provide the
                    // 2- and 4-place forms.
                    UValue = Math.Round(UValue, 6);
                }
                catch (Exception ex)
                {
                    // Any exception raised during the run ends with UValue at 0 and the message
                    // stored in ErrorMessage.
                    ShowError($"Failed to calculate U-value: {ex.Message}");
                    UValue = 0;
                }
                finally
                {
                    // Reset before the events, so a handler that reads the values or starts
                    // another run is not turned away.
                    _isCalculating = false;
                    OnPropertyChanged(nameof(UValue));
                    OnPropertyChanged(nameof(UValueRounded));
                    OnPropertyChanged(nameof(UValueRounded4));
                }
            }
        }

        #endregion

        #region Calculation Methods

        private double totalDeltaU = 0;

        /// <summary>
        /// For pitched roofs with a certain slope, adjusts thermal resistances by cos(pitch).
        /// </summary>
        private double CalculatePitchedTotalResistance()
        {
            // Returns TotalThermalResistance unchanged when there is no pitch, no space-layer
            // count or no Elements. DeltaPitched then stays at the 0 that CalculationUValue set.
            if (Pitched <= 0 || RoofSpacelayer <= 0 || Elements == null)
            {
                return TotalThermalResistance;
            }

            // Pitch is in degrees: 30° gives a cosine of about 0.866.
            double cos = Math.Cos(Pitched * Math.PI / 180.0);
            double total = 0;

            for (int i = 0; i < Elements.Count; i++)
            {
                double R = Elements[i].ThermalResistance;
                // RoofSpacelayer is a count compared as a double. With 2, elements 0 and 1 are
                // scaled, so a resistance of 2.0 becomes about 1.732 at 30°; a value of 1.5 also
                // scales elements 0 and 1.
                if (i < RoofSpacelayer) R *= cos;
                total += R;
            }
            // The surface resistances are added without scaling.
            total += InternalSurfaceResistance + ExternalSurfaceResistance;

            // Stored as a U-value, not a resistance: a total of 4.0 gives 0.25.
            DeltaPitched = 1.0 / total;
            return DeltaPitched;
        }

        /// <summary>
        /// Calculates the air-level correction factor based on roof type, AirLayer, etc.
        /// (Multiplies the air-gap factor by (R_airLayer/R_total)^2.)
        /// </summary>

        private void CalculateAirDeltaU()
        {
            // AirLayer must be a valid index even for the twin-skin types, although their tables
            // below do not use the layer.
            if (AirLayer < 0 || Elements == null || AirLayer >= Elements.Count)
            {
                AirDeltaU = 0;
                return;
            }

            // Define air-gap factor based on user-selected level
            if (RoofType == RoofTypes.TwinSkinMetalPanelSpacerSystem)
            {
                // Spacer-system table. The value is final here and skips both the resistance-ratio
                // scaling and the 3% test.
                AirDeltaU = AirLevel switch
                {
                    0 => 0,
                    1 => 0.0095,
                    2 => 0.038,
                    _ => 0
                };
                AirDeltaU = Math.Round(AirDeltaU, 5);
                return;
            }
            else if (RoofType == RoofTypes.TwinSkinMetalPanelBracketSystem)
            {
                // Bracket-system table, used the same way with slightly smaller values.
                AirDeltaU = AirLevel switch
                {
                    0 => 0,       // <=3 mm
                    1 => 0.0094,     // <=6 mm
                    2 => 0.0376,     // <50 mm or more
                    _ => 0
                };
                AirDeltaU = Math.Round(AirDeltaU, 5);
                return;
            }

            // 1) Determine R of the air layer
            double airLayerResistance = Elements[AirLayer].ThermalResistance;

            // 2) Total of surface resistances + sum of all layers
            double totalResistance = InternalSurfaceResistance + ExternalSurfaceResistance;
            // This total is summed from Elements plus the surface resistances, separately from
            // TotalThermalResistance. TotalThermalResistance is used only for the 3% test.
            foreach (var e in Elements)
            {
                totalResistance += e.ThermalResistance;
            }

            // A zero or negative air-layer resistance means there is no air correction.
            if (totalResistance <= 0 || airLayerResistance <= 0)
            {
                AirDeltaU = 0;
                return;
            }

            // 3) Fraction = (airLayerResistance / totalR)^2
            double fraction = Math.Pow(airLayerResistance / totalResistance, 2);

            // 4) airGapFactor from chosen AirLevel (0=none, 1=unventilated, 2=vented)
            double airGapFactor = AirLevel switch
            {
                0 => 0.0,   // no air
                1 => 0.01,
                2 => 0.04,
                _ => 0.0
            };

            // 5) AirDeltaU = airGapFactor * fraction
            AirDeltaU = airGapFactor * fraction;
          

            // --- Absolute U-value Condition (TableValues) ---

            // U-value from the total thermal resistance
            double baseUValue = 1 / TotalThermalResistance;

            // This condition checks if the change in U-value is less than 3% of the total U-value.
            // If so, the result is considered too small to be significant and is set to 0.
            if (AirDeltaU < 0.03 * baseUValue)
            {
                // For example, an air layer R of 0.18 in a total of 3.0 gives (0.06)² = 0.0036,
                // and level 1 makes that 0.000036. With a base U of 0.333 the 3% threshold is
                // about 0.01, so the delta becomes 0.
                AirDeltaU = 0;
            }

            AirDeltaU = Math.Round(AirDeltaU, 4);
        }

        /// <summary>
        /// FrR_Fixings adjusts U for metal (or other) fixings through-thermal route.
        ///     Fr_L * n * λf * (AremovedInsu / Tlayer) * [ (R_Fixing_Layer / TotalResistance )^2 ]
        /// </summary>
        private void CalculateFixingDeltaUF()
        {
            // Reset first, so every early return leaves no fixing correction.
            DeltaLambdaF = 0;
            // Validate inputs
            if (FixingLambdaF <= 0 || RoofCrossSection <= 0 || RoofNumFixing <= 0
                || Elements == null || Fixing_Layer < 0 || Fixing_Layer >= Elements.Count
                || TotalThermalResistance <= 0)
                return;

            // Fixing_Layer has already been checked to be a valid index.
            var insulationLayer = Elements[Fixing_Layer]; // The insulation layer containing the fixings
            double nFixings = RoofNumFixing;                    // “n” fixings
            double fixingCrossSecM2 = RoofCrossSection / 1e6; // e.g. 32 => 32 mm² => 0.000032 m²
            double fixingLambda = FixingLambdaF;             // W/mK
            double insuThkM = insulationLayer.Thickness / 1000.0;      // mm => m
            double insuLambda = insulationLayer.ThermalConductivity;   // Layer’s own conductivity

            // Avoid zero or negative
            if (insuLambda <= 0 || insuThkM <= 0)
                return;

            // (Resist. of insu layer) in m²·K/W
            double rInsuLayer = insuThkM / insuLambda;

            // The factor: Fr_L * n * λf * ( A_fixing / Tlayer_in_m ) * ( (R_fixing_layer/R_total)^2 )
            // "0.75" is Fr_L
            double part1 = 0.75 * nFixings * fixingLambda * fixingCrossSecM2 / insuThkM;
            // The layer resistance is recomputed as thickness over conductivity, not read from
            // ThermalResistance, and its share of TotalThermalResistance is squared.
            double fraction = Math.Pow(rInsuLayer / TotalThermalResistance, 2);

            // With 4 fixings of 12.57 mm², λf 50, a 100 mm layer at 0.04 and a total R of 3.0:
            // part1 = 0.75 × 4 × 50 × 0.00001257 / 0.1 ≈ 0.01886, and the fraction is (2.5/3)² ≈
            // 0.694. The result is about 0.0131.
            DeltaLambdaF = part1 * fraction;

            DeltaLambdaF = Math.Round(DeltaLambdaF, 4);

        }

        /// <summary>
        /// For tiled or shingled roofs, adds an extra U correction based on tile cross-section.
        /// DELtaftT = Fr_L * n * λf * (tileCrossSec / Tlayer) * (R_tileLayer / R_total)^2
        /// </summary>
        private void CalculateTilesDeltaU()
        {
            // Uses the same formula as CalculateFixingDeltaUF, applied to Tiles_Layer with
            // FixingLambdaT and RoofCrossSectionT.
            DeltaLambdaT = 0;    // Reset

            // Validate inputs
            if (FixingLambdaT <= 0 ||
                RoofCrossSectionT <= 0 ||
                RoofNumFixing <= 0 ||
                Elements == null ||
                Tiles_Layer < 0 ||
                Tiles_Layer >= Elements.Count ||
                TotalThermalResistance <= 0)
                return;

            var tileLayer = Elements[Tiles_Layer];  // The layer that’s cut to mount the tiles
            // The count comes from RoofNumFixing, the same input the fixing correction uses, so
            // both corrections scale with it.
            double nTiles = RoofNumFixing;                      // # tiles
            double tileCrossSecM2 = RoofCrossSectionT / 1e6;       // mm² => m²
            double tileLambda = FixingLambdaT;            // W/mK
            double layerThkM = tileLayer.Thickness / 1000.0;  // mm => m
            double layerlambda = tileLayer.ThermalConductivity;

            // If anything is zero or negative, skip
            if (layerlambda <= 0 || layerThkM <= 0)
                return;

            // R_layerInsul
            double rLayerInsul = layerThkM / layerlambda;

            // “0.75” is the “Fr_L” factor
            double part1 = 0.75 * nTiles * tileLambda * tileCrossSecM2 / layerThkM;
            double fraction = Math.Pow(rLayerInsul / TotalThermalResistance, 2);

            // For example, 10 with 20 mm², λ 50, a 25 mm layer at 0.13 and a total R of 3.0: part1
            // = 0.75 × 10 × 50 × 0.00002 / 0.025 = 0.3, R ≈ 0.1923 and the fraction ≈ 0.00411. The
            // result is 0.0012.
            DeltaLambdaT = Math.Round(part1 * fraction, 4);
        }

        /// <summary>
        /// Correction factor for bracket fixings:
        /// FrR_B = 0.8 * nB * λf * A_B * (R_bracketLayer / R_total)^2 / R_total
        /// </summary>
        private void CalculateFixingDeltaUB()
        {
            // Unlike the fixing and tile versions, this reads the layer's ThermalResistance, uses
            // a factor of 0.8 and divides once more by the total resistance.
            DeltaLambdaB = 0;
            // Validation
            if (RoofNumB <= 0 || RoofCrossSectionB <= 0 || FixingLambdaB <= 0
                || Elements == null || Brackets_Layer < 0 || Brackets_Layer >= Elements.Count)
                return;

            double totalResistance = TotalThermalResistance;

            // Suppose the fix passes through the "Brackets_Layer"
            var bracketLayer = Elements[Brackets_Layer];
            // Brackets_Layer has been range-checked above, so this index is valid.
            double R_fix_layer = bracketLayer.ThermalResistance;

            // Unit conversions
            double fixAreaM2 = RoofCrossSectionB / 1e6;  // e.g. mm² => m²
            double nFix = RoofNumB;
            double lambdaF = FixingLambdaB;        // W/mK

            // fraction^2
            double fraction = Math.Pow(R_fix_layer / totalResistance, 2);

            // Factor 0.8 from the "FrR_B" logic
            DeltaLambdaB = 0.8 * nFix * lambdaF * fixAreaM2 * fraction / totalResistance;

            // With nB 2, λ 50, 100 mm², a layer R of 2.0 and a total R of 4.0: 0.8 × 2 × 50 ×
            // 0.0001 = 0.008, times (0.5)² gives 0.002, and dividing by 4.0 gives 0.0005.
            DeltaLambdaB = Math.Round(DeltaLambdaB, 4);
        }

        /// <summary>
        /// Calculates the correction factor for a typical trapezoidal/metal sheet profile,
        /// applying a psi lookup based on rib depth.
        /// </summary>
        private void CalculateSheetProfileDeltaU()
        {
            // Reset first, so missing profile dimensions leave no sheet correction.
            DeltaLambdaSheet = 0;

            if (SheetProfileSeperation <= 0 || SheetProfileWidth <= 0 || SheetProfileDepth <= 0)
                return;

            // The share of each spacing taken by the profile: a 100 mm width at 200 mm spacing
            // gives 0.5.
            double profileFraction = SheetProfileWidth / SheetProfileSeperation;

            double Psi = GetPsiForMetalLinerProfile(SheetProfileDepth, profileFraction);

            // With a 20 mm depth, psi is 0.0007 × 20 + 0.0036 = 0.0176, so the delta is 0.5 ×
            // 0.0176 = 0.0088. Compressed insulation raises it to 0.00968, which is stored as
            // 0.0097.
            DeltaLambdaSheet = profileFraction * Psi;

            // If the insulation is compressed, multiply by 1.1
            if (SheetProfileInsulationCompressed)
            {
                DeltaLambdaSheet *= 1.1;
            }

            DeltaLambdaSheet = Math.Round(DeltaLambdaSheet, 4);
        }

        /// <summary>
        /// Psi lookup for metal sheet bridging.
        /// </summary>
        private double GetPsiForMetalLinerProfile(double ribDepth_mm, double profileFraction)
        {
            // Linear fit on rib depth; shallow, wide profiles use a fixed psi.
            double psi = 0.0007 * ribDepth_mm + 0.0036;
            // Ribs of 15 mm or less with a fraction above 0.7 use 0.01 instead: a 10 mm rib at 0.8
            // gives 0.01 rather than 0.0106.
            if (ribDepth_mm <= 15 && profileFraction > 0.7)
            {
                psi = 0.01;
            }

            // Rounded to 5 places before the caller multiplies it by the profile fraction.
            return Math.Round(psi, 5);
        }

        /// <summary>
        /// Single-sheet + spacers, uses the numeric psi lookup:
        ///  DeltaSpacer = U_basic*(1-Fr_Fixing) + Fr_Fixing * Psi
        /// </summary>
        public double CalculateZSkinPanelUValue()
        {
            // The inputs are converted from mm to m. A conductivity, thickness or spacing that is
            // not positive gives 0.
            double lambdaIns = SpacerLambda;
            double tIns = _SpaceInsulationThickness / 1000.0; // input in mm => convert to m
            double spacing = _SpacerSeperation / 1000.0;          // input mm => convert to m

            if (lambdaIns <= 0 || tIns <= 0 || spacing <= 0)
            {
                DeltaSpacer = 0;
                return 0;
            }

            // 2) Basic path: internal + external surfaces
            const double rsi = 0.10;
            // These surface resistances are fixed and do not depend on the
            // InternalSurfaceResistance and ExternalSurfaceResistance used elsewhere.
            const double rse = 0.04;

            // 4) R_insulation = thickness / lambda
            double rInsu = tIns / lambdaIns;

            // 5) Combined path
            double rTotal = rsi + rInsu + rse;
            // For a conductivity of 0.04 and 200 mm, rInsu = 5.0, rTotal = 5.14 and uBasic ≈
            // 0.1946.
            double uBasic = 1.0 / rTotal;

            // 6) Psi from user detail A/B/C
           double psi = GetSpacerPsi(SpacerDetailType);

            // 7) fraction of spacer = plateWidth / spacing
            double fraction = (0.05 / spacing) * 0.5;

            // 8) final = (1 - fraction)*uBasic + fraction*psi
            double spacerUValue = (1.0 - fraction) * uBasic + fraction * psi;

            // store in DeltaSpacer, then round
            DeltaSpacer = Math.Round(spacerUValue, 4);
            // At 1000 mm spacing the fraction is 0.05/1.0 × 0.5 = 0.025. With Detail B (psi 3.0)
            // the result is 0.975 × 0.1946 + 0.075 ≈ 0.2647, and CalculationUValue adds this value
            // to UValue through DeltaSpacer.
            return DeltaSpacer;
          

        }

        /// <summary>
        /// Psi retrieval for details A, B, C.
        /// </summary>
        private double GetSpacerPsi(string type)
        {
            // Case and surrounding spaces are ignored, so " detail b " matches. A null value or
            // any other text gives 0.0.
            return type?.Trim().ToUpperInvariant() switch
            {
                "DETAIL A" => 5.0,
                "DETAIL B" => 3.0,
                "DETAIL C" => 2.1,
                _ => 0.0
            };
        }

        /// <summary>
        /// Adjusts for inverted flat roof correlation if user sets FactorRoofInverted etc.
        /// </summary>
        private void ApplyInvertedRoofCorrection()
        {
            // Reset first; the guard below returns without writing anything else.
            DeltaInverted = 0;
            // Needs a layer above InvertedLayerNum: with InvertedLayerNum 2, Elements must hold at
            // least 4 items.
            if (FactorRoofInverted <= 0 || RateRoofInverted <= 0 || Elements == null || Elements.Count <= InvertedLayerNum + 1)
                return;

            double layerAboveResistance = Elements[InvertedLayerNum + 1].ThermalResistance;
            double total = TotalThermalResistance;
            double ratio = layerAboveResistance / total;
            // For a factor of 0.04, a rate of 2 and a layer R of 0.1 in a total of 2.5: the ratio
            // is 0.04, its square is 0.0016, and the result is 0.000128, stored as 0.0001.
            DeltaInverted = RateRoofInverted * FactorRoofInverted * Math.Pow(ratio, 2);

            DeltaInverted = Math.Round(DeltaInverted, 4);
        }

        /// <summary>
        /// This function is used to calculate the loft hatch correction based on the thickness of the insulation.
        /// The thickness is passed to the function, and based on that, the loft hatch correction is set.
        /// </summary>
        /// <param name="thickness"></param>
        private void ApplyLoftHatchCorrection(double thickness)
        {
            // Matches on ranges of thickness. Anything above 101 mm, or a negative value, gives 0.
            // A thickness of 0 is an uninsulated hatch.
            double correction = thickness switch
            {
                0 => 0.015,                    // Uninsulated
                > 0 and <= 25 => 0.006,
                > 25 and <= 50 => 0.003,
                > 50 and <= 101 => 0.0013,
                _ => 0.0
            };
            // For example, 30 mm gives 0.003 and 120 mm gives 0. A fractional value such as 101.5
            // also falls through to 0.
            DelatLoftThickness = correction;
        }

        /// <summary>
        /// Extra heat flow of the hatch over the ceiling, weighted by area: LoftFraction times
        /// (hatch U minus ceiling U). A hatch with a lower U than the ceiling gives a negative
        /// term.
        /// </summary>
        private double CalculateLoftHatchCorrection(double ceilingU)
        {
            double hatchU = GetHatchUValue();
            return LoftFraction * (hatchU - ceilingU);
        }

        private double GetHatchUValue()
        {
            // The HatchType text maps to a fixed hatch U. Unknown text counts as uninsulated, at
            // 4.0.
            return HatchType switch
            {
                "Uninsulated" => 4.0,
                "Insulated50mm" => 1.8,
                "Insulated100mm" => 1.0,
                _ => 4.0  // Default: uninsulated
            };
        }

        /// <summary>
        /// For flat roofs between steel beams: correction from flange psi and web bridging,
        /// depending on the user-chosen "off-ground joist flange" mode.
        /// </summary>
        private void CalculateBeamU_Old()
        {
            // A flange-psi form of the beam correction, separate from CalculateBeamU: twice the
            // flange psi plus a web term, divided by the spacing and clamped to the range 0 to 1.
            DeltaBeam = 0;
            // 1) Default no correction
            if (Elements == null || Elements.Count <= 2) return;

            // 2) Must have beam dims
            if (BeamDepth <= 0 || Beamspacing <= 0 || RUpper <= 0) return;

            // 3) Must have a bridging layer with high conduct
            var bridged = Elements.FirstOrDefault(e => e.IsBridged && e.BridgeConductivity >= 50);
            // Requires an element flagged IsBridged with a BridgeConductivity of at least 50.
            if (bridged == null) return;

            // DeltaFT = (2 * psiYV + psi0 * depth / R_upper) / spacing
            //   => the "2*psiYv" is for top and bottom flanges
            //   => the "psi0*(depth/R_upper)" is for web

            double beamSpacing = Beamspacing;      // mm
            double beamDepth = BeamDepth;        // mm
            // psiYV is 50 when the 50 flange flag is set, and 80 otherwise, including when neither
            // flag is set.
            double psiYV = OffGroundJoistFlange50 ? 50.0 : 80.0;
            const double psi0 = 1.2;

            double RFlange = RUpper;               // Total R above the beam
            if (RFlange <= 0) return;

            // For a flange psi of 50, depth 200, RUpper 4 and spacing 600: (100 + 1.2 × 200 / 4) /
            // 600 = 160/600 ≈ 0.2667.
            double deltaFT = (2.0 * psiYV + psi0 * beamDepth / RFlange) / beamSpacing;

            // Clamp and round
            deltaFT = Math.Max(0, Math.Min(deltaFT, 1));
            DeltaBeam = Math.Round(deltaFT, 4);
        }

        /// <summary>
        /// Step lookup by depth: 100 mm or less gives 0.6, up to 150 gives 0.9, up to 200 gives
        /// 1.2, up to 250 gives 1.4, and anything deeper gives 1.5. For example, 180 mm gives 1.2.
        /// </summary>
        private double GetPsiFromDepth(double depth_mm)
        {
            return depth_mm switch
            {
                <= 100 => 0.6,
                <= 150 => 0.9,
                <= 200 => 1.2,
                <= 250 => 1.4,
                _ => 1.5
            };
        }
        /// <summary>
        /// Writes DeltaBeam, the weight given to RUpper in the steel-beam blend. It needs more than
        /// two Elements and a positive depth, spacing and RUpper.
        /// </summary>
        private void CalculateBeamU()
        {
            DeltaBeam = 0;
            if (Elements == null || Elements.Count <= 2) return;

            if (BeamDepth <= 0 || Beamspacing <= 0 || RUpper <= 0) return;

            // Spacing enters as 600/s, so 600 mm gives 1 and 300 mm gives 2; depth enters per 100
            // mm.
            double s = Beamspacing;
            double L = BeamDepth;
            double ΔFT;

            // The two flange modes use different constant terms.
            if (OffGroundJoistFlange50)
                ΔFT = 0.8 * (RLower / RUpper) + 0.32 - 0.2 * (600.0 / s) - 0.04 * (L / 100.0);
            else
                ΔFT = 0.8 * (RLower / RUpper) + 0.24 - 0.2 * (600.0 / s) - 0.04 * (L / 100.0);

            // Clamp and round
            ΔFT = Math.Max(0, Math.Min(ΔFT, 1));
            // With RLower 2, RUpper 3, s 600 and L 200 under the 50 flange: 0.5333 + 0.32 − 0.2 −
            // 0.08 = 0.5733, while the other mode gives 0.4933. Values below 0 or above 1 are
            // clamped.
            DeltaBeam = Math.Round(ΔFT, 6);
        }

        /// <summary>
        /// Applies U-value correction for steel rail supports, if used.
        /// Formula: 1 - (σ / B).
        /// </summary>
        public double CalculateRailCorrectionFactor()
        {
            // Uses the ratio of rail width to rail spacing: 50 over 600 gives 1 − 0.0833 = 0.9167.
            // Missing values give 0.
            if (RailWidth > 0 && RailSpacing > 0)
            {
                double rWidth = RailWidth / RailSpacing;
                DelatRail = Math.Round(1 - rWidth, 4);
            }
            else
            {
                DelatRail = 0;
            }

            // Save the corrected value to the DelatRail property
            return DelatRail;
        }

        /// <summary>
        /// U-value for a roof with a tapered insulation layer, area-weighted over the
        /// rectangular and apex zones, plus a fixed 0.008 allowance.
        /// </summary>
        private double CalculateTaperedUValue()
        {
            // The tapered layer's own thickness is the base, and half of each zone's taper is
            // added to it.
            var taperedLayer = Elements[TaperedInsulationLayerIndex];
            double baseThicknessM = taperedLayer.Thickness / 1000.0;        // mm => m
            double taperThicknessM = TaperedThicknessRectangular / 1000.0;  // mm => m
            double taperedLambda = taperedLayer.ThermalConductivity;

            // Surface resistances plus every other layer
            double rOthers = 0.14;
            // rOthers starts at 0.14 for the two surfaces and adds thickness over conductivity for
            // every other layer with a positive conductivity. Layers with zero conductivity add
            // nothing.
            foreach (var element in Elements)
            {
                // This is an identity comparison, so only the tapered element itself is left out,
                // even if another element holds equal values.
                if (!ReferenceEquals(element, taperedLayer) && element.ThermalConductivity > 0)
                {
                    rOthers += element.Thickness / 1000.0 / element.ThermalConductivity;
                }
            }

            // Tapered layer taken at its mean thickness
            double rTapered = (baseThicknessM + taperThicknessM / 2.0) / taperedLambda;
            // A 100 mm layer with an 80 mm taper is taken as 0.14 m, which at 0.025 gives 5.6.
            // With rOthers at 0.5, uRect = 1/6.1 ≈ 0.164.
            double uRect = 1.0 / (rOthers + rTapered);
            // The apex zone uses the same base layer, with TaperedThicknessApex in place of the
            // rectangular taper.
            double rApex = (baseThicknessM + TaperedThicknessApex / 1000.0 / 2.0) / taperedLambda;
            double uApex = 1.0 / (rOthers + rApex);

            double areaRect = TaperedAreaRectangular;
            double areaApex = TaperedAreaApex;
            // With the default areas of 100 and 15, the rectangular zone carries 100/115 of the
            // weight.
            double totalArea = areaRect + areaApex;

            // With both zones at 0.164, the weighted U stays 0.164; adding 0.008 gives 0.172 after
            // rounding to 3 places. The caller replaces UValue with this only when it is positive.
            return Math.Round((areaRect * uRect + areaApex * uApex) / totalArea + 0.008, 3);
        }

        #endregion
    }
}
