/*
 * Keeps one shared object holding the open project, cached material lists and the selected U-value
 * entry, so every part of the program reads and changes the same state. The single instance is
 * built in the static constructor and reached through Instance, since the constructor is private.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Xml.Serialization;

namespace UValueCalculator.Classes
{
    public class CurrentData
    {

        [XmlIgnore]
        private static readonly CurrentData _instance;
        /// <summary>
        /// The static constructor runs once before Instance is first read, so Instance never
        /// returns null.
        /// </summary>
        static CurrentData()
        {
            _instance = new CurrentData();
        }

        //Объект типа UPoj работа с данными
        private UProj _uproj = new UProj();

        public List<MaterialElement> CachedMaterials { get; set; } = new List<MaterialElement>();

        public System.Collections.ObjectModel.ObservableCollection<MaterialNode> CachedGroupedMaterials { get; set; }
            = new System.Collections.ObjectModel.ObservableCollection<MaterialNode>();



        private CurrentData()
        {
            //ничего не делаем
        }

        public static CurrentData Instance
        {

            get
            {
                return _instance;

            }
        }

        //Объект типа UPoj работа с данными
        public UProj Uproj { get => _uproj; set => _uproj = value; }
        public UValueInfo SelectedUinfo { get; set; }

        public bool IsBreDefaultsMode { get; set; }

    }
}
