using System;

namespace RFC
{
    /// <summary>
    /// The kinds of quantity a value can have, which decide how it converts between unit systems.
    /// </summary>
    public class Unit
    {
        public enum UnitType
        {
            none,
            angle,
            pressure,
            Stress,
            UnitWeight,
            pPRESSURE,
            pDRAIN_FLOXITY,
            pPERCENT,
            pPOST_COMPR_STRESS,
            pDIMENSIONLESS,
            pONE_OVER_LENGTH,
        }
    }

    /// <summary>
    /// A project's unit system. Defaults and conversions start from the metric base units: MPa for
    /// pressure, MN/m³ for unit weight, 1/MPa for compressibility and m/s for permeability.
    /// </summary>
    public partial class Units
    {
        /// <summary>
        /// The unit systems a project can use.
        /// </summary>
        public enum UnitSystem
        {
            METRIC_MPA,
            METRIC_KPA,
            IMPERIAL_KSF,
            IMPERIAL_PSF,
        }

        /// <summary>
        /// The time unit of permeabilities.
        /// </summary>
        public enum TimeUnit
        {
            SECOND,
            MINUTE,
            HOUR,
            DAY,
            YEAR,
        }

        private const double METRES_PER_FOOT = 0.3048;
        private const double NEWTONS_PER_POUND = 4.4482216152605;

        private readonly double _lengthPerMetre;
        private readonly double _pressurePerMPa;
        private readonly double _unitWeightPerMNm3;

        public Units(UnitSystem system, TimeUnit permeabilityTime = TimeUnit.SECOND)
        {
            System = system;
            PermeabilityTime = permeabilityTime;
            bool imperial = system == UnitSystem.IMPERIAL_KSF || system == UnitSystem.IMPERIAL_PSF;
            _lengthPerMetre = imperial ? 1 / METRES_PER_FOOT : 1;
            // Force per MN: MN, kN, kips or lbs.
            double forcePerMN;
            switch (system)
            {
                case UnitSystem.METRIC_MPA: forcePerMN = 1; break;
                case UnitSystem.METRIC_KPA: forcePerMN = 1e3; break;
                case UnitSystem.IMPERIAL_KSF: forcePerMN = 1e3 / NEWTONS_PER_POUND; break;
                default: forcePerMN = 1e6 / NEWTONS_PER_POUND; break;
            }
            _pressurePerMPa = forcePerMN / (_lengthPerMetre * _lengthPerMetre);
            _unitWeightPerMNm3 = _pressurePerMPa / _lengthPerMetre;
            UseLargeDefaults = system == UnitSystem.METRIC_MPA;
        }

        public UnitSystem System { get; private set; }

        /// <summary>
        /// The unit system's name, as the compute file gives it.
        /// </summary>
        public string Name
        {
            get
            {
                switch (System)
                {
                    case UnitSystem.METRIC_MPA: return "Metric, stress as MPa";
                    case UnitSystem.METRIC_KPA: return "Metric, stress as kPa";
                    case UnitSystem.IMPERIAL_KSF: return "Imperial, stress as ksf";
                    default: return "Imperial, stress as psf";
                }
            }
        }

        public TimeUnit PermeabilityTime { get; private set; }

        /// <summary>
        /// True where strengths are usually entered as large numbers of the base pressure (rock
        /// defaults); false where soil defaults apply.
        /// </summary>
        public bool UseLargeDefaults { get; set; }

        #region Defaults from base units

        /// <summary>
        /// A pressure given in MPa, in this system's pressure unit.
        /// </summary>
        public double convert_pressure(double valueMPa, int digits)
        {
            return Round(valueMPa * _pressurePerMPa, digits);
        }

        /// <summary>
        /// A pressure given in the unit that the label names ("MPa", "kPa", "ksf" or "psf", as the
        /// short label of a <see cref="pressure"/>-like label), in this system's pressure unit.
        /// </summary>
        public double convert_pressure(double value, Func<LabelLength, string> unit)
        {
            double unitPerMPa;
            switch (unit(LabelLength.SHORT))
            {
                case "kPa": unitPerMPa = 1e3; break;
                case "ksf": unitPerMPa = 1e3 / NEWTONS_PER_POUND * METRES_PER_FOOT * METRES_PER_FOOT; break;
                case "psf": unitPerMPa = 1e6 / NEWTONS_PER_POUND * METRES_PER_FOOT * METRES_PER_FOOT; break;
                default: unitPerMPa = 1; break;
            }
            return value / unitPerMPa * _pressurePerMPa;
        }

        /// <summary>
        /// A unit weight given in MN/m³, in this system's unit weight unit.
        /// </summary>
        public double convert_unit_weight(double valueMNm3, int digits)
        {
            return Round(valueMNm3 * _unitWeightPerMNm3, digits);
        }

        /// <summary>
        /// A compressibility given in 1/MPa, in one over this system's pressure unit.
        /// </summary>
        public double convert_one_over_pressure(double valuePerMPa, int digits)
        {
            return Round(valuePerMPa / _pressurePerMPa, digits);
        }

        /// <summary>
        /// A permeability given in m/s, in this system's length unit per its permeability time unit.
        /// </summary>
        public double convert_permeability(double valueMetresPerSecond, int digits)
        {
            return Round(valueMetresPerSecond * _lengthPerMetre * SecondsPer(PermeabilityTime), digits);
        }

        #endregion

        #region Conversions between systems

        /// <summary>
        /// Converts a value of the given kind from one unit system to another, rounded to
        /// <paramref name="digits"/> decimals.
        /// </summary>
        public static double SpecialConversions(double value, Units oldUnit, Units newUnit, Unit.UnitType type, int digits)
        {
            return Round(SpecialConversions(value, oldUnit, newUnit, type), digits);
        }

        /// <summary>
        /// Converts a value of the given kind from one unit system to another.
        /// </summary>
        public static double SpecialConversions(double value, Units oldUnit, Units newUnit, Unit.UnitType type)
        {
            return value * newUnit.FactorFromBase(type) / oldUnit.FactorFromBase(type);
        }

        /// <summary>
        /// Converts a permeability from one unit system (length and time unit) to another.
        /// </summary>
        public static double PermeabilitySpecialConversions(double value, Units oldUnit, Units newUnit, int digits)
        {
            return Round(SpecialConversions(value, oldUnit, newUnit, Unit.UnitType.pDRAIN_FLOXITY), digits);
        }

        /// <summary>
        /// A permeability in the project's units (length per permeability time unit) in the global
        /// units the solver works in (length per second).
        /// </summary>
        public static double PermeabilitySpecialConversions_GlobalUnits(Units projectUnits, double value)
        {
            return value / SecondsPer(projectUnits.PermeabilityTime);
        }

        /// <summary>
        /// A permeability from the project's units to the global ones (length per second), or back
        /// when <paramref name="toProjectUnits"/> is set.
        /// </summary>
        public static double PermeabilitySpecialConversions_GlobalUnits(Units projectUnits, double value, bool toProjectUnits)
        {
            return toProjectUnits ? value * SecondsPer(projectUnits.PermeabilityTime) : PermeabilitySpecialConversions_GlobalUnits(projectUnits, value);
        }

        /// <summary>
        /// The factor that turns a time in the global unit (seconds) into the permeability time unit.
        /// </summary>
        public static double getConvFactor_GlobalToPermeabilityTimeUnits(Units projectUnits)
        {
            return 1.0 / SecondsPer(projectUnits.PermeabilityTime);
        }

        /// <summary>
        /// The factor that turns a time in the permeability time unit into seconds.
        /// </summary>
        public static double getConvFactor_permeabilityTimeToSIBaseUnit(Units projectUnits)
        {
            return SecondsPer(projectUnits.PermeabilityTime);
        }

        #endregion

        private double FactorFromBase(Unit.UnitType type)
        {
            switch (type)
            {
                case Unit.UnitType.pressure:
                case Unit.UnitType.Stress:
                case Unit.UnitType.pPRESSURE:
                    return _pressurePerMPa;
                case Unit.UnitType.UnitWeight:
                    return _unitWeightPerMNm3;
                case Unit.UnitType.pPOST_COMPR_STRESS:
                    return 1 / _pressurePerMPa;
                case Unit.UnitType.pONE_OVER_LENGTH:
                    return 1 / _lengthPerMetre;
                case Unit.UnitType.pDRAIN_FLOXITY:
                    return _lengthPerMetre * SecondsPer(PermeabilityTime);
                default:
                    return 1;
            }
        }

        private static double SecondsPer(TimeUnit time)
        {
            switch (time)
            {
                case TimeUnit.MINUTE: return 60;
                case TimeUnit.HOUR: return 3600;
                case TimeUnit.DAY: return 86400;
                case TimeUnit.YEAR: return 31536000;
                default: return 1;
            }
        }

        /// <summary>
        /// Rounds to the given number of decimals, keeping at least that many decimals after the
        /// leading zeros of a value below one, so that small values in large units are not lost.
        /// </summary>
        private static double Round(double value, int digits)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
                return value;
            int exponent = (int)Math.Floor(Math.Log10(Math.Abs(value)));
            int decimals = Math.Min(15, Math.Max(digits, digits - exponent));
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }
    }
}
