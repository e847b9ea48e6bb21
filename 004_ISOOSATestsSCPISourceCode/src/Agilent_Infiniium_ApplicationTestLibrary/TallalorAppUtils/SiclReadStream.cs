/*
 * Exposes an instrument connection as a read-only Stream so that stream-based readers can consume
 * its data. When the instrument signals that a read has ended, a flag is latched. From then on,
 * reads return end of stream without calling the instrument again. Writing, seeking and length are
 * inert stubs.
 */
using System.IO;

namespace RalroTra
{
    /// <summary>
    /// Stream subclass to read from instrument
    /// </summary>
    public class SiclReadStream : Stream
    {
        private Sicl mIO;
        private bool mEof;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IO">Instrument to read from</param>
        public SiclReadStream(Sicl IO)
        {
            mIO = IO;
        }
        public override void SetLength(long value)
        {
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
        }
        public override bool CanRead
        {
            get { return true; }
        }
        /// <summary>
        /// Returns -1 once the end-of-read exception has been seen, on this call or any later one.
        /// </summary>
        public override int ReadByte()
        {
            int reads = 0;
            try
            {
                if (mEof) return -1;
                reads = mIO.ReadByte();
            }
            catch (Sicl.SiclIOReadEndedException ) // MRE
            {
                mEof = true;
                reads = -1;
            }
            return reads;
        }
        public override bool CanWrite
        {
            get { return false; }
        }
        /// <summary>
        /// The count is passed in through reads, and whatever value the instrument call leaves
        /// there is returned. After the read has ended, this returns 0.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int reads = count;
            try
            {
                if (mEof) return 0;
                mIO.ReadBinary(offset, count, ref reads, buffer);
            }
            catch (Sicl.SiclIOReadEndedException ) // MRE
            {
                mEof = true;
                reads = 0;
            }
            return reads;
        }
        /// <summary>
        /// The stream has no position, so Seek, Length and Position all report 0.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return 0;
        }
        public override bool CanSeek
        {
            get { return false; }
        }
        public override long Length
        {
            get { return 0; }
        }
        public override long Position
        {
            get { return 0; }
            set { }
        }
        public override void Flush()
        {
        }
    }
}
