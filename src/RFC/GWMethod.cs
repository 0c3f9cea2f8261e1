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
        /// <summary>Transient seepage analysis of ground that stays fully saturated.</summary>
        TRANSIENT_SATURATED = 4,
        /// <summary>Pore pressures from a surface given by location (older files); pushed to every stage after the first on open.</summary>
        PWP_SurfaceLocation = 5,
        /// <summary>Pore pressures from a water table surface (older files); pushed to every stage after the first on open unless set by stage.</summary>
        WaterTableSurface = 6,

        FullySaturated = Total,
        Drained = Total,
        STEADY_STATE = SteadyState,
        TRANSIENT = Transient,
        STEADYSTATE = SteadyState,
        SEEPAGE = SteadyState,
        NONE_STEADY_STATE = Transient,
        TRANSIENT_UNSATURATED = Transient,
        UNCOUPLED = Transient,
        GWTransient = Transient,
        GWSteady = SteadyState,
        DRAINED = Total,
        DISABLED = Disabled,
        None = Disabled,
        FULLY_SATURATED_STEADY_STATE = SteadyState,
        FULLY_SATURATED_VARIABLY_SATURATED = Transient,
    }
}
