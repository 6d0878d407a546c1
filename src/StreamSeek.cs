/*
 * Holds the origin codes passed to IStream.Seek: stream start, current position, or end.
 */
namespace quameVik.CoreCefSharp
{

    /// <summary>
    /// IStream.Seek 的起始位置.
    /// </summary>
    internal static class StreamSeek
    {
        public const int STREAM_SEEK_SET = 0;
        public const int STREAM_SEEK_CUR = 1;
        public const int STREAM_SEEK_END = 2;
    }
}
