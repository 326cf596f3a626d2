namespace AGAP
{
    /// <summary>
    /// Error enumeration for API calls.
    /// </summary>
    public enum Error {OK, MISSING_KEY, MISSING_VERSION,  MISSING_DATA_ROOT, MISSING_UID, AUTHENTICATION_FAILED, BAD_DATA_ROOT, BAD_UID, SESSION_ALREADY_STARTED, UNREACHABLE}
}
