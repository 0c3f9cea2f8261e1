namespace RFC
{
    /// <summary>
    /// How pore pressures are found. The files spell some methods in several ways; each other spelling
    /// is an alias with the same value.
    /// </summary>
    public enum GWMethod
    {
        /// <summary>No groundwater.</summary>
        Disabled = 0,
        /// <summary>Pore pressures from piezometric surfaces; below them the ground is fully saturated.</summary>
        Total = 1,
        /// <summary>Steady-state seepage analysis.</summary>
        SteadyState = 2,
        /// <summary>Transient seepage analysis.</summary>
        Transient = 3,

        FullySaturated = Total,
        Drained = Total,
        STEADY_STATE = SteadyState,
        TRANSIENT = Transient,
    }
}
