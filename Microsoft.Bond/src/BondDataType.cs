namespace Microsoft.Bond
{
    /// <summary>
    /// Type of a value on the wire. Every value fits the 5 type bits of a compact field header;
    /// BT_STOP and BT_STOP_BASE are the struct-end markers that the writers emit.
    /// </summary>
    public enum BondDataType
    {
        BT_STOP = 0,
        BT_STOP_BASE = 1,
        BT_BOOL = 2,
        BT_UINT8 = 3,
        BT_UINT16 = 4,
        BT_UINT32 = 5,
        BT_UINT64 = 6,
        BT_FLOAT = 7,
        BT_DOUBLE = 8,
        BT_STRING = 9,
        BT_STRUCT = 10,
        BT_LIST = 11,
        BT_SET = 12,
        BT_MAP = 13,
        BT_INT8 = 14,
        BT_INT16 = 15,
        BT_INT32 = 16,
        BT_INT64 = 17,
        BT_WSTRING = 18,

        /// <summary>
        /// Sentinel for "no type known yet"; never written.
        /// </summary>
        BT_UNAVAILABLE = 31,
    }
}
