namespace quameVik.CoreCefSharp
{
    /// <summary>
    /// Navigation error codes, numbered as the browser's network error codes.
    /// </summary>
    public enum CefErrorCode
    {
        None = 0,
        TimedOut = -7,
        Unexpected = -9,
        ConnectionReset = -101,
        ConnectionAborted = -103,
        ConnectionFailed = -104,
        InternetDisconnected = -106,
        AddressUnreachable = -109,
        InvalidRedirect = -303,
    }
}
