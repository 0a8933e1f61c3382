/*
 * Read-only pass-through over another stream that counts the bytes its Read calls return. After
 * each call it raises ProgressChanged with that running total and the length given at
 * construction. Seek, SetLength, Write and setting Position throw NotSupportedException. Getting
 * Position returns the running total, and disposing the wrapper disposes the inner stream.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServicesModel
{
    /// <summary>
    /// Read-only wrapper of a stream of known length that reports the bytes read so far.
    /// </summary>
    public class StreamWithProgress : Stream
    {
        public class ProgressChangedEventArgs : EventArgs
        {
            private long _BytesRead;
            private long _Length;

            public ProgressChangedEventArgs(long BytesRead, long Length)
            {
                _BytesRead = BytesRead;
                _Length = Length;
            }

            public long BytesRead
            {
                get { return _BytesRead; }
            }

            public long Length
            {
                get { return _Length; }
            }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        private Stream _InnerStream;
        /// <summary>
        /// This length comes from the caller, not from the inner stream, so if it is too small,
        /// BytesRead in the events can exceed it.
        /// </summary>
        private long _Length;
        private long _BytesRead;

        public StreamWithProgress(Stream InnerStream, long Length)
        {
            _InnerStream = InnerStream;
            _Length = Length;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // The event fires on every call, even when Read returns 0 at the end: with a length of
            // 10 read in 4-byte chunks it reports 4, 8, 10 and then 10 again.
            int read = _InnerStream.Read(buffer, offset, count);
            _BytesRead += read;
            // The local copy keeps a subscriber that unsubscribes between the check and the call
            // from causing a null invocation.
            EventHandler<ProgressChangedEventArgs> handler = ProgressChanged;
            if (handler != null)
                handler(this, new ProgressChangedEventArgs(_BytesRead, _Length));
            return read;
        }

        public override bool CanRead
        {
            get { return _InnerStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { return _Length; }
        }

        public override long Position
        {
            get { return _BytesRead; }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _InnerStream.Dispose();
            base.Dispose(disposing);
        }
    }
}
