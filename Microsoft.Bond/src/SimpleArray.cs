namespace Microsoft.Bond
{
    using System;

    /// <summary>
    /// A growable array of UInt32: the struct lengths that CompactBinaryCounter fills in pass 0.
    /// </summary>
    internal sealed class SimpleArray
    {
        UInt32[] m_items = new UInt32[16];
        uint m_count;

        public UInt32 this[uint index]
        {
            get { return m_items[index]; }
            set { m_items[index] = value; }
        }

        /// <summary>
        /// Appends a value and returns its index.
        /// </summary>
        public uint Add(UInt32 value)
        {
            if (m_count == m_items.Length)
            {
                Array.Resize(ref m_items, m_items.Length * 2);
            }

            m_items[m_count] = value;
            return m_count++;
        }

        public void Clear()
        {
            m_count = 0;
        }
    }
}
