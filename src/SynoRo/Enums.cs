namespace SynoRo
{
    /// <summary>
    /// Driver is 0 and is therefore the default role.
    /// </summary>
    public enum SeatRole
    {
        Driver,
        Influencer, // This basically means the passenger which this A.I. could manipulate.
    };

    /// <summary>
    /// Portrait is 0 and is therefore the default.
    /// </summary>
    public enum SynoRoScreenOrientation
    {
        Portrait,
        Landscape
    };
}
