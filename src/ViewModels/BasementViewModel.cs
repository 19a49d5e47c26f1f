using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using UValueCalculator.Classes;
using UValueCalculator.Classes.BasElemenets;
using BasementTypes = UValueCalculator.Classes.Basement.BasementTypes;

namespace UValueCalculator.ViewModels
{
    /// <summary>
    /// View model for the basement view. It keeps the basement's layer list framed by the surface
    /// resistance layers and recalculates whenever an input or a layer changes.
    /// </summary>
    public class BasementViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// While true, the change handlers return at once, so bulk edits of the layers run without
        /// a calculation per edit.
        /// </summary>
        private bool _isApplyingDefaults;

        public Basement Basement { get; }

        public IEnumerable<BasementTypes> BasementTypesList => Enum.GetValues(typeof(BasementTypes)).Cast<BasementTypes>();

        public IEnumerable<string> GroundTypesList => new[] { "Clay/Silt", "Sand/Gravel", "Rock", "User Defined" };

        /// <summary>
        /// A null basement is the view's fallback: it gets a new Basement and leaves the selected
        /// entry alone.
        /// </summary>
        public BasementViewModel(Basement basement = null)
        {
            Basement = basement ?? new Basement();
            Basement.PropertyChanged += Basement_PropertyChanged;
            Basement.Elements.ListChanged += Elements_ListChanged;

            if (basement != null)
            {
                UValueInfo uinfo = CurrentData.Instance.SelectedUinfo;
                if (uinfo != null) uinfo.Type = Basement.BasementType.ToString();
                UpdateFixedLayers();
                Calculate();
            }
        }

        private void Basement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Calculate raises these output properties itself.
            if (_isApplyingDefaults ||
                e.PropertyName == nameof(Basement.UValue) ||
                e.PropertyName == nameof(Basement.UValueRounded) ||
                e.PropertyName == nameof(Basement.UValueRounded4))
            {
                return;
            }

            if (e.PropertyName == nameof(Basement.BasementType))
            {
                UValueInfo uinfo = CurrentData.Instance.SelectedUinfo;
                if (uinfo != null) uinfo.Type = Basement.BasementType.ToString();
                if (IsBreTestMode)
                {
                    ApplyBreDefaults();
                    return;
                }
            }

            UpdateFixedLayers();
            Calculate();
        }

        private void Elements_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (_isApplyingDefaults) return;
            Calculate();
        }

        /// <summary>
        /// Keeps "Internal Surface Resistance" first and "External Surface Resistance" last, with
        /// the basement's Rsi and Rse.
        /// </summary>
        private void UpdateFixedLayers()
        {
            bool prev = _isApplyingDefaults;
            _isApplyingDefaults = true;
            try
            {
                var intLayer = Basement.Elements.FirstOrDefault(e => e.Name == "Internal Surface Resistance");
                if (intLayer == null)
                {
                    intLayer = new UElement { Name = "Internal Surface Resistance", Category = "ISA", IsSurfaceLayer = true };
                    Basement.Elements.Insert(0, intLayer);
                }
                else if (Basement.Elements.IndexOf(intLayer) != 0)
                {
                    Basement.Elements.Remove(intLayer);
                    Basement.Elements.Insert(0, intLayer);
                }
                intLayer.ThermalResistance = Basement.Rsi;

                var extLayer = Basement.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
                if (extLayer == null)
                {
                    extLayer = new UElement { Name = "External Surface Resistance", Category = "ESA", IsSurfaceLayer = true };
                    Basement.Elements.Add(extLayer);
                }
                else if (Basement.Elements.IndexOf(extLayer) != Basement.Elements.Count - 1)
                {
                    Basement.Elements.Remove(extLayer);
                    Basement.Elements.Add(extLayer);
                }
                extLayer.ThermalResistance = Basement.Rse;
            }
            finally
            {
                _isApplyingDefaults = prev;
            }
        }

        /// <summary>
        /// Adds a layer from a material, built as FloorViewModel builds it, just above the
        /// external surface.
        /// </summary>
        public void AddLayerFromMaterial(MaterialElement material)
        {
            if (material == null) return;

            var layer = FloorViewModel.LayerFromMaterial(material, "Basement");

            _isApplyingDefaults = true;
            var externalLayer = Basement.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
            if (externalLayer != null)
            {
                Basement.Elements.Insert(Basement.Elements.IndexOf(externalLayer), layer);
            }
            else
            {
                Basement.Elements.Add(layer);
            }
            _isApplyingDefaults = false;

            Calculate();
        }

        private void Calculate()
        {
            if (_isApplyingDefaults) return;
            UValueInfo uinfo = CurrentData.Instance.SelectedUinfo;
            try
            {
                // DoCalcNow is raised only for the duration of the calculation.
                if (uinfo != null) uinfo.DoCalcNow = true;
                Basement.CalculationUValue();
            }
            finally
            {
                if (uinfo != null) uinfo.DoCalcNow = false;
            }
        }

        #region BRE Mode

        private bool _isBreTestMode;
        public bool IsBreTestMode
        {
            get => _isBreTestMode;
            set
            {
                if (_isBreTestMode != value)
                {
                    _isBreTestMode = value;
                    OnPropertyChanged();
                    var info = CurrentData.Instance.SelectedUinfo;
                    if (info != null) info.UseDefault = _isBreTestMode;
                    if (_isBreTestMode) ApplyBreDefaults();
                }
            }
        }

        /// <summary>
        /// BElements reads UseDefault and Type ("Heated") from the selected entry; a heated
        /// basement takes its floor and wall layers only where they are included.
        /// </summary>
        private void ApplyBreDefaults()
        {
            var info = CurrentData.Instance.SelectedUinfo;
            if (info == null) return;

            _isApplyingDefaults = true;
            try
            {
                info.UseDefault = true;
                info.Type = Basement.BasementType.ToString();
                if (Basement.BasementType == BasementTypes.Heated)
                {
                    Basement.IncludeFloor = true;
                    Basement.IncludeWalls = true;
                }

                var elements = new BElements();
                elements.HandleBasementDefaults();
                elements.ManageBasementElements();
            }
            finally
            {
                _isApplyingDefaults = false;
            }
            UpdateFixedLayers();
            Calculate();
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string prop = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
