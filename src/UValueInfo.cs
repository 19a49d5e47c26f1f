/*
 * Holds one U-value element: its computed value with rounded views, a name and entity kind,
 * construction inputs, layer arrays and per-element construction objects. Name, Type, UseDefault
 * and DoCalcNow raise PropertyChanged through OnPropertyChanged only when their value actually
 * changes, so bound views refresh; the other auto-properties change without notice. Clone builds a
 * new instance from the current values, giving the four SAP arrays their own copies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using UValueCalculator.Classes;

namespace UValueCalculator
{
    public class UValueInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// The attribute targets the event's backing delegate field, so serializers that honour
        /// NonSerialized skip the subscriber list.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument from a setter, CallerMemberName supplies the calling property's name;
        /// with no subscribers the null-conditional call does nothing.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true only when the value differed and the event was raised, letting a setter
        /// skip follow-up work when nothing changed.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // EqualityComparer<T>.Default handles null references and value types without boxing.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public double UValue { get; set; }

        /// <summary>
        /// Example: a UValue of 0.28467 reads as 0.28 here and 0.2847 from UValueRounded4; both are
        /// recomputed on each read.
        /// </summary>
        public double UValueRounded => Math.Round(UValue, 2);
        public double UValueRounded4 => Math.Round(UValue, 4);

        public string UValueId { get; set; }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                // Returning early on an equal string keeps bindings from being notified when the
                // same name is assigned again.
                if (_name == value) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public enum EntityTypes
        {
            Basement,
            Wall,
            Roof,
            Floor,
            Window
        }

        public EntityTypes EntityType { get; set; }

        private string _Type;

        public string Type
        {
            get => _Type;
            set
            {
                if (value == _Type) return;
                _Type = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts false; unlike Name and Type, Clone does not copy it.
        /// </summary>
        private bool _UseDefault = false;

        public bool UseDefault
        {
            get => _UseDefault;
            set
            {
                if (value == _UseDefault) return;
                _UseDefault = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Starts true on every new instance, including one produced by Clone.
        /// </summary>
        private bool _DoCalcNow = true;

        public bool DoCalcNow
        {
            get => _DoCalcNow;
            set
            {
                if (value == _DoCalcNow) return;
                _DoCalcNow = value;
                OnPropertyChanged();
            }
        }


        #region UValue Algorithm Properties

        //MF Construction properties
        public string PropMFDescription { get; set; }
        public double PropMFScalingFactor { get; set; }
        public double PropMFThermalConductivity { get; set; }
        public double PropMFNoOfFasteners { get; set; }
        public double PropMFCrossSectionalArea { get; set; }
        public double PropMFCorrection { get; set; }
        public bool PropMFCalculate { get; set; }
        public double PropMFHorizontalCentres { get; set; }
        public double PropMFVerticalCentres { get; set; }
        public double PropMFRecess { get; set; }
        public int PropMFLayerID { get; set; }

        public string PropertyFileName { get; set; }

        public UWall Wall { get; set; }

        public URoof Roof { get; set; }

        public UFloor Floor { get; set; }

        public Basement Basement { get; set; }

        public UWindow Window { get; set; }

        public double[] ResistanceSAP { get; set; }
        public double[] ConductivitySAP { get; set; }
        public double[] ThicknessSAP { get; set; }
        public double[] ElementDescSAP { get; set; }

        #endregion



        public UValueInfo Clone()
        {
            // The initializer runs the Name and Type setters on a fresh object with no
            // subscribers, so no change events fire while copying.
            UValueInfo clone = new UValueInfo()
            {
                UValue = UValue,
                UValueId = UValueId,
                Name = Name,
                EntityType = EntityType,
                Type = Type,

                // MF props
                PropMFDescription = PropMFDescription,
                PropMFScalingFactor = PropMFScalingFactor,
                PropMFThermalConductivity = PropMFThermalConductivity,
                PropMFNoOfFasteners = PropMFNoOfFasteners,
                PropMFCrossSectionalArea = PropMFCrossSectionalArea,
                PropMFCorrection = PropMFCorrection,
                PropMFCalculate = PropMFCalculate,
                PropMFHorizontalCentres = PropMFHorizontalCentres,
                PropMFVerticalCentres = PropMFVerticalCentres,
                PropMFRecess = PropMFRecess,
                PropMFLayerID = PropMFLayerID,

                PropertyFileName = PropertyFileName,

                Wall = Wall,
                Roof = Roof,
                Floor = Floor,
                Basement = Basement,
                Window = Window,
            };

            // ToArray yields a new array, so edits to the clone's elements leave the source
            // untouched; a null array stays null.
            clone.ResistanceSAP = ResistanceSAP?.ToArray();
            clone.ConductivitySAP = ConductivitySAP?.ToArray();
            clone.ThicknessSAP = ThicknessSAP?.ToArray();
            clone.ElementDescSAP = ElementDescSAP?.ToArray();

            return clone;
        }
    }
}
