using System;
using System.IO;
using System.Text;

namespace PasswordExtension.Native
{
    /// <summary>
    /// The browser's native-messaging channel: each message is a 4-byte little-endian length followed by that many bytes
    /// of UTF-8 JSON, read from standard input and written to standard output.
    /// </summary>
    public class Port
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false, true);

        private readonly Stream _input;
        private readonly Stream _output;
        private readonly object _writeLock = new object();

        public Port() : this(Console.OpenStandardInput(), Console.OpenStandardOutput())
        {
        }

        public Port(Stream input, Stream output)
        {
            _input = input;
            _output = output;
        }

        /// <summary>
        /// Blocks until the next message. Throws EndOfInputStreamException when the browser closed the stream and
        /// ProtocolErrorException for text that isn't UTF-8.
        /// </summary>
        public string Read()
        {
            var length = BitConverter.ToInt32(ReadBytes(4), 0);
            try
            {
                return Utf8.GetString(ReadBytes(length));
            }
            catch (DecoderFallbackException ex)
            {
                throw new ProtocolErrorException("Encoding not supported.", ex);
            }
        }

        /// <summary>
        /// Writes whole messages, one at a time.
        /// </summary>
        public void Write(string json)
        {
            var bytes = Utf8.GetBytes(json);
            lock (_writeLock)
            {
                _output.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                _output.Write(bytes, 0, bytes.Length);
                _output.Flush();
            }
        }

        private byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = _input.Read(bytes, read, count - read);
                if (n == 0)
                    throw new EndOfInputStreamException();
            }
            return bytes;
        }
    }
}
