namespace quameVik.CoreCefSharp
{
    /// <summary>
    /// 日志严重级别. Any level other than Disable turns on the browser's own log file.
    /// </summary>
    public enum CefLogSeverity
    {
        Default = 0,
        Verbose = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Fatal = 5,
        Disable = 99,
    }
}
