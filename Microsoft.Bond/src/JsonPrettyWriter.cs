/*
 * Writes Bond values as JSON text, indented or compact, through a UTF-8 StreamWriter. A stack of
 * State objects records whether the current level is a struct, a list or a map and whether a map
 * key is due next. BeforeValue and AfterValue use it to place commas, key quotes and colons. Field
 * names come from Metadata when it is given, and otherwise from the numeric id. At the end of a
 * base part the writer emits a ".child" name instead of closing the object, and the final non-base
 * end closes every object back to the one marked root.
 */
namespace Microsoft.Bond
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;

    public class JsonPrettyWriter : IProtocolWriter
    {
        private TextWriter m_output;
        /// <summary>
        /// Holds one entry per open struct or container; the top entry decides separators and key
        /// quoting.
        /// </summary>
        private Stack<State> m_state;
        /// <summary>
        /// Counts items written at the current level. It is one field shared by all levels rather
        /// than saved per level, and it drives commas and line breaks.
        /// </summary>
        private int m_count;
        /// <summary>
        /// Nesting depth, multiplied by m_indent to indent each line.
        /// </summary>
        private int m_level;

        private readonly int m_indent;
        private readonly bool m_compact;
        /// <summary>
        /// When set, CanOmitFields is reported false so that every field is written.
        /// </summary>
        private readonly bool m_all;

        public JsonPrettyWriter(Stream stream)
            : this(stream, false, false, 4)
        { }

        public JsonPrettyWriter(Stream stream, bool compact)
            : this(stream, compact, false, 4)
        { }

        public JsonPrettyWriter(Stream stream, bool compact, bool all)
            : this(stream, compact, all, 4)
        { }

        public JsonPrettyWriter(Stream stream, bool compact, bool all, int indent)
        {
            m_indent = indent;
            m_compact = compact;
            m_all = all;
            // The encoding writes no byte-order mark and throws on invalid characters.
            m_output = new StreamWriter(stream, new UTF8Encoding(false, true));
            m_state = new Stack<State>();
        }

        private void WriteOpen(char bracket)
        {
            m_output.Write(bracket);
            ++m_level;
            // A new level starts with no items, so its first item gets no leading comma.
            m_count = 0;
        }

        private void WriteClose(char bracket)
        {
            --m_level;
            // Keeps m_count nonzero after closing, so the next sibling in the enclosing level is
            // preceded by a comma.
            ++m_count;
            WriteLine();
            m_output.Write(bracket);
        }

        private void WriteName(string name)
        {
            // A perLine of 1 puts every field name on its own line.
            WriteSeparator(1);
            WriteQuotedString(name);

            m_output.Write(':');
            WriteSpace(1);
        }

        private void WriteUnicode(char c)
        {
            var unicode = new char[]
            {
                '\\', 'u',
                HexDigit(c >> 12), HexDigit(c >> 8),
                HexDigit(c >> 4), HexDigit(c)
            };

            m_output.Write(unicode);
        }

        private char HexDigit(int n) // assume 0 <= n < 16
        {
            // Masking lets callers pass c shifted right without trimming the higher bits first.
            n &= 0xF;
            return (char)(n < 10 ? '0' + n : 'a' + n - 10);
        }

        private void WriteSpace(int n)
        {
            if (!m_compact)
            {
                for (int i = 0; i < n; ++i)
                {
                    m_output.Write(' ');
                }
            }
        }

        private void WriteLine()
        {
            if (!m_compact)
            {
                m_output.WriteLine();
                // Example: depth 2 with indent 4 writes 8 spaces.
                WriteSpace(m_level * m_indent);
            }
        }

        private void WriteSeparator(int perLine)
        {
            if (0 != m_count)
            {
                m_output.Write(',');
                WriteSpace(1);
            }

            // m_count is post-incremented, so with perLine 8 items 0 to 7 share a line and item 8
            // starts a new one.
            if (0 == m_count++ % perLine)
            {
                WriteLine();
            }
        }

        private void WriteQuotedString(string str)
        {
            // Null is written as an empty string. Runs of plain characters are written in one call
            // between escapes.
            var cs = (str ?? string.Empty).ToCharArray();

            m_output.Write('"');

            int begin = 0;
            int i = 0;

            for (; i < cs.Length; i++)
            {
                char c = cs[i];

                // Needs escaping
                if (c < 0x20)
                {
                    switch (c)
                    {
                    case '\b': c = 'b'; break;
                    case '\f': c = 'f'; break;
                    case '\n': c = 'n'; break;
                    case '\r': c = 'r'; break;
                    case '\t': c = 't'; break;
                    default: break;
                    }
                }
                else if (c == '"' || c == '\\' || c == '/')
                {
                    // ok, let c fall through
                }
                else
                {
                    // No escaping needed; keep going
                    continue;
                }

                m_output.Write(cs, begin, i - begin);
                begin = i + 1;

                if (c < 0x20)
                {
                    WriteUnicode(c);
                }
                else
                {
                    m_output.Write('\\');
                    m_output.Write(c);
                }
            }

            m_output.Write(cs, begin, i - begin);
            m_output.Write('"');
        }

        private void BeforeValue()
        {
            BeforeValue(true);
        }

        private void BeforeValue(bool quote)
        {
            State state = m_state.Peek();

            // In a list, where map and key are both false, every value gets a separator. In a map
            // only the key does, so a key and its value share a line.
            if (state.container && state.map == state.key)
            {
                WriteSeparator(1);
            }

            // Map keys are always quoted, so numeric keys become JSON strings.
            if (state.key && quote)
            {
                m_output.Write('"');
            }
        }

        private void AfterValue()
        {
            AfterValue(true);
        }

        private void AfterValue(bool quote)
        {
            State state = m_state.Peek();

            if (state.key)
            {
                if (quote)
                {
                    m_output.Write('"');
                }

                m_output.Write(':');
                WriteSpace(1);

                // State is a class, so changes to the peeked object persist on the stack. Clearing
                // key makes the next item the map value.
                state.key = false;
            }
            else
            {
                // After a map value the next item is a key again; in a list, key stays false.
                state.key = state.map;
            }
        }

        public override void WriteStructBegin(IBondSerializable metadata, bool isBase, bool isRoot)
        {
            if (0 != m_state.Count)
            {
                // Only nested structs need separators, because the root struct starts the output.
                BeforeValue();
            }

            WriteOpen('{');

            var state = new State()
            {
                root = isRoot
            };

            m_state.Push(state);
        }

        public override void WriteStructEnd(bool isBase)
        {
            if (isBase)
            {
                // A base part leaves its object open and names a ".child" member instead.
                WriteName(".child");
            }
            else
            {
                // Pops and closes until it reaches the state marked root, so objects left open by
                // base parts close along with it.
                for (; ; )
                {
                    WriteClose('}');

                    if (m_state.Pop().root)
                    {
                        break;
                    }
                }
            }

            if (0 != m_state.Count)
            {
                AfterValue();
            }
            else
            {
                // Output is flushed only when the outermost struct is done.
                m_output.Flush();
            }
        }

        public override void WriteFieldBegin(BondDataType type, UInt16 id, IBondSerializable metadata)
        {
            var schema = metadata as Metadata;
            if (null != schema)
            {
                // Provide JSON field name
                // Field name is stored is schema type 
                WriteName(schema.name);
            }
            else
            {
                // No schema provided, best we can do is write ordinal
                WriteName(id.ToString());
            }
        }

        public override void WriteFieldEnd()
        {
        }

        public override void WriteContainerBegin(UInt32 size, BondDataType elementType)
        {
            BeforeValue();
            WriteOpen('[');

            var state = new State()
            {
                container = true,
            };

            m_state.Push(state);
        }

        public override void WriteContainerBegin(UInt32 size, BondDataType keyType, BondDataType valueType)
        {
            BeforeValue();
            WriteOpen('{');

            var state = new State()
            {
                container = true,
                map = true,
                key = true,
            };

            m_state.Push(state);
        }

        public override void WriteContainerEnd()
        {
            // The popped state's map flag picks the closing bracket, and AfterValue then updates
            // the enclosing level.
            WriteClose(m_state.Pop().map ? '}' : ']');
            AfterValue();
        }

        public override void WriteBool(bool value)
        {
            BeforeValue();
            m_output.Write(value ? "true" : "false");
            AfterValue();
        }

        public override void WriteString(string value)
        {
            // WriteQuotedString adds its own quotes, so BeforeValue and AfterValue must not add
            // key quotes here.
            BeforeValue(false);
            WriteQuotedString(value);
            AfterValue(false);
        }

        public override void WriteWString(string value)
        {
            WriteString(value);
        }

        public override void WriteFloat(float value)
        {
            BeforeValue();
            // "R" round-trip formatting with the invariant culture keeps the exact value and
            // always uses '.' as the decimal point.
            m_output.Write(value.ToString("R", CultureInfo.InvariantCulture));
            AfterValue();
        }

        public override void WriteDouble(double value)
        {
            BeforeValue();
            m_output.Write(value.ToString("R", CultureInfo.InvariantCulture));
            AfterValue();
        }

        public override void WriteBlob(ArraySegment<byte> value)
        {
            var count = value.Offset + value.Count;

            // Blob bytes are written as decimal numbers, comma-separated and eight per line,
            // without going through BeforeValue or AfterValue.
            for (int i = value.Offset; i != count; ++i)
            {
                WriteSeparator(8);
                // This forces FormatX (int) overload and writes byte in decimal
                m_output.Write((int)value.Array[i]);
            }
        }

        public override void WriteUInt8(byte value)
        {
            BeforeValue();
            // Casting to int writes the number in decimal.
            m_output.Write((int)value);
            AfterValue();
        }

        public override void WriteUInt16(UInt16 value)
        {
            BeforeValue();
            m_output.Write((int)value);
            AfterValue();
        }

        public override void WriteUInt32(UInt32 value)
        {
            BeforeValue();
            m_output.Write(value);
            AfterValue();
        }

        public override void WriteUInt64(UInt64 value)
        {
            BeforeValue();
            m_output.Write(value);
            AfterValue();
        }

        public override void WriteInt8(sbyte value)
        {
            BeforeValue();
            m_output.Write((int)value);
            AfterValue();
        }

        public override void WriteInt16(Int16 value)
        {
            BeforeValue();
            m_output.Write((int)value);
            AfterValue();
        }

        public override void WriteInt32(Int32 value)
        {
            BeforeValue();
            m_output.Write(value);
            AfterValue();
        }

        public override void WriteInt64(Int64 value)
        {
            BeforeValue();
            m_output.Write(value);
            AfterValue();
        }

        public override bool HasCapability(Protocol capability)
        {
            // NOTE: C# compiler won't generate jmp table for:
            // case Protocol.Marshaling:
            // because it does so only for contigous case labels
            switch ((int)capability)
            {
            case (int)Protocol.Marshaling:
            case (int)Protocol.MagicNumber:
                return true;

            case (int)Protocol.CanOmitFields:
                // Fields may be omitted unless every field was requested at construction.
                return !m_all;
            }

            return base.HasCapability(capability);
        }

        #region IDisposable

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (null != m_output)
                {
                    m_output.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// JSON output has no header, so nothing is written.
        /// </summary>
        public override void WriteVersion()
        {
        }

        /// <summary>
        /// Holds the flags for one level: map for a map container, key when a map key is due next,
        /// container for lists and maps, and root for the struct at which a chain of closes stops.
        /// </summary>
        private class State
        {
            public bool map;
            public bool key;
            public bool container;
            public bool root;
        }
    }
}
