// Stand-in for the maker's unit types and small utilities (AC.Shared.Utility: IUnit, Length, Area, Volume, Mass, UnitsOfMeasurement, Pair).
using System;
using System.Globalization;

namespace AC.Shared.Utility
{
    public enum UnitsOfMeasurement { Metric, Imperial }

    /// <summary>A physical quantity kept in its base unit (mm, mm², mm³, kg).</summary>
    public interface IUnit
    {
    }

    public struct Length : IUnit
    {
        public static readonly Length Zero = new Length();

        Length(double millimeters) { Millimeters = millimeters; }

        public double Millimeters { get; }

        public static implicit operator Length(double millimeters) { return new Length(millimeters); }
        public static implicit operator double(Length length) { return length.Millimeters; }

        /// <summary>Splits into feet, inches and a numerator of 1/denominator inch, rounded to the nearest fraction.</summary>
        public void GetFeetAndInches(out bool onlyInches, out int feet, out int inches, out int numerator, int denominator)
        {
            long parts = (long)Math.Round(Math.Abs(Millimeters) / 25.4 * denominator);
            feet = (int)(parts / (12L * denominator));
            inches = (int)(parts / denominator % 12);
            numerator = (int)(parts % denominator);
            onlyInches = feet == 0;
        }

        /// <summary>Metric: millimetres ("20"); imperial: feet and inches to 1/16 ("1'-2 1/2\"").</summary>
        public string ToString(UnitsOfMeasurement units)
        {
            if (units == UnitsOfMeasurement.Metric) return Millimeters.ToString("0.#", CultureInfo.InvariantCulture);
            GetFeetAndInches(out bool onlyInches, out int feet, out int inches, out int numerator, 16);
            int d = 16;
            while (numerator != 0 && numerator % 2 == 0) { numerator /= 2; d /= 2; }
            string text = (Millimeters < 0 ? "-" : "") + (onlyInches ? "" : feet + "'-") + inches + (numerator != 0 ? " " + numerator + "/" + d : "") + "\"";
            return text;
        }

        public override string ToString() { return ToString(UnitsOfMeasurement.Metric); }
    }

    public struct Area : IUnit
    {
        Area(double millimetersSquared) { MillimetersSquared = millimetersSquared; }
        public double MillimetersSquared { get; }
        public static implicit operator Area(double millimetersSquared) { return new Area(millimetersSquared); }
        public static implicit operator double(Area area) { return area.MillimetersSquared; }
    }

    public struct Volume : IUnit
    {
        Volume(double millimetersCubed) { MillimetersCubed = millimetersCubed; }
        public double MillimetersCubed { get; }
        public static implicit operator Volume(double millimetersCubed) { return new Volume(millimetersCubed); }
        public static implicit operator double(Volume volume) { return volume.MillimetersCubed; }
    }

    public struct Mass : IUnit
    {
        Mass(double kilograms) { Kilograms = kilograms; }
        public double Kilograms { get; }
        public static implicit operator Mass(double kilograms) { return new Mass(kilograms); }
        public static implicit operator double(Mass mass) { return mass.Kilograms; }
    }

    public class Pair<T1, T2>
    {
        public Pair(T1 first, T2 second) { First = first; Second = second; }
        public T1 First { get; }
        public T2 Second { get; }
    }
}
