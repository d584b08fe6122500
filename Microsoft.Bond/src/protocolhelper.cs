using Microsoft.Win32.SafeHandles;

namespace Microsoft.Bond
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// Utility functions to ease the use of protocol stream
    /// </summary>
    public static class ProtocolHelper
    {
        // share read | write, then share read | write | delete
        static readonly uint[] shareModes = { 3u, 7u };

        /// <summary>
        /// Indicates that reader or writer's version should be the default for this protocol.
        /// </summary>
        public const ushort UseDefaultVersion = 0xffff;

        /// <summary>
        /// Create reader for given protocol from given stream
        /// </summary>
        /// <param name="protocol">protocol type (SimpleBinary, Binary, CompactBinary)</param>
        /// <param name="stream">stream to read from</param>
        /// <returns>protocol reader</returns>
        public static IProtocolReader CreateReader(ProtocolType protocol, Stream stream)
        {
            // UseDefaultVersion makes each reader use its own version-less constructor.
            return CreateReader(protocol, stream, UseDefaultVersion);
        }

        /// <summary>
        /// Create reader for given protocol from given stream
        /// </summary>
        /// <param name="protocol">protocol type (SimpleBinary, Binary, CompactBinary)</param>
        /// <param name="stream">stream to read from</param>
        /// <param name="version">read messages serialized with this protocol version</param>
        /// <returns>protocol reader</returns>
        public static IProtocolReader CreateReader(ProtocolType protocol, Stream stream, ushort version)
        {
            IProtocolReader reader = null;

            // Compact and Simple readers take any explicit version; Marshaled allows only the
            // default or 1; any other protocol throws BondException.
            if (protocol == ProtocolType.CompactBinaryProtocol)
            {
                if (version == UseDefaultVersion)
                {
                    reader = new CompactBinaryProtocolReader(stream);
                }
                else
                {
                    reader = new CompactBinaryProtocolReader(stream, version);
                }
            }
            else if (protocol == ProtocolType.MarshaledProtocol)
            {
                if (version != UseDefaultVersion && version != 1)
                {
                    throw new ArgumentException("A version number provided, but the specified protocol does not support "
                        + "versioning. Protocol: " + protocol + ", version=" + version);
                }
                reader = new MafiaBinaryProtocolReader(stream);
            }
            else if (protocol == ProtocolType.SimpleProtocol)
            {
                if (version == UseDefaultVersion)
                {
                    reader = new SimpleProtocolReader(stream);
                }
                else
                {
                    reader = new SimpleProtocolReader(stream, version);
                }
            }
            else
            {
                throw new BondException("Unknown protocol type to create: " + protocol);
            }

            return reader;
        }

        /// <summary>
        /// Create schema-aware reader for payloads that are only schema-serialized.
        /// </summary>
        /// <param name="reader">non-versioned reader without schema</param>
        /// <param name="schema">schema description of data type</param>
        /// <returns>non-versioned schema-aware protocol reader</returns>
        public static IProtocolReader CreateReader(IProtocolReader reader, IBondSerializable schema)
        {
            // A tagged reader is returned unchanged, without the schema wrapper.
            if (reader.HasCapability(Protocol.Tagged))
            {
                return reader;
            }

            // schema reaches the wrapper only as a SchemaDef; any other implementation arrives as
            // null.
            return new UntaggedProtocolSchemaReader(reader, schema as SchemaDef);
        }

        /// <summary>
        /// Create writer for given protocol into given stream
        /// </summary>
        /// <param name="protocol">protocol type (SimpleBinary, Binary, CompactBinary)</param>
        /// <param name="stream">stream to write to</param>
        /// <returns>protocol writer</returns>
        public static IProtocolWriter CreateWriter(ProtocolType protocol, Stream stream)
        {
            return CreateWriter(protocol, stream, UseDefaultVersion);
        }

        /// <summary>
        /// Create writer for given protocol into given stream
        /// </summary>
        /// <param name="protocol">protocol type (SimpleBinary, Binary, CompactBinary)</param>
        /// <param name="stream">stream to write to</param>
        /// <param name="version">version to use for serialization</param>
        /// <returns>protocol writer</returns>
        public static IProtocolWriter CreateWriter(ProtocolType protocol, Stream stream, ushort version)
        {
            // Only Simple Protocol and CompactBinaryProtocol support versioning. (Binary Protocol does not.)
            if (version != UseDefaultVersion && 
                version != 1 &&
                 protocol != ProtocolType.SimpleProtocol &&
                 protocol != ProtocolType.CompactBinaryProtocol)
            {
                // This check runs before the protocol dispatch, so an unknown protocol with
                // version 5 gets this ArgumentException, not the BondException below.
                throw new ArgumentException("A version number provided, but the specified protocol does not support "
                    + "versioning. Protocol: " + protocol + ", version=" + version);
            }

            IProtocolWriter writer = null;

            if (protocol == ProtocolType.CompactBinaryProtocol)
            {
                if (version == UseDefaultVersion)
                {
                    writer = new CompactBinaryProtocolWriter(stream);
                }
                else
                {
                    writer = new CompactBinaryProtocolWriter(stream, version);
                }
            }
            else if (protocol == ProtocolType.MarshaledProtocol)
            {
                // This writer takes no version; only the default or 1 can reach here.
                writer = new MafiaBinaryProtocolWriter(stream);
            }
            else if (protocol == ProtocolType.SimpleProtocol)
            {
                if (version == UseDefaultVersion)
                {
                    writer = new SimpleProtocolWriter(stream);
                }
                else
                {
                    writer = new SimpleProtocolWriter(stream, version);
                }
            }
            else
            {
                throw new BondException("Unknown protocol type to create: " + protocol);
            }

            return writer;
        }

        internal static bool IsCloneable(Stream stream)
        {
            // Must agree with CloneStream: MemoryStream and any type listed here but not matched
            // there are copied into a MemStream.
            return stream is MemoryStream || stream is BondPerformanceStream || stream is FileStream || stream is ICloneable;
        }

        /// <summary>
        /// Passes asReadOnly as false; FileStream clones are read-only regardless.
        /// </summary>
        public static Stream CloneStream(Stream oldStream)
        {
            return CloneStream(oldStream, false);
        }

        internal static Stream CloneStream(Stream oldStream, bool asReadOnly)
        {
            if (!IsCloneable(oldStream))
            {
                throw new BondException("Cloning is not supported for this Stream type (" + oldStream.GetType() + ").");
            }

            // ICloneable is checked first, so a stream that is also a BondPerformanceStream or
            // FileStream uses its own Clone and asReadOnly is ignored.
            var cloneable = oldStream as ICloneable;
            if (cloneable != null)
            {
                return (Stream)cloneable.Clone();
            }

            var peformanceStream = oldStream as BondPerformanceStream;
            if (peformanceStream != null)
            {
                return peformanceStream.Clone(asReadOnly);
            }

            var fileStream = oldStream as FileStream;
            if (fileStream != null)
            {
                return CloneFileStream(fileStream);
            }

            return new MemStream(oldStream, asReadOnly);
        }

        internal static class WinApi
        {
            public const int NO_ERROR = 0;
            public const int ERROR_SHARING_VIOLATION = 32;
            public const uint FILE_GENERIC_READ = 0x00120089;

            [DllImport("kernel32.dll", SetLastError = true)]
            [SuppressUnmanagedCodeSecurity]
            public static extern SafeFileHandle ReOpenFile(
                SafeFileHandle hFile,
                uint desiredAccess,
                uint shareMode,
                uint flags);
        }

        /// <summary>
        /// Reopens the file through a new handle with read access, so the clone has its own
        /// position and cannot write. Share modes are tried narrow to wide; only a sharing
        /// violation moves on to the next mode, any other error stops at once, and the last code is
        /// thrown as Win32Exception.
        /// </summary>
        private static FileStream CloneFileStream(FileStream oldStream)
        {
            SafeFileHandle handle = null;
            int errorCode = 0;

            foreach (var sharedMode in shareModes)
            {
                handle = WinApi.ReOpenFile(oldStream.SafeFileHandle, WinApi.FILE_GENERIC_READ, sharedMode, 0);
                errorCode = Marshal.GetLastWin32Error();

                if (errorCode == WinApi.NO_ERROR)
                {
                    // Starts at the source's position; after that the two positions move
                    // independently.
                    return new FileStream(handle, FileAccess.Read) { Position = oldStream.Position };
                }

                // Example: if both modes hit a sharing violation, the exception carries code 32.
                if (errorCode != WinApi.ERROR_SHARING_VIOLATION)
                {
                    break;
                }
            }

            throw new Win32Exception(errorCode);
        }

        internal static void ThrowReadPastEof()
        {
            throw new EndOfStreamException("Unexpected end of stream reached.");
        }

        internal static void ThrowNonWritable() { throw new NotSupportedException("Non-writable stream"); }
        internal static void ThrowNonReadable() { throw new NotSupportedException("Non-readable stream"); }
    }
}
