namespace RFC
{
    /// <summary>
    /// The unit labels of the project's unit system, as results show them next to values.
    /// </summary>
    public partial class Units
    {
        /// <summary>
        /// How compact a unit label is: MIN writes powers as plain digits and angles as a degree
        /// sign (for legends and file columns), SHORT writes powers as superscripts and angles as
        /// "deg".
        /// </summary>
        public enum LabelLength
        {
            MIN,
            SHORT,
        }

        private bool IsImperial => System == UnitSystem.IMPERIAL_KSF || System == UnitSystem.IMPERIAL_PSF;

        /// <summary>
        /// The unit of lengths and displacements: "m" or "ft".
        /// </summary>
        public string length(LabelLength labelLength = LabelLength.SHORT)
        {
            return IsImperial ? "ft" : "m";
        }

        /// <summary>
        /// The unit of forces: "MN", "kN", "kips" or "lbs".
        /// </summary>
        public string force(LabelLength labelLength = LabelLength.SHORT)
        {
            switch (System)
            {
                case UnitSystem.METRIC_MPA: return "MN";
                case UnitSystem.METRIC_KPA: return "kN";
                case UnitSystem.IMPERIAL_KSF: return "kips";
                default: return "lbs";
            }
        }

        /// <summary>
        /// The unit of pressures: "MPa", "kPa", "ksf" or "psf".
        /// </summary>
        public string pressure(LabelLength labelLength = LabelLength.SHORT)
        {
            switch (System)
            {
                case UnitSystem.METRIC_MPA: return "MPa";
                case UnitSystem.METRIC_KPA: return "kPa";
                case UnitSystem.IMPERIAL_KSF: return "ksf";
                default: return "psf";
            }
        }

        /// <summary>
        /// The unit of stresses, the pressure unit.
        /// </summary>
        public string stress(LabelLength labelLength = LabelLength.SHORT)
        {
            return pressure(labelLength);
        }

        /// <summary>
        /// The unit of stress components (sigma xx, yy…), the pressure unit.
        /// </summary>
        public string sigma(LabelLength labelLength = LabelLength.SHORT)
        {
            return pressure(labelLength);
        }

        /// <summary>
        /// The unit of moments, force times length: "MN.m", "kN.m", "kips.ft" or "lbs.ft" (MIN), with
        /// a middle dot in SHORT.
        /// </summary>
        public string moment(LabelLength labelLength = LabelLength.SHORT)
        {
            return force(labelLength) + (labelLength == LabelLength.MIN ? "." : "\u00B7") + length(labelLength);
        }

        /// <summary>
        /// The unit of unit weights, force per cubic length: "MN/m3" (MIN) or "MN/m³" (SHORT).
        /// </summary>
        public string unit_weight(LabelLength labelLength = LabelLength.SHORT)
        {
            return force(labelLength) + "/" + length(labelLength) + Power(3, labelLength);
        }

        /// <summary>
        /// The unit of angles: "°" (MIN) or "deg" (SHORT).
        /// </summary>
        public string angle(LabelLength labelLength = LabelLength.SHORT)
        {
            return labelLength == LabelLength.MIN ? "\u00B0" : "deg";
        }

        /// <summary>
        /// The unit of permeabilities: length per the project's permeability time unit ("m/s",
        /// "ft/d"…).
        /// </summary>
        public string permeability(LabelLength labelLength = LabelLength.SHORT)
        {
            return length(labelLength) + "/" + TimeLabel(PermeabilityTime);
        }

        /// <summary>
        /// The unit of discharge velocities (Darcy flux): length per the permeability time unit.
        /// </summary>
        public string flux(LabelLength labelLength = LabelLength.SHORT)
        {
            return permeability(labelLength);
        }

        /// <summary>
        /// The unit of flow rates through a section: cubic length per the permeability time unit
        /// ("m3/s" in MIN, "m³/s" in SHORT).
        /// </summary>
        public string flow_rate(LabelLength labelLength = LabelLength.SHORT)
        {
            return length(labelLength) + Power(3, labelLength) + "/" + TimeLabel(PermeabilityTime);
        }

        /// <summary>
        /// The unit of velocities of dynamic analyses, which run in seconds: "m/s" or "ft/s".
        /// </summary>
        public string velocity(LabelLength labelLength = LabelLength.SHORT)
        {
            return length(labelLength) + "/s";
        }

        /// <summary>
        /// The unit of accelerations of dynamic analyses: "m/s2" (MIN) or "m/s²" (SHORT).
        /// </summary>
        public string acceleration(LabelLength labelLength = LabelLength.SHORT)
        {
            return length(labelLength) + "/s" + Power(2, labelLength);
        }

        private static string Power(int power, LabelLength labelLength)
        {
            if (labelLength == LabelLength.MIN)
                return power.ToString();
            return power == 2 ? "\u00B2" : "\u00B3";
        }

        private static string TimeLabel(TimeUnit time)
        {
            switch (time)
            {
                case TimeUnit.MINUTE: return "min";
                case TimeUnit.HOUR: return "h";
                case TimeUnit.DAY: return "d";
                case TimeUnit.YEAR: return "yr";
                default: return "s";
            }
        }
    }
}
