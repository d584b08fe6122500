/*
 * Serializes, deserializes, clones, compares and describes values whose .NET type is only known at
 * run time, using reflection. Each operation works out the Bond wire type and IDL name from a type
 * table, then handles primitives, wrappers, structs and generic containers, recursing into
 * element, key and value types. One static table, filled once in the static constructor, holds
 * both closed types and open generic definitions, so each lookup tries the exact type first and
 * then its generic definition. Writes place each value between WriteFieldBegin/WriteFieldEnd or
 * WriteContainerBegin/WriteContainerEnd, and the read path uses
 * ReadContainerBegin/ReadContainerEnd in the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Bond
{
    /// <summary>
    /// Apart from the read-only type table, it holds no state, so calls need no particular order
    /// once the static constructor has run.
    /// </summary>
    public static class GenericHelper
    {
        /// <summary>
        /// Pairs a type's name in the Bond IDL with the data type tag written on the wire, so one
        /// table lookup returns both.
        /// </summary>
        private struct BondTypeInfo
        {
            public string idlName;
            public BondDataType bondDataType;

            public BondTypeInfo(string idlName, BondDataType dataType)
            {
                this.idlName = idlName;
                this.bondDataType = dataType;
            }
        }

        /// <summary>
        /// Dictionary that maps .NET generic types to bond types and names
        /// </summary>
        private static readonly Dictionary<Type, BondTypeInfo> s_typeMap;

        /// <summary>
        /// Runs once before first use. Closed types such as int and open definitions such as
        /// List&lt;&gt; share one table, so a lookup for List&lt;int&gt; misses and is then retried
        /// with List&lt;&gt;. BondBlob and both nullable forms carry BT_LIST because they are
        /// written as containers: a blob as a list of int8, a nullable as a list of zero or one
        /// element.
        /// </summary>
        static GenericHelper()
        {
            s_typeMap = new Dictionary<Type, BondTypeInfo>();

            s_typeMap[typeof(bool)]                         = new BondTypeInfo("bool", BondDataType.BT_BOOL);

            s_typeMap[typeof(float)]                        = new BondTypeInfo("float", BondDataType.BT_FLOAT);
            s_typeMap[typeof(double)]                       = new BondTypeInfo("double", BondDataType.BT_DOUBLE);

            s_typeMap[typeof(sbyte)]                        = new BondTypeInfo("int8", BondDataType.BT_INT8);
            s_typeMap[typeof(short)]                        = new BondTypeInfo("int16", BondDataType.BT_INT16);
            s_typeMap[typeof(int)]                          = new BondTypeInfo("int32", BondDataType.BT_INT32);
            s_typeMap[typeof(long)]                         = new BondTypeInfo("int64", BondDataType.BT_INT64);

            s_typeMap[typeof(byte)]                         = new BondTypeInfo("uint8", BondDataType.BT_UINT8);
            s_typeMap[typeof(ushort)]                       = new BondTypeInfo("uint16", BondDataType.BT_UINT16);
            s_typeMap[typeof(uint)]                         = new BondTypeInfo("uint32", BondDataType.BT_UINT32);
            s_typeMap[typeof(ulong)]                        = new BondTypeInfo("uint64", BondDataType.BT_UINT64);

            s_typeMap[typeof(string)]                       = new BondTypeInfo("string", BondDataType.BT_STRING);
            s_typeMap[typeof(WString)]                      = new BondTypeInfo("wstring", BondDataType.BT_WSTRING);

            s_typeMap[typeof(BondBlob)]                     = new BondTypeInfo("blob", BondDataType.BT_LIST);

            // LinkedList<> is named vector and List<> list, yet both are BT_LIST on the wire; only
            // the IDL name tells them apart.
            s_typeMap[typeof(LinkedList<>)]                 = new BondTypeInfo("vector", BondDataType.BT_LIST);
            s_typeMap[typeof(List<>)]                       = new BondTypeInfo("list", BondDataType.BT_LIST);
            s_typeMap[typeof(HashSet<>)]                    = new BondTypeInfo("set", BondDataType.BT_SET);
            s_typeMap[typeof(Dictionary<,>)]                = new BondTypeInfo("map", BondDataType.BT_MAP);

            s_typeMap[typeof(Nullable<>)]                   = new BondTypeInfo("nullable", BondDataType.BT_LIST);
            s_typeMap[typeof(BondNullable<>)]               = new BondTypeInfo("nullable", BondDataType.BT_LIST);
        }

        /// <summary>
        /// Resolves the wire tag in order: exact table match, then the generic definition, then
        /// Maybe&lt;T&gt; unwrapped to T, then any enum as BT_INT32 and any IBondSerializable as
        /// BT_STRUCT. Example: Dictionary&lt;int,string&gt; misses, its definition
        /// Dictionary&lt;,&gt; hits, giving BT_MAP; Maybe&lt;List&lt;int&gt;&gt; recurses to
        /// List&lt;int&gt; and gives BT_LIST. Any other type raises BondException.
        /// </summary>
        public static BondDataType GetBondDataType(Type type)
        {
            BondTypeInfo info;
            if (s_typeMap.TryGetValue(type, out info))
            {
                return info.bondDataType;
            }

            if (type.IsGenericType)
            {
                Type generic = type.GetGenericTypeDefinition();

                if (s_typeMap.TryGetValue(generic, out info))
                {
                    return info.bondDataType;
                }

                // Maybe<T> is not in the table, so it is only reached after the table miss and
                // adds nothing of its own to the wire type.
                if (generic == typeof(Maybe<>))
                {
                    return GetBondDataType(type.GetGenericArguments()[0]);
                }
            }

            if (typeof(Enum).IsAssignableFrom(type))
            {
                return BondDataType.BT_INT32;
            }
            else if (typeof(IBondSerializable).IsAssignableFrom(type))
            {
                return BondDataType.BT_STRUCT;
            }

            throw new BondException("Unknown or unsupported type for generic: " + type);
        }

        /// <summary>
        /// Returns the bond type name of a .NET type
        /// </summary>
        public static string GetIdlTypeName(Type type)
        {
            // Builds the name recursively from the table names. Example:
            // Dictionary<string,List<int>> gives map<string,list<int32>> and LinkedList<long>
            // gives vector<int64>. Maybe<T> and Bonded<T> add no name of their own and give T's
            // name.
            BondTypeInfo info;
            if (s_typeMap.TryGetValue(type, out info))
            {
                return info.idlName;
            }
            else if (type.IsGenericType)
            {
                Type generic = type.GetGenericTypeDefinition();

                if (s_typeMap.TryGetValue(generic, out info))
                {
                    // Dictionary<,> is the only two-argument definition in the table, so every
                    // other table generic reaches the else branch and is read with exactly one
                    // argument.
                    if (generic == typeof(Dictionary<,>))
                    {
                        Type k = type.GetGenericArguments()[0];
                        Type v = type.GetGenericArguments()[1];

                        return info.idlName + "<" + GetIdlTypeName(k) + "," + GetIdlTypeName(v) + ">";
                    }
                    else
                    {   
                        Type arg = type.GetGenericArguments()[0];

                        return info.idlName + "<" + GetIdlTypeName(arg) + ">";
                    }
                }
                else if (generic == typeof(Maybe<>))
                {
                    return GetIdlTypeName(type.GetGenericArguments()[0]);
                }
                else if (generic == typeof(Bonded<>))
                {
                    return GetIdlTypeName(type.GetGenericArguments()[0]);
                }
            }

            // Enums are named by their full .NET name. Structs are named by a public
            // GetFullyQualifiedName that takes no parameters; it is invoked with a null target,
            // which only works for a static method.
            if (typeof(Enum).IsAssignableFrom(type))
            {
                return type.FullName;
            }
            else if (typeof(IBondSerializable).IsAssignableFrom(type))
            {
                MethodInfo method = type.GetMethod("GetFullyQualifiedName");
                return (string)method.Invoke(null, null);
            }

            throw new BondException("Unknown or unsupported type for generic: " + type);
        }

        /// <summary>
        /// Determine the bond type for the type and write to output
        /// </summary>
        public static void WriteField(IProtocolWriter writer, ushort fieldID, Metadata metadata, object value, Type netType)
        {
            // A field is omitted only when the writer allows omission, the field is optional and
            // its wrapper is at its default; the writer is told, as the generated structs do.
            // Every other field gets a header and a value.
            if (writer.MayOmitFields && 
                metadata.modifier == Modifier.Optional && 
                typeof(IBondWrapper).IsAssignableFrom(netType) &&
                (value as IBondWrapper).IsDefault(metadata))
            {
                writer.WriteFieldOmitted(GetBondDataType(netType), fieldID, metadata);
                return;
            }

            var type = netType;

            // Begin, value and End must stay in this order. The header announces the wire type
            // from GetBondDataType, and Write then emits the value in the form it picks for the
            // same type.
            writer.WriteFieldBegin(GetBondDataType(type), fieldID, metadata);

            Write(writer, value, type);
            
            writer.WriteFieldEnd();
        }

        /// <summary>
        /// Create instance of the given type
        /// </summary>
        public static T Create<T>()
        {
            // Goes through the non-generic overload and casts the boxed result, so T must be a
            // type that overload can build.
            return (T)Create(typeof(T));
        }

        /// <summary>
        /// Create instance of the given type
        /// </summary>
        public static object Create(Type type)
        {
            // Strings and WStrings start empty, not null. BondNullable<T> gets a default-built
            // inner value passed to its one-argument constructor, so BondNullable<string> starts
            // out wrapping an empty string. Any other type must be a value type or have a public
            // parameterless constructor, as Activator.CreateInstance requires.
            object value = null;

            if (type == typeof(string))
            {
                value = string.Empty;
            }
            else if (type == typeof(WString))
            {
                value = new WString(string.Empty);
            }
            else
            {
                if (type.IsGenericType && 
                    type.GetGenericTypeDefinition() == typeof(BondNullable<>))
                {
                    Type arg = type.GetGenericArguments()[0];
                    object argInstance = Create(arg);
                    ConstructorInfo ctor = type.GetConstructor(new Type[] { arg });

                    value = ctor.Invoke(new object[] { argInstance });
                }
                else
                {
                    value = Activator.CreateInstance(type);
                }
            }

            return value;
        }

        /// <summary>
        /// Clones generics
        /// </summary>
        /// <param name="original">An object to clone</param>
        /// <returns>A cloned object belonging to the same type as original</returns>
        public static object Clone(object original)
        {
	        // Order of the tests matters. Primitives and strings come first and are returned as
	        // they are: value types are copied on return and strings cannot change. Dictionary<,>
	        // must be caught before the IEnumerable test, because a dictionary is also enumerable
	        // but its keys and values are cloned as pairs.
	        if (original == null)
		        return null;
            if (original is bool)
                return ((bool)original);
            if (original is float)
                return ((float)original);
            if (original is double)
                return ((double)original);
            if (original is sbyte)
                return ((sbyte)original);
            if (original is int)
                return ((int)original);
            if (original is short)
                return ((short)original);
            if (original is long)
                return ((long)original);
            if (original is byte)
                return ((byte)original);
            if (original is uint)
                return ((uint)original);
            if (original is ushort)
                return ((ushort)original);
            if (original is ulong)
                return ((ulong)original);
            if (original is string)
		        return original;
            // BondBlob and IBondSerializable supply their own Clone; WString is rebuilt from its
            // Value.
            if (original is BondBlob)
                return ((BondBlob)original).Clone();            
            if (original is WString)
		        return new WString(((WString)original).Value);
            if (original.GetType().IsGenericType)
	        {
                Type generic = original.GetType().GetGenericTypeDefinition();

                // For BondNullable<T> and Maybe<T>, a present value is deep-cloned and passed to
                // the constructor whose single parameter has the Value property's type. An absent
                // value yields a fresh default instance.
                if (generic == typeof(BondNullable<>) || generic == typeof(Maybe<>))
                {
                    PropertyInfo hasValueProp = original.GetType().GetProperty("HasValue");
                    if ((bool)hasValueProp.GetValue(original, null))
                    {
                        PropertyInfo valueProp = original.GetType().GetProperty("Value");

                        object clonedValue = Clone(valueProp.GetValue(original, null));

                        ConstructorInfo argInfo = original.GetType().GetConstructor(new Type[] { valueProp.PropertyType });
			            return argInfo.Invoke(new object[] { clonedValue });
                    }
                    else
                    {
                        return Activator.CreateInstance(original.GetType());
                    }
		        }
                else if (generic == typeof(Dictionary<,>))
                {
                    return CloneMap(original as IDictionary);
                }
	        }
            if (original is IEnumerable) //Treat all collections as list.
            {
                // Any other enumerable, including List<>, LinkedList<> and HashSet<>, is rebuilt
                // element by element.
                return CloneCollection(original as IEnumerable);
            }
            if (original is Enum)
	        {
		        return ((int)original);
	        }
            if (original is IBondSerializable)
	        {
                return ((IBondSerializable)original).Clone();
	        }

            throw new BondException("Unknown or unsupported type for generic: " + original.GetType());
        }

        /// <summary>
        /// Creates an empty dictionary of the same runtime type through its parameterless
        /// constructor, so it gets that constructor's default key comparer. It then adds deep
        /// clones of every key and value.
        /// </summary>
        private static object CloneMap(IDictionary original)
        {
            ConstructorInfo ctor = original.GetType().GetConstructor(Type.EmptyTypes);
	        IDictionary newMap = (IDictionary)ctor.Invoke(null);

            foreach (DictionaryEntry originalItem in original)
            {
                object clonedKey = Clone(originalItem.Key);
                object clonedValue = Clone(originalItem.Value);
                newMap.Add(clonedKey, clonedValue);
            }
	        return newMap;
        }

        /// <summary>
        /// Creates an empty instance of the same runtime type and appends clones in enumeration
        /// order, so a List or LinkedList keeps its sequence. The runtime type needs a public
        /// parameterless constructor.
        /// </summary>
        private static object CloneCollection(IEnumerable original)
        {
            ConstructorInfo ctor = original.GetType().GetConstructor(Type.EmptyTypes);
	        IEnumerable newCollection = (IEnumerable)ctor.Invoke(null);

            MethodInfo insert = LookupMethod(newCollection, "Add");
	        if (insert == null)
	        {
		        // LinkedList<> has no public Add; AddLast appends in the same order
		        insert = LookupMethod(newCollection, "AddLast");
	        }

	        // One argument array is reused for every call, because Invoke reads its contents at
	        // call time.
	        object[] args = new object[1];
	        foreach (object originalItem in original)
	        {
		        args[0] = Clone(originalItem);
                insert.Invoke(newCollection, args);
	        }
	        return newCollection;
        }

        /// <summary>
        /// Returns the first public method with the given name, ignoring parameters, or null if
        /// there is none; overloads are not told apart.
        /// </summary>
        private static MethodInfo LookupMethod(object obj, string name)
        {
	        return obj.GetType().GetMethods().Where(meth => (meth.Name == name)).FirstOrDefault();
        }

        /// <summary>
        /// Structural equality over the same types the writer supports. Null equals only null.
        /// Otherwise the runtime type of lhs picks the branch and rhs is cast to match, so both
        /// sides must share that type. Numbers use ==, so a float or double NaN never equals
        /// itself. Collections and structs recurse into their items.
        /// </summary>
        public static bool Compare(object lhs, object rhs)
        {
	        if (lhs == null || rhs == null)
	        {
		        return (rhs == lhs);
	        }

            if (lhs is bool)
	        {
		        return ((bool)lhs == (bool)rhs);
	        }
	        if (lhs is float)
	        {
		        return ((float)lhs == (float)rhs);
	        }
            if (lhs is double)
	        {
		        return ((double)lhs == (double)rhs);
	        }
            if (lhs is sbyte)
	        {
		        return ((sbyte)lhs == (sbyte)rhs);
	        }
	        if (lhs is int)
	        {
		        return ((int)lhs == (int)rhs);
	        }
            if (lhs is short)
	        {
		        return ((short)lhs == (short)rhs);
	        }
            if (lhs is long)
	        {
		        return ((long)lhs == (long)rhs);
	        }
	        if (lhs is byte)
	        {
		        return ((byte)lhs == (byte)rhs);
	        }
	        if (lhs is uint)
	        {
		        return ((uint)lhs == (uint)rhs);
	        }
            if (lhs is ushort)
	        {
		        return ((ushort)lhs == (ushort)rhs);
	        }
            if (lhs is ulong)
	        {
		        return ((ulong)lhs == (ulong)rhs);
	        }
            if (lhs is string)
	        {
		        return ((string)lhs == (string)rhs);
	        }
            if (lhs is BondBlob)
            {
		        return ((BondBlob)lhs).MemberwiseCompare((BondBlob)rhs);
	        }
            if (lhs is WString)
	        {
                WString value = (WString)lhs;
		        return Compare(value.Value, ((WString)rhs).Value);
	        }

	        if (lhs.GetType().IsGenericType)
	        {
                Type generic = lhs.GetType().GetGenericTypeDefinition();
		        // BondNullable<T> and Maybe<T> use their own Equals instead of recursing through
		        // Compare.
		        if (generic == typeof(BondNullable<>) || generic == typeof(Maybe<>))
		        {
			        return lhs.Equals(rhs);
		        }
                else if (generic == typeof(Dictionary<,>))
		        {
			        return CompareMaps(lhs as IDictionary, rhs as IDictionary);
		        }
                else if (generic == typeof(HashSet<>)) 
		        {
			        return CompareSets(lhs as IEnumerable, rhs as IEnumerable);
		        }
	        }

	        // List<> and LinkedList<> compare element by element in order.
	        if (lhs is ICollection)
	        {
		        return CompareLists(lhs as ICollection, rhs as ICollection);
	        }
	        // Enums compare by their int value. Unboxing to int requires the enum's underlying
	        // type to be int.
	        if (lhs is Enum)
	        {
                int lhsValue = (int)lhs;
                int rhsValue = (int)rhs;
		        return (lhsValue == rhsValue);
	        }
	        if (lhs is IBondSerializable)
	        {
		        return ((IBondSerializable)lhs).MemberwiseCompare(rhs);
	        }

            throw new BondException("Unknown or unsupported type for generic: " + lhs.GetType());
        }


        /// <summary>
        /// Counts are checked first, so lists of different sizes return false without walking
        /// either one.
        /// </summary>
        private static bool CompareLists(ICollection col_1, ICollection col_2)
        {
	        if (col_1.Count != col_2.Count)
	        {
		        return false;
	        }
	        return CompareEnumrables(col_1, col_2); 
        }

        /// <summary>
        /// Count is read by reflection from set_1's type and applied to set_2, so both must be the
        /// same type. Membership uses set_2's own Contains, so elements match by that set's
        /// equality comparer, not by Compare. With equal counts and no duplicates inside a set,
        /// finding every left item on the right means the sets are equal.
        /// </summary>
        private static bool CompareSets(IEnumerable set_1, IEnumerable set_2)
        {
            PropertyInfo countProp = set_1.GetType().GetProperty("Count");
            int count1 = (int)countProp.GetValue(set_1, null);
            int count2 = (int)countProp.GetValue(set_2, null);

            if (count1 != count2)
                return false;

	        // Passing a Type selects the Type overload of LookupMethod; the object overload would
	        // search the methods of System.Type itself.
	        MethodInfo tryGet = LookupMethod(set_2.GetType(), "Contains");

            object[] parms = new object[1];
	        foreach (object item_1 in set_1)
	        {
                parms[0] = item_1;
                bool contains = (bool)tryGet.Invoke(set_2, parms);
		        if (!contains)
		        {
			        return false;
		        }
	        }

	        return true;
        }

        private static MethodInfo LookupMethod(Type type, string name)
        {
	        return type.GetMethods().Where(meth => (meth.Name == name)).FirstOrDefault();
        }


        /// <summary>
        /// Advances both enumerators together and stops at the first unequal pair or when either
        /// runs out. The result is equal only if both run out at the same step. Example: [1,2]
        /// against [1,3] stops at the second pair and returns false.
        /// </summary>
        private static bool CompareEnumrables(IEnumerable col_1, IEnumerable col_2)
        {
	        IEnumerator iter1 = col_1.GetEnumerator();
	        IEnumerator iter2 = col_2.GetEnumerator();
            bool equal = true;
            while (true)
	        {
                bool l = iter1.MoveNext();
                bool r = iter2.MoveNext();
		        if (!l || !r)
		        {
                    equal = (l == r);  //Count check will alse catch this case "List=new List(){},Var={0}"
			        break;
		        }

		        if (!Compare(iter1.Current, iter2.Current))
		        {
                    equal = false;
			        break;
		        }
	        }
	        return equal;
        }

        /// <summary>
        /// Each key of the first map is looked up in the second map with the second map's key
        /// comparer, and the two values then recurse through Compare. Equal counts plus every left
        /// key found on the right means both maps have the same key sets.
        /// </summary>
        private static bool CompareMaps(IDictionary idic_1, IDictionary idic_2)
        {
            if (idic_1.Count != idic_2.Count)
            {
                return false;
            }

            foreach (DictionaryEntry item_1 in idic_1)
            {
                object key = item_1.Key;
                object value = item_1.Value;
                if (!idic_2.Contains(key))
                {
                    return false;
                }
                object that_value = idic_2[key];
                if (!Compare(value, that_value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Boxes the current value so an existing struct or container can be filled in place, then
        /// casts the possibly replaced result back into value.
        /// </summary>
        public static void Read<T>(ref T value, IProtocolReader reader, BondDataType typeInPayload)
        {
            object refValue = value;

            Read(ref refValue, reader, typeInPayload, typeof(T));

            value = (T)refValue;
        }

        /// <summary>
        /// Starts from the wrapped value, reads into it, and stores a new BondNullable&lt;T&gt;
        /// built from the result.
        /// </summary>
        public static void Read<T>(ref BondNullable<T> value, IProtocolReader reader, BondDataType typeInPayload)
        {
            object refValue = value.Value;

            Read(ref refValue, reader, typeInPayload, typeof(T));

            value = new BondNullable<T>((T)refValue);
        }

        /// <summary>
        /// Dispatcher for reads. Primitive, string, blob and enum targets are replaced by the value
        /// just read. Wrappers, structs and containers are filled in place and are created with
        /// Create only when value is null. IBondWrapper is tested before IBondSerializable, so a
        /// type implementing both is read as a wrapper. Enums are read as int32.
        /// </summary>
        private static void Read(ref object value, IProtocolReader reader, BondDataType typeInPayload, Type netType)
        {
            if (netType == typeof(bool))
            {
                value = ReadHelper.ReadBool(reader, typeInPayload);
            }
            else if (netType == typeof(float))
            {
                value = ReadHelper.ReadFloat(reader, typeInPayload);
            }
            else if (netType == typeof(double))
            {
                value = ReadHelper.ReadDouble(reader, typeInPayload);
            }
            else if (netType == typeof(sbyte))
            {
                value = ReadHelper.ReadInt8(reader, typeInPayload);
            }
            else if (netType == typeof(short))
            {
                value = ReadHelper.ReadInt16(reader, typeInPayload);
            }
            else if (netType == typeof(int))
            {
                value = ReadHelper.ReadInt32(reader, typeInPayload);
            }
            else if (netType == typeof(long))
            {
                value = ReadHelper.ReadInt64(reader, typeInPayload);
            }
            else if (netType == typeof(byte))
            {
                value = ReadHelper.ReadUInt8(reader, typeInPayload);
            }
            else if (netType == typeof(ushort))
            {
                value = ReadHelper.ReadUInt16(reader, typeInPayload);
            }
            else if (netType == typeof(uint))
            {
                value = ReadHelper.ReadUInt32(reader, typeInPayload);
            }
            else if (netType == typeof(ulong))
            {
                value = ReadHelper.ReadUInt64(reader, typeInPayload);
            }
            else if (netType == typeof(string))
            {
                value = ReadHelper.ReadString(reader, typeInPayload);
            }
            else if (netType == typeof(BondBlob))
            {
                value = ReadHelper.ReadBlob(reader, typeInPayload);
            }
            else if (typeof(Enum).IsAssignableFrom(netType))
            {
                value = ReadHelper.ReadInt32(reader, typeInPayload);
            }
            else if (typeof(IBondWrapper).IsAssignableFrom(netType))
            {
                if (value == null)
                {
                    value = Create(netType);
                }

                (value as IBondWrapper).Read(reader, typeInPayload);
            }
            else if (typeof(IBondSerializable).IsAssignableFrom(netType))
            {
                if (value == null)
                {
                    value = Create(netType);
                }

                IBondSerializable result = (IBondSerializable)value;
                ReadHelper.ReadStruct(reader, result, typeInPayload);
            }
            else if (netType.IsGenericType)
            {
                Type generic = netType.GetGenericTypeDefinition();

                // All three container kinds share one reader because each has a one-argument
                // append method.
                if (generic == typeof(LinkedList<>) ||
                    generic == typeof(List<>) ||
                    generic == typeof(HashSet<>))
                {
                    ReadListOrSet(ref value, reader, typeInPayload, netType);
                }
                else if (generic == typeof(Dictionary<,>))
                {
                    ReadMap(ref value, reader, typeInPayload, netType);
                }
                else if (generic == typeof(Nullable<>))
                {
                    ReadNullable(ref value, reader, typeInPayload, netType);
                }
                else
                {
                    throw new BondException("Unknown or unsupported type for generics: " + netType);
                }
            }
            else
            {
                throw new BondException("Unknown or unsupported type for generics: " + netType);
            }
        }

        /// <summary>
        /// Reads a container header, then exactly count items of the element type, appending each.
        /// A container passed in keeps its existing items, and the new ones go after them.
        /// LinkedList&lt;&gt; appends with AddLast, the others with Add.
        /// </summary>
        private static void ReadListOrSet(ref object value, IProtocolReader reader, BondDataType typeInPayload, Type netType)
        {
            if (value == null)
            {
                value = Create(netType);
            }

            var container = value;
            var generic = netType.GetGenericTypeDefinition();
            string addMethod = generic == typeof(LinkedList<>) ? "AddLast" : "Add";

            Type arg = netType.GetGenericArguments()[0];
            // Looking up by name plus the element type picks AddLast(T) rather than
            // AddLast(LinkedListNode<T>).
            MethodInfo add = netType.GetMethod(addMethod, new Type[] { arg });

            uint count;
            BondDataType typeInPayloadItem;
            reader.ReadContainerBegin(out count, out typeInPayloadItem);

            object[] items = new object[1];
            for (int i = 0; i < count; ++i)
            {
                // A fresh null slot for each item makes every element a new instance instead of
                // refilling the previous one.
                object refValue = null;

                Read(ref refValue, reader, typeInPayloadItem, arg);

                items[0] = refValue;
                // For HashSet<>, the Add result is discarded, so a duplicate element in the
                // payload is dropped without error.
                add.Invoke(container, items);
            }

            reader.ReadContainerEnd();
        }

        /// <summary>
        /// For each of count entries, reads a key with the key wire type and then a value with the
        /// value wire type. Dictionary.Add throws ArgumentException on a duplicate key, so a
        /// payload that repeats a key fails the read.
        /// </summary>
        private static void ReadMap(ref object collection, IProtocolReader reader, BondDataType typeInPayload, Type netType)
        {
            if (collection == null)
            {
                collection = Create(netType);
            }

            Type k = netType.GetGenericArguments()[0];
            Type v = netType.GetGenericArguments()[1];

            MethodInfo add = netType.GetMethod("Add", new Type[] { k, v });

            uint count;
            BondDataType typeInPayload_key, typeInPayload_value;
            reader.ReadContainerBegin(out count, out typeInPayload_key, out typeInPayload_value);

            object[] items = new object[2];
            for (int i = 0; i < count; ++i)
            {
                object key = null;
                object val = null;

                Read(ref key, reader, typeInPayload_key, k);
                Read(ref val, reader, typeInPayload_value, v);

                items[0] = key;
                items[1] = val;
                add.Invoke(collection, items);
            }

            reader.ReadContainerEnd();
        }

        /// <summary>
        /// Nullable&lt;T&gt; arrives as a list of zero or one item. Zero leaves value untouched.
        /// One reads a T and wraps it through Nullable&lt;T&gt;'s constructor. A larger count
        /// raises BondException; in the other cases the container end is consumed.
        /// </summary>
        private static void ReadNullable(ref object value, IProtocolReader reader, BondDataType typeInPayload, Type netType)
        {
            Type arg = netType.GetGenericArguments()[0];

            uint count;
            BondDataType typeInPayloadItem;
            reader.ReadContainerBegin(out count, out typeInPayloadItem);

            if (count == 0)
            {
                // No-op
            }
            else if (count == 1)
            {
                object refValue = null;

                Read(ref refValue, reader, typeInPayloadItem, arg);

                ConstructorInfo ctor = netType.GetConstructor(new Type[] { arg });
                value = ctor.Invoke(new object[] { refValue });
            }
            else
            {
                throw new BondException("Invalid count for nullable<>: " + count);
            }

            reader.ReadContainerEnd();
        }

        /// <summary>
        /// Dispatcher for writes, mirroring Read. The order of the tests decides which branch a
        /// type that fits several of them takes: IGenericSerializer wins over IBondSerializable,
        /// which wins over IBondWrapper. Among generics, Dictionary&lt;,&gt; and HashSet&lt;&gt;
        /// are tested before the ICollection test, which then catches List&lt;&gt; and
        /// LinkedList&lt;&gt;.
        /// </summary>
        public static void Write(IProtocolWriter writer, object value, Type netType)
        {
            var val = value;

            if (netType == typeof(bool))
            {
                writer.WriteBool((bool)val);
            }
            else if (netType == typeof(float))
            {
                writer.WriteFloat((float)val);
            }
            else if (netType == typeof(double))
            {
                writer.WriteDouble((double)val);
            }
            else if (netType == typeof(sbyte))
            {
                writer.WriteInt8((sbyte)val);
            }
            else if (netType == typeof(short))
            {
                writer.WriteInt16((short)val);
            }
            else if (netType == typeof(int))
            {
                writer.WriteInt32((int)val);
            }
            else if (netType == typeof(long))
            {
                writer.WriteInt64((long)val);
            }
            else if (netType == typeof(byte))
            {
                writer.WriteUInt8((byte)val);
            }
            else if (netType == typeof(ushort))
            {
                writer.WriteUInt16((ushort)val);
            }
            else if (netType == typeof(uint))
            {
                writer.WriteUInt32((uint)val);
            }
            else if (netType == typeof(ulong))
            {
                writer.WriteUInt64((ulong)val);
            }
            else if (netType == typeof(string))
            {
                writer.WriteString((string)val);
            }
            else if (netType == typeof(BondBlob))
            {
                // A blob is written as a container of int8 whose count is the blob's Count,
                // followed by its raw bytes in one call.
                var blob = (value as BondBlob);
                writer.WriteContainerBegin(blob.Count, BondDataType.BT_INT8);
                writer.WriteBlob(blob.Data);
                writer.WriteContainerEnd();
            }
            else  if (typeof(Enum).IsAssignableFrom(netType))
            {
                writer.WriteInt32((Int32)value);
            }
            else if (typeof(IGenericSerializer).IsAssignableFrom(netType))
            {
                (val as IGenericSerializer).Write(writer, netType);
            }
            else if (typeof(IBondSerializable).IsAssignableFrom(netType))
            {
                (val as IBondSerializable).Write(writer);
            }
            else if (typeof(IBondWrapper).IsAssignableFrom(netType))
            {
                (value as IBondWrapper).Write(writer);
            }
            else if (netType.IsGenericType)
            {
                Type generic = netType.GetGenericTypeDefinition();

                if (generic == typeof(Dictionary<,>))
                {
                    WriteMap(writer, value as IDictionary, netType);
                }
                else if (generic == typeof(HashSet<>))
                {
                    WriteSet(writer, value, netType);
                }
                else if (typeof(ICollection).IsAssignableFrom(netType))
                {
                    WriteList(writer, value as ICollection, netType);
                }
                else if (generic == typeof(Nullable<>))
                {
                    WriteNullable(writer, value, netType);
                }
                else
                {
                    throw new BondException("Unknown or unsupported type for generic: " + netType);
                }
            }
            else
            {
                throw new BondException("Unknown or unsupported type for generic: " + netType);
            }
        }

        /// <summary>
        /// Writes count 0 when the value is null or has no value, otherwise 1 followed by the
        /// value. The element wire type is announced even when the count is 0.
        /// </summary>
        private static void WriteNullable(IProtocolWriter writer, object nullable, Type netType)
        {
            Type arg = netType.GetGenericArguments()[0];

            uint count = 0;

            if (nullable != null)
            {
                var hasValueProp = netType.GetProperty("HasValue");
                bool hasValue = (bool)hasValueProp.GetValue(nullable, null);
                count = (uint)(hasValue ? 1 : 0);
            }

            writer.WriteContainerBegin(count, GetBondDataType(arg));

            if (count != 0)
            {
                var valueProp = netType.GetProperty("Value");
                object value = valueProp.GetValue(nullable, null);

                Write(writer, value, arg);
            }

            writer.WriteContainerEnd();
        }

        /// <summary>
        /// HashSet&lt;&gt; does not implement non-generic ICollection, so Count comes through
        /// reflection, and Convert.ToUInt32 turns the boxed int into the header count. Items are
        /// written in the set's enumeration order.
        /// </summary>
        private static void WriteSet(IProtocolWriter writer, object set, Type netType)
        {
            IEnumerable col = (IEnumerable)set;
            var countProp = netType.GetProperty("Count");
            uint count = Convert.ToUInt32(countProp.GetValue(set, null));

            Type arg = netType.GetGenericArguments()[0];
            BondDataType argType = GetBondDataType(arg);
            writer.WriteContainerBegin(count, argType);
            foreach (object col_item in col)
            {
                Write(writer, col_item, arg);
            }

            writer.WriteContainerEnd();
        }

        /// <summary>
        /// Writes the element wire tag and the count once, then writes every element as the
        /// declared element type, not as each item's runtime type.
        /// </summary>
        private static void WriteList(IProtocolWriter writer, ICollection collection, Type netType)
        {
            Type arg = netType.GetGenericArguments()[0];
            BondDataType argType = GetBondDataType(arg);

            writer.WriteContainerBegin((uint)collection.Count, argType);

            foreach (object col_item in collection)
            {
                Write(writer, col_item, arg);
            }

            writer.WriteContainerEnd();
        }

        /// <summary>
        /// Writes both wire tags and the entry count, then each key followed by its value. The Key
        /// and Value properties are taken once from the first entry's runtime type and reused for
        /// the rest, since all entries of one map share that type.
        /// </summary>
        private static void WriteMap(IProtocolWriter writer, IDictionary map, Type netType)
        {
            Type k = netType.GetGenericArguments()[0];
            Type v = netType.GetGenericArguments()[1];
            BondDataType key_type = GetBondDataType(k);
            BondDataType val_type = GetBondDataType(v);

            PropertyInfo keyPropInfo = null;
            PropertyInfo valPropInfo = null;

            writer.WriteContainerBegin((uint)map.Count, key_type, val_type);

            foreach (object entry in map)
            {
                if (keyPropInfo == null)
                {
                    keyPropInfo = entry.GetType().GetProperty("Key");
                    valPropInfo = entry.GetType().GetProperty("Value");
                }

                object key = keyPropInfo.GetValue(entry, null);
                object val = valPropInfo.GetValue(entry, null);

                Write(writer, key, k);
                Write(writer, val, v);
            }

            writer.WriteContainerEnd();
        }

        /// <summary>
        /// Builds a schema type definition recursively. Exact table types get only an id, so
        /// BondBlob yields BT_LIST with no element. Enums are described as int. Table generics get
        /// the id plus an element, and for BT_MAP also a key. Example:
        /// Dictionary&lt;int,List&lt;string&gt;&gt; gives id BT_MAP, key BT_INT32 and element
        /// BT_LIST, whose element is BT_STRING.
        /// </summary>
        public static TypeDef CreateTypeDef(SchemaDef schema, Type netType)
        {
            TypeDef typeDef = new TypeDef();

            BondTypeInfo info;

            if (s_typeMap.TryGetValue(netType, out info))
            {
                typeDef.id = info.bondDataType;
                return typeDef;
            }
            else if (typeof(Enum).IsAssignableFrom(netType))
            {
                return CreateTypeDef(schema, typeof(int));
            }
            else if (netType.IsGenericType)
            {
                Type generic = netType.GetGenericTypeDefinition();

                if (s_typeMap.TryGetValue(generic, out info))
                {
                    typeDef.id = info.bondDataType;

                    // Nullable<> and BondNullable<> take the else branch, so Nullable<int> becomes
                    // BT_LIST with an int32 element.
                    if (info.bondDataType == BondDataType.BT_MAP)
                    {
                        Type key = netType.GetGenericArguments()[0];
                        Type val = netType.GetGenericArguments()[1];

                        typeDef.key = CreateTypeDef(schema, key);
                        typeDef.element = CreateTypeDef(schema, val);
                    }
                    else
                    {
                        Type element = netType.GetGenericArguments()[0];

                        typeDef.element = CreateTypeDef(schema, element);
                    }

                    return typeDef;
                }
            }
            
            // Structs supply their own definition through a public GetTypeDef taking the
            // SchemaDef; it is invoked with a null target, so it must be static.
            if (typeof(IBondSerializable).IsAssignableFrom(netType))
            {
                MethodInfo method = netType.GetMethod("GetTypeDef");
                object result = method.Invoke(null, new object[] { schema });
                typeDef = (TypeDef)result;

                return typeDef;
            }

            throw new BondException("Unknown or unsupported type for generic: " + netType);
	    }
    }
}
