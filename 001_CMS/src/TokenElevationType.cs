namespace VMS
{
    /// <summary>
    /// Win32 TOKEN_INFORMATION_CLASS: what GetTokenInformation reads from an access token.
    /// </summary>
    public enum TokenInformationClass
    {
        TokenElevationType = 18
    }

    /// <summary>
    /// Win32 TOKEN_ELEVATION_TYPE: whether the process runs with a split (UAC) token, and elevated or not.
    /// </summary>
    public enum TokenElevationType
    {
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull,
        TokenElevationTypeLimited
    }
}
