namespace Poly2Tri
{
    /// <summary>
    /// Triangulation algorithm
    /// </summary>
    public enum TriangulationAlgorithm
    {
        /// <summary>
        /// With a single member, default(TriangulationAlgorithm) is always DTSweep.
        /// </summary>
        DTSweep
    }

    /// <summary>
    /// Data structure to maintain which triangulation mode is used. Keeps the
    /// interface between the triangulators and the current active mode.
    /// </summary>
    public enum TriangulationMode
    {
        /// <summary>
        /// Unconstrained is 0 and is therefore the default mode.
        /// </summary>
        Unconstrained,
        Constrained,
        Polygon
    }
}
