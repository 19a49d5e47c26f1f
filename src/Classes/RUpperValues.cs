/*
 * RUpperValues holds one heat-flow path: its area fraction F, starting at 1, and the series
 * resistances that R sums.
 */
using System.Collections.Generic;
using System.Linq;

namespace UValueCalculator.Classes;

public class PathValues
{
    public double Fraction { get; set; }
    public double Value { get; set; }
}

public class RUpperValues
{
	public double F { get; set; } = 1;
	public List<double> Resistances { get; set; } = new();
	public double R => Resistances.Sum();
}
