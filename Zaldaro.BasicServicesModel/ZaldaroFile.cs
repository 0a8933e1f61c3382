/*
 * Pairs a file name with a StreamWithProgress over the file's contents. The public constructor
 * opens a file on disk for shared reading and keeps only its name without the directory. The
 * protected one lets subclasses supply any stream, length and name. Dispose closes the wrapped
 * stream.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServicesModel
{
    public class ZaldaroFile : IDisposable
    {
        private string _Name;
        private StreamWithProgress _FileStream;

        public ZaldaroFile(string FileName)
        {
            FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            _FileStream = new StreamWithProgress(fs, fs.Length);
            _Name = Path.GetFileName(FileName);
        }

        protected ZaldaroFile(Stream Stream, long length, string FileName)
        {
            _FileStream = new StreamWithProgress(Stream, length);
            _Name = FileName;
        }

        /// <summary>
        /// File name as sent to the server.
        /// </summary>
        public string Name
        {
            get { return _Name; }
        }

        public StreamWithProgress FileStream
        {
            get { return _FileStream; }
        }

        public void Dispose()
        {
            _FileStream.Dispose();
        }
    }
}
