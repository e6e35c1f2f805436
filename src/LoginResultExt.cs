/// <summary>
/// Classifies login result codes. Any non-success code counts as a failure, and only the codes
/// listed below are excluded from automatic retry.
/// </summary>
public static class LoginResultExt {
    public static bool IsFailure(this LoginResultCode code)
    {
        return code != LoginResultCode.SUCCEEDED;
    }

    /// <summary>
    /// The test is strictly greater than 100, so a code with value 101 is a client error and one
    /// with value 100 is not.
    /// </summary>
    public static bool IsClientErrorResponse(this LoginResultCode code)
    {
        return (int) code > 100;
    }

    public static bool ShouldAutomaticallyRetry(this LoginResultCode code)
    {
        switch (code) {
            case LoginResultCode.SUCCEEDED:
            case LoginResultCode.FAILED_AUTH:
            case LoginResultCode.FAILED_CLIENT_LOAD_BALANCER_NO_SERVERS:
            case LoginResultCode.FAILED_CLIENT_NO_INTERNET:
            case LoginResultCode.FAILED_INVALID_CLIENT_VERSION:
                return false;
            // Every code not listed above, including the other failures, is treated as retryable.
            default:
                return true;
        }
    }

    public static LoginResult ToLoginResult(this LoginResultCode code)
    {
        return new LoginResult(code);
    }
}
