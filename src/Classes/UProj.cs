/*
 * Describes one project by its name, file name, creation date and a list of U-value entries; the
 * constructor creates that list empty, so callers can add to it at once.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Xml.Serialization;


namespace UValueCalculator.Classes
{
    public class UProj
    {
        //Дата создания проекта
        private DateTime _dateCteated;

        //Список контроля
        public List<UValueInfo> SAPUValues { get; set; } 
        //Имя файла проекта
        public string FileName { get; set; }
        //Название проекта
        private string _name = "";
        /// <summary>
        /// Assigning the value already held returns early, so setting the same name or date leaves
        /// the field untouched.
        /// </summary>
        public string Name { get => _name; set {if (value == _name) return; _name = value; } }
        public DateTime DateCteated { get => _dateCteated; set { if (value == _dateCteated) return; _dateCteated = value; } }

        public UProj()
        {
            SAPUValues = new List<UValueInfo>();
        }

        public void LoadDataFromFile(string filePath)
        {
        }

        public void SaveDataToFile(string filePath)
        {
        }
    }
}
