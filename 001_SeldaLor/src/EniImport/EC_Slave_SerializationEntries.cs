namespace EniImport
{
    /// <summary>
    /// One serialized object of a legacy slave description stream: the object's type name and its
    /// named member values, as the serialization info of that object carried them. Values are
    /// plain values, lists or further entries of this kind. The text constants belong to the hidden
    /// string tables; like those, they return their own name.
    /// </summary>
    [global::System.Serializable]
    internal class EC_Slave_SerializationEntries : global::System.Runtime.Serialization.ISerializable
    {
        public const string Int = nameof(Int);
        public const string System = nameof(System);
        public const string EcEniEngine = nameof(EcEniEngine);
        public const string Large = nameof(Large);
        public const string Stream = nameof(Stream);
        public const string Hint = nameof(Hint);
        public const string Hint2 = nameof(Hint2);
        public const string __Value = nameof(__Value);

        private readonly string _type;
        private readonly global::System.Collections.Generic.Dictionary<string, object> _values = new global::System.Collections.Generic.Dictionary<string, object>();

        protected EC_Slave_SerializationEntries(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
        {
            _type = info.FullTypeName;
            foreach (global::System.Runtime.Serialization.SerializationEntry entry in info)
            {
                _values[entry.Name] = entry.Value;
            }
        }

        public string Type()
        {
            return _type;
        }

        public object Value(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value : null;
        }

        public global::System.Collections.Generic.IEnumerable<string> GetKeys()
        {
            return new global::System.Collections.Generic.List<string>(_values.Keys);
        }

        public void GetObjectData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
        {
            throw new global::System.NotSupportedException();
        }
    }

    /// <summary>
    /// Reader of legacy slave description streams: every object whose type is not a framework type
    /// is read as EC_Slave_SerializationEntries.
    /// </summary>
    internal static class EC_SlaveComplete
    {
        public static readonly global::System.Runtime.Serialization.Formatters.Binary.BinaryFormatter Serializer2 =
            new global::System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new EntriesBinder() };

        private sealed class EntriesBinder : global::System.Runtime.Serialization.SerializationBinder
        {
            public override global::System.Type BindToType(string assemblyName, string typeName)
            {
                global::System.Type type = global::System.Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && type.Assembly == typeof(object).Assembly)
                {
                    return type;
                }
                return typeof(EC_Slave_SerializationEntries);
            }
        }
    }
}
