namespace UValueCalculator.SharedFunctions
{
    /// <summary>
    /// Utility class for U-value calculations.
    /// </summary>
    public static class UValueFunctions
    {
        /// <summary>
        /// Provides the air space resistances required for the U-value calculation.
        /// </summary>
        /// <returns>A 2D array of double values representing the air space resistances.</returns>
        /// <remarks>
        /// This method initialises and returns a 9x4 array containing various air space resistances,
        /// which are used in the calculation of U-values for different configurations.
        /// </remarks>
        public static double[,] AirSpaceResistances()
        {
            // Row 0 is all zeros and serves as a no air space entry.
            double[,] table = new double[9, 4];
            table.SetValue(0.0, 0, 0);
            table.SetValue(0.0, 0, 1);
            table.SetValue(0.0, 0, 2);
            table.SetValue(0.0, 0, 3);
            // Column 0 is the air-space thickness and columns 1 to 3 are resistances for that
            // thickness; thickness rises from 5 to 300 by row.
            table.SetValue(5.0, 1, 0);
            table.SetValue(0.11, 1, 1);
            table.SetValue(0.11, 1, 2);
            table.SetValue(0.11, 1, 3);
            table.SetValue(7.0, 2, 0);
            table.SetValue(0.13, 2, 1);
            table.SetValue(0.13, 2, 2);
            table.SetValue(0.13, 2, 3);
            table.SetValue(10.0, 3, 0);
            table.SetValue(0.15, 3, 1);
            table.SetValue(0.15, 3, 2);
            table.SetValue(0.15, 3, 3);
            // From 15 onwards the three resistance columns differ; column 1 stays at 0.16 from 15
            // to 300 while column 3 keeps rising to 0.23.
            table.SetValue(15.0, 4, 0);
            table.SetValue(0.16, 4, 1);
            table.SetValue(0.17, 4, 2);
            table.SetValue(0.17, 4, 3);
            table.SetValue(25.0, 5, 0);
            table.SetValue(0.16, 5, 1);
            table.SetValue(0.18, 5, 2);
            table.SetValue(0.19, 5, 3);
            table.SetValue(50.0, 6, 0);
            table.SetValue(0.16, 6, 1);
            table.SetValue(0.18, 6, 2);
            table.SetValue(0.21, 6, 3);
            table.SetValue(100.0, 7, 0);
            table.SetValue(0.16, 7, 1);
            table.SetValue(0.18, 7, 2);
            table.SetValue(0.22, 7, 3);
            table.SetValue(300.0, 8, 0);
            table.SetValue(0.16, 8, 1);
            table.SetValue(0.18, 8, 2);
            table.SetValue(0.23, 8, 3);
            return table;
        }

        /// <summary>
        /// Provides the surface resistances required for calculations.
        /// </summary>
        /// <returns>A 2D array of double values representing the surface resistances for different scenarios.</returns>
        /// <remarks>
        /// This method initialises and returns a 3x3 array containing predefined surface resistance values,
        /// which are used in various calculations.
        /// </remarks>
        public static double[,] SurfaceResistances()
        {
            // Row 1 holds 0.04 in every column, the same value whatever the column choice.
            double[,] table = new double[3, 3];
            table.SetValue(0.1, 0, 0);
            table.SetValue(0.13, 0, 1);
            table.SetValue(0.17, 0, 2);
            table.SetValue(0.04, 1, 0);
            table.SetValue(0.04, 1, 1);
            table.SetValue(0.04, 1, 2);
            // Row 2 matches row 0 except for a zero first column.
            table.SetValue(0.0, 2, 0);
            table.SetValue(0.13, 2, 1);
            table.SetValue(0.17, 2, 2);
            return table;
        }

        /// <summary>
        /// Provides the bridging layer properties for different materials.
        /// </summary>
        /// <returns>A 2D array containing bridging layer properties for various materials.</returns>
        /// <remarks>
        /// This method initialises and returns a 11x5 array containing bridging properties for materials such as Softwood,
        /// Hardwood, Mortar, Steel Studs, and Concrete. Each row contains the material name followed by its numeric properties,
        /// which are used in bridging calculations.
        /// </remarks>
        public static string[,] BridgingLayers()
        {
            // All values are stored as strings and must be parsed by callers; name is column 0,
            // numeric properties are columns 1 to 4.
            string[,] table = new string[11, 5];
            // Row 0 is the no bridging entry, with zeros in every numeric column.
            table.SetValue("None", 0, 0);
            table.SetValue("0.0", 0, 1);
            table.SetValue("0.0", 0, 2);
            table.SetValue("0.0", 0, 3);
            table.SetValue("0.0", 0, 4);
            table.SetValue("Softwood (Typical Density 500 kg/m2)", 1, 0);
            table.SetValue("0.13", 1, 1);
            table.SetValue("0.0", 1, 2);
            table.SetValue("0.0", 1, 3);
            table.SetValue("38.0", 1, 4);
            table.SetValue("Hardwood (Typical Density 700 kg/m2)", 2, 0);
            table.SetValue("0.18", 2, 1);
            table.SetValue("0.0", 2, 2);
            table.SetValue("0.0", 2, 3);
            table.SetValue("38.0", 2, 4);
            table.SetValue("Mortar (Outer Leaves)", 3, 0);
            table.SetValue("0.94", 3, 1);
            table.SetValue("1750", 3, 2);
            table.SetValue("0.0", 3, 3);
            table.SetValue("10.0", 3, 4);
            table.SetValue("Mortar (Inner Leaves)", 4, 0);
            table.SetValue("0.88", 4, 1);
            table.SetValue("1750", 4, 2);
            table.SetValue("0.0", 4, 3);
            table.SetValue("10.0", 4, 4);
            table.SetValue("Steel Studs", 5, 0);
            table.SetValue("0.0", 5, 1);
            table.SetValue("0.0", 5, 2);
            table.SetValue("0.0", 5, 3);
            // Metal rows use "0" rather than "0.0" in column 4; both parse to zero.
            table.SetValue("0", 5, 4);
            table.SetValue("Mild Steel", 6, 0);
            table.SetValue("50.0", 6, 1);
            table.SetValue("0.0", 6, 2);
            table.SetValue("0.0", 6, 3);
            table.SetValue("0", 6, 4);
            table.SetValue("Stainless Steel", 7, 0);
            table.SetValue("17.0", 7, 1);
            table.SetValue("0.0", 7, 2);
            table.SetValue("0.0", 7, 3);
            table.SetValue("0", 7, 4);
            table.SetValue("Aluminium", 8, 0);
            table.SetValue("160.0", 8, 1);
            table.SetValue("0.0", 8, 2);
            table.SetValue("0.0", 8, 3);
            table.SetValue("0", 8, 4);
            table.SetValue("Plaster Dabs", 9, 0);
            table.SetValue("0.43", 9, 1);
            table.SetValue("0.0", 9, 2);
            table.SetValue("0.03488", 9, 3);
            table.SetValue("25.0", 9, 4);
            // This name ends with a trailing space, so exact string comparison against "Concrete"
            // will not match it.
            table.SetValue("Concrete ", 10, 0);
            table.SetValue("1.13", 10, 1);
            table.SetValue("2400", 10, 2);
            table.SetValue("0.0", 10, 3);
            table.SetValue("0.0", 10, 4);
            return table;
        }
    }
}
