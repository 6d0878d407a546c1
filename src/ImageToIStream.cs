/*
 * Encodes a System.Drawing image into an in-memory stream and can wrap that stream so COM callers
 * reach it through the IStream interface. GetIStream and GetStream both save the image in the
 * given format and rewind it; GetIStream then hands the stream to StreamWrapper. StreamWrapper
 * forwards reads, writes, seeks, sizing and flushes to the stream and reports counts and positions
 * through the caller's optional output pointers. Cloning, reverting and region locking raise
 * NotSupportedException.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;

namespace quameVik.CoreCefSharp
{
    internal class StreamWrapper : IStream
    {
        private readonly Stream _stream;

        internal StreamWrapper(Stream stream)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        [SecurityCritical]
        void IStream.Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            // Asks for cb bytes starting at index 0 of pv; the count actually read, which can be
            // smaller near the end of the stream, is what the caller gets back.
            var bytesRead = _stream.Read(pv, 0, cb);

            // The output pointer is optional in IStream; a zero pointer means the caller does not
            // want the count.
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, bytesRead);
            }
        }

        [SecurityCritical]
        void IStream.Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
            {
                // Reports cb as written because Stream.Write either writes everything or throws.
                Marshal.WriteInt32(pcbWritten, cb);
            }
        }

        [SecurityCritical]
        void IStream.Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            SeekOrigin so;
            switch (dwOrigin)
            {
                case StreamSeek.STREAM_SEEK_SET:
                    so = SeekOrigin.Begin;
                    break;
                case StreamSeek.STREAM_SEEK_CUR:
                    so = SeekOrigin.Current;
                    break;
                case StreamSeek.STREAM_SEEK_END:
                    so = SeekOrigin.End;
                    break;
                default:
                    // Origins other than set, current and end are rejected before the underlying
                    // stream is touched.
                    throw new ArgumentOutOfRangeException("origin");
            }

            var pos = _stream.Seek(dlibMove, so);

            if (plibNewPosition != IntPtr.Zero)
            {
                // The new absolute position is written as a 64-bit value, e.g. seeking -10 from
                // the end of a 100-byte stream writes 90.
                Marshal.WriteInt64(plibNewPosition, pos);
            }
        }

        void IStream.SetSize(long libNewSize)
        {
            _stream.SetLength(libNewSize);
        }

        void IStream.Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG
            {
                type = 2,
                cbSize = _stream.Length,
                grfMode = 0
            };

            // Access mode is derived from the stream's capabilities; a stream that can do neither
            // is treated as closed and raises IOException.
            if (_stream.CanRead && _stream.CanWrite)
            {
                pstatstg.grfMode |= 2; //STGM_READWRITE
            }
            else if (_stream.CanRead)
            {
                pstatstg.grfMode |= 0; //STGM_READ
            }
            else if (_stream.CanWrite)
            {
                pstatstg.grfMode |= 1; //STGM_WRITE
            }
            else
            {
                throw new IOException("A stream that is neigher readable no writable is a closed stream.");
            }
        }

        void IStream.Commit(int grfCommitFlags)
        {
            _stream.Flush();
        }

        void IStream.CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            var buffer = new byte[4096];
            long totalBytesRead = 0;
            long totalBytesWritten = 0;

            while (totalBytesRead < cb)
            {
                // Each pass reads at most 4096 bytes and never beyond the requested total, e.g. a
                // cb of 10000 reads 4096, 4096, then 1808.
                var bytesToRead = (int) Math.Min(buffer.Length, cb - totalBytesRead);
                var bytesRead = _stream.Read(buffer, 0, bytesToRead);
                // A zero read means end of stream, so fewer than cb bytes may be copied.
                if (bytesRead == 0)
                {
                    break;
                }

                totalBytesRead += bytesRead;

                // With no target stream, bytes are still consumed and counted as read but not as
                // written.
                if (pstm != null)
                {
                    pstm.Write(buffer, bytesRead, IntPtr.Zero);
                    totalBytesWritten += bytesRead;
                }
            }

            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt64(pcbRead, totalBytesRead);
            }

            if (pcbWritten != IntPtr.Zero)
            {
                Marshal.WriteInt64(pcbWritten, totalBytesWritten);
            }
        }

        void IStream.Clone(out IStream ppstm)
        {
            ppstm = null;
            throw new NotSupportedException();
        }

        void IStream.Revert()
        {
            throw new NotSupportedException();
        }

        void IStream.LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        void IStream.UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }
    }

    public static class ImageToIStream
    {
        public static IStream GetIStream(this Image image, ImageFormat format)
        {
            try
            {
                var stream = new MemoryStream();
                image.Save(stream, format);
                // Saving leaves the position at the end; rewinding lets the first read return the
                // image data instead of nothing.
                stream.Position = 0;
                return new StreamWrapper(stream);
            }
            catch
            {
                // ignored
            }

            // Any exception from saving is swallowed, so callers must check for a null result.
            return null;
        }

        public static Stream GetStream(this Image image, ImageFormat format)
        {
            try
            {
                var stream = new MemoryStream();
                image.Save(stream, format);
                stream.Position = 0;
                return stream;
            }
            catch
            {
                // ignored
            }

            return null;
        }
    }
}
