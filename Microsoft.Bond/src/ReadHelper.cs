/*
 * Reads a field value as the type the code expects, checking it against the type tag found in the
 * payload. Integer readers chain from widest to narrowest, so a narrower payload of the same
 * signedness is accepted and widened, and a float widens to double; the chain ends at the 8-bit
 * reader's check, which throws BondException. SkipHelper discards a value of any type by reading
 * it.
 */
namespace Microsoft.Bond
{
    using System;

    /// <summary>
    /// Reads a value of the type the code expects from the type found in the payload. A narrower
    /// payload type of the same kind is widened (an int32 payload reads as Int64); any other type
    /// is refused with BondException.
    /// </summary>
    public static class ReadHelper
    {
        public static void ValidateType(BondDataType typeInPayload, BondDataType expectedType)
        {
            // Exact match only; any widening is done by the callers before they get here.
            if (typeInPayload != expectedType)
            {
                throw new BondException(String.Format("Invalid type {0}, expected {1}", typeInPayload, expectedType));
            }
        }

        /// <summary>
        /// Skips the rest of a struct whose field loop stopped at the end of a base part.
        /// </summary>
        public static void SkipPartialStruct(IProtocolReader reader)
        {
            BondDataType type;
            UInt16 id;

            // The inner loop skips the fields of one struct part; BT_STOP_BASE ends a base part
            // and the outer loop moves on to the next part, and only BT_STOP ends the struct.
            // Example: base fields, BT_STOP_BASE, derived fields, BT_STOP takes two passes.
            do
            {
                reader.ReadFieldBegin(out type, out id);

                while (type != BondDataType.BT_STOP && type != BondDataType.BT_STOP_BASE)
                {
                    reader.Skip(type);
                    reader.ReadFieldEnd();
                    reader.ReadFieldBegin(out type, out id);
                }
            }
            while (type != BondDataType.BT_STOP);

            // Runs after the final BT_STOP, so the reader's struct end is matched once for the
            // whole struct.
            reader.ReadStructEnd();
        }

        public static void ReadStruct(IProtocolReader reader, IBondSerializable value, BondDataType typeInPayload)
        {
            ValidateType(typeInPayload, BondDataType.BT_STRUCT);
            value.Read(reader);
        }

        public static bool ReadBool(IProtocolReader reader, BondDataType typeInPayload)
        {
            ValidateType(typeInPayload, BondDataType.BT_BOOL);
            return reader.ReadBool();
        }

        public static float ReadFloat(IProtocolReader reader, BondDataType typeInPayload)
        {
            ValidateType(typeInPayload, BondDataType.BT_FLOAT);
            return reader.ReadFloat();
        }

        public static double ReadDouble(IProtocolReader reader, BondDataType typeInPayload)
        {
            // A float payload is widened to double; any type other than float or double throws.
            if (typeInPayload == BondDataType.BT_FLOAT)
            {
                return reader.ReadFloat();
            }

            ValidateType(typeInPayload, BondDataType.BT_DOUBLE);
            return reader.ReadDouble();
        }

        public static byte ReadUInt8(IProtocolReader reader, BondDataType typeInPayload)
        {
            // Signedness never crosses: a BT_INT32 payload read as UInt64 falls through to here
            // and throws "Invalid type BT_INT32, expected BT_UINT8".
            ValidateType(typeInPayload, BondDataType.BT_UINT8);
            return reader.ReadUInt8();
        }

        public static UInt16 ReadUInt16(IProtocolReader reader, BondDataType typeInPayload)
        {
            return (typeInPayload == BondDataType.BT_UINT16) ? reader.ReadUInt16() : ReadUInt8(reader, typeInPayload);
        }

        public static UInt32 ReadUInt32(IProtocolReader reader, BondDataType typeInPayload)
        {
            return (typeInPayload == BondDataType.BT_UINT32) ? reader.ReadUInt32() : ReadUInt16(reader, typeInPayload);
        }

        public static UInt64 ReadUInt64(IProtocolReader reader, BondDataType typeInPayload)
        {
            // Example: a BT_UINT16 payload fails the 64-bit and 32-bit tests, is read by
            // ReadUInt16, and is widened on return.
            return (typeInPayload == BondDataType.BT_UINT64) ? reader.ReadUInt64() : ReadUInt32(reader, typeInPayload);
        }

        public static sbyte ReadInt8(IProtocolReader reader, BondDataType typeInPayload)
        {
            ValidateType(typeInPayload, BondDataType.BT_INT8);
            return reader.ReadInt8();
        }

        public static Int16 ReadInt16(IProtocolReader reader, BondDataType typeInPayload)
        {
            return (typeInPayload == BondDataType.BT_INT16) ? reader.ReadInt16() : ReadInt8(reader, typeInPayload);
        }

        public static Int32 ReadInt32(IProtocolReader reader, BondDataType typeInPayload)
        {
            return (typeInPayload == BondDataType.BT_INT32) ? reader.ReadInt32() : ReadInt16(reader, typeInPayload);
        }

        public static Int64 ReadInt64(IProtocolReader reader, BondDataType typeInPayload)
        {
            // A BT_INT8 payload takes all three fallbacks down to ReadInt8; an unsigned payload
            // fails there, so the error names BT_INT8 as the expected type.
            return (typeInPayload == BondDataType.BT_INT64) ? reader.ReadInt64() : ReadInt32(reader, typeInPayload);
        }

        public static string ReadString(IProtocolReader reader, BondDataType typeInPayload)
        {
            ValidateType(typeInPayload, BondDataType.BT_STRING);
            return reader.ReadString();
        }

        public static string ReadWString(IProtocolReader reader, BondDataType typeInPayload)
        {
            ValidateType(typeInPayload, BondDataType.BT_WSTRING);
            return reader.ReadWString();
        }

        /// <summary>
        /// A blob is a list of int8 or uint8 items.
        /// </summary>
        public static BondBlob ReadBlob(IProtocolReader reader, BondDataType typeInPayload)
        {
            // A blob travels as a list container, not as a type of its own.
            ValidateType(typeInPayload, BondDataType.BT_LIST);

            UInt32 size;
            BondDataType elementType;
            reader.ReadContainerBegin(out size, out elementType);

            // Either byte element type is accepted; for any other type the error names BT_INT8 as
            // the expected type.
            if (elementType != BondDataType.BT_UINT8)
            {
                ValidateType(elementType, BondDataType.BT_INT8);
            }

            // All size bytes are taken in one ReadBlob call rather than item by item, before the
            // container is closed.
            var blob = new BondBlob(reader.ReadBlob(size));
            reader.ReadContainerEnd();
            return blob;
        }
    }

    /// <summary>
    /// Skips a value of any type by reading it.
    /// </summary>
    internal static class SkipHelper
    {
        public static void Skip(IProtocolReader reader, BondDataType type)
        {
            UInt32 size;
            BondDataType keyType;
            BondDataType valueType;

            // Scalars are read and dropped; how many bytes that consumes depends on the reader's
            // encoding.
            switch (type)
            {
            case BondDataType.BT_BOOL: reader.ReadBool(); break;
            case BondDataType.BT_UINT8: reader.ReadUInt8(); break;
            case BondDataType.BT_UINT16: reader.ReadUInt16(); break;
            case BondDataType.BT_UINT32: reader.ReadUInt32(); break;
            case BondDataType.BT_UINT64: reader.ReadUInt64(); break;
            case BondDataType.BT_INT8: reader.ReadInt8(); break;
            case BondDataType.BT_INT16: reader.ReadInt16(); break;
            case BondDataType.BT_INT32: reader.ReadInt32(); break;
            case BondDataType.BT_INT64: reader.ReadInt64(); break;
            case BondDataType.BT_FLOAT: reader.ReadFloat(); break;
            case BondDataType.BT_DOUBLE: reader.ReadDouble(); break;
            case BondDataType.BT_STRING: reader.ReadString(); break;
            case BondDataType.BT_WSTRING: reader.ReadWString(); break;

            // Sets share the list layout: a size and one element type.
            case BondDataType.BT_LIST:
            case BondDataType.BT_SET:
                reader.ReadContainerBegin(out size, out valueType);
                for (UInt32 i = 0; i < size; ++i)
                {
                    // Calls the virtual reader.Skip, not this method, so a reader's own Skip
                    // override handles nested items.
                    reader.Skip(valueType);
                }

                reader.ReadContainerEnd();
                break;

            case BondDataType.BT_MAP:
                reader.ReadContainerBegin(out size, out keyType, out valueType);
                // Each entry skips its key, then its value; a size of 0 reads only the header and
                // the end.
                for (UInt32 i = 0; i < size; ++i)
                {
                    reader.Skip(keyType);
                    reader.Skip(valueType);
                }

                reader.ReadContainerEnd();
                break;

            case BondDataType.BT_STRUCT:
                // ReadStructBegin(true) opens the struct as a root; SkipPartialStruct then
                // consumes every part through BT_STOP and calls ReadStructEnd.
                reader.ReadStructBegin(true);
                ReadHelper.SkipPartialStruct(reader);
                break;

            default:
                // Any tag not listed above, such as a stop marker or an unknown byte, throws
                // instead of guessing a length.
                throw new BondException("Invalid type to skip: " + type);
            }
        }
    }
}
