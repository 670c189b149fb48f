namespace CarSnap
{
    /// <summary>
    /// How a parking was saved; stored as its number in ParkingLog.saveType.
    /// </summary>
    public enum ParkingSaveType
    {
        Manual = 0,
        Auto = 1
    }

    public enum CustomTabButtonType
    {
        Location,
        Navigation,
        Photo
    }

    public enum CustomTabButtonState
    {
        Active,
        Inactive,
        Disable
    }
}
