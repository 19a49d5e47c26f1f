/*
 * Tree node holding a display name, an arbitrary tag object and child nodes.
 */
using System.Collections.Generic;

namespace UValueCalculator.Views
{
    public class TreeItem
    {
        public string Name { get; set; }
        public object Tag { get; set; }
        public List<TreeItem> Children { get; set; } = new List<TreeItem>();
    }
}
