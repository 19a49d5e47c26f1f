/*
 * Reads the material catalogue from the file shipped beside the test binaries and from a temporary
 * file, and checks that the flat list nests into a tree.
 */
using System;
using System.IO;
using System.Linq;
using UValueCalculator.Classes;
using Xunit;

namespace UValueCalculator.Tests
{
    public class MaterialLoaderTests
    {
        private static readonly string ShippedFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Material", "MasterMaterials.el");

        [Fact]
        public void ShippedFileLoadsEveryRowInTheNameLayout()
        {
            var materials = MaterialLoader.LoadMaterials(ShippedFile);

            // Only a lower bound on the row count, so rows added to the catalogue keep this
            // passing.
            Assert.True(materials.Count >= 12);
            var block = materials.Single(m => m.ElementName == "Dense concrete block");
            Assert.Equal(1.13, block.Conductivity);
            Assert.Equal(100, block.Thickness);
            Assert.Equal("Mortar", block.BridgeName);
            Assert.Equal(0.88, block.BridgeConductivity);
            // In this layout the description is expected to equal the element name.
            Assert.Equal(block.ElementName, block.Description);
            Assert.Contains(materials, m => m.ElementType == "Insulation");
        }

        [Fact]
        public void ShortRowsAndRowsWithoutIndexAreSkippedAndAMissingFileGivesNone()
        {
            var path = Path.GetTempFileName();
            // Of three rows only the last survives: the first has x where the index stands, and
            // the second ends after five columns.
            File.WriteAllLines(path, new[]
            {
                "g,Insulation,x,Name,0.03,,,100,30,,,,,,1030",
                "g,Insulation,1,Too short,0.03",
                "g,Insulation,2,Kept,0.03,,,100,30,,,,,,1030"
            });

            var materials = MaterialLoader.LoadMaterials(path);

            Assert.Equal("Kept", Assert.Single(materials).ElementName);
            // A path with no file behind it gives an empty list rather than an exception.
            Assert.Empty(MaterialLoader.LoadMaterials(path + ".missing"));
        }

        [Fact]
        public void GroupedMaterialsNestByNameThenType()
        {
            var materials = MaterialLoader.LoadMaterials(ShippedFile);

            var root = MaterialLoader.BuildGroupedMaterials(materials);

            var pir = root.Single(n => n.Name == "PIR board");
            // PIR board sits at the root by name, with a single type node under it that holds a
            // single element leaf.
            var leaf = Assert.Single(Assert.Single(pir.Children).Children);
            Assert.True(leaf.IsElement);
            Assert.Equal("PIR board", leaf.Material.ElementName);
        }
    }
}
