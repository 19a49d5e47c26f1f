/*
 * Declares the three heat flow directions, nested inside an Enums class.
 */
namespace UValueCalculator.Classes
{
    public class Enums
    {
        public enum HeatFlows
        {
            Up,
            Down,
            Horizontal
        }
    }
}
