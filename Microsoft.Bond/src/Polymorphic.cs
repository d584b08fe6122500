namespace Microsoft.Bond
{
    using System;

    /// <summary>
    /// The header of a polymorphic struct: its field 0, bond_meta, names the struct's type. Read
    /// takes that field from a tagged payload and skips the rest.
    /// </summary>
    internal sealed class Polymorphic
    {
        public string bond_meta = string.Empty;

        public void Read(IProtocolReader reader)
        {
            BondDataType type;
            UInt16 id;

            reader.ReadStructBegin(true);
            do
            {
                reader.ReadFieldBegin(out type, out id);

                while (type != BondDataType.BT_STOP && type != BondDataType.BT_STOP_BASE)
                {
                    if (id == 0 && type == BondDataType.BT_STRING)
                    {
                        bond_meta = reader.ReadString();
                    }
                    else
                    {
                        reader.Skip(type);
                    }

                    reader.ReadFieldEnd();
                    reader.ReadFieldBegin(out type, out id);
                }
            }
            while (type != BondDataType.BT_STOP);

            reader.ReadStructEnd();
        }
    }
}
