/*
 * File stream whose Read and ReadByte overrides shift each returned byte down by 50, so a
 * StreamReader on top sees the shifted bytes.
 */
using System.IO;

namespace Zallavio.Text.LemmaGenerator
{
    class DecodedFileStream : FileStream
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the DecodedFileStream class
        /// </summary>
        public DecodedFileStream(string path, FileMode mode, FileAccess access)
            : base(path, mode, access)
        {
        }
        #endregion Constructors

        #region Public methods
        /// <summary>
        /// See <see cref="FileStream.Read"/>
        /// </summary>
        public override int Read(byte[] array, int offset, int count)
        {
            int length = base.Read(array,offset,count);
            // Only the bytes actually read, from offset onward, are shifted. The int can go
            // negative and the byte cast wraps it, so 10 becomes 216.
            for (int i = offset;i<offset + length;i++) {
                array[i] = (byte)((array[i]-50)%256);            
            }
            return length;
        }

        /// <summary>
        /// See <see cref="FileStream.ReadByte"/>
        /// </summary>
        public override int ReadByte()
        {
          int data = base.ReadByte();
          // End of stream (-1) passes through unchanged; otherwise 20 maps to 226.
          return data != -1 ? (byte)(data - 50) : data;
        }
        #endregion Public methods
    }
}
