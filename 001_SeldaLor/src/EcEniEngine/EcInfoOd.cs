using System;
using System.Collections.Generic;

namespace EcEniEngine
{
    /// <summary>
    /// An object dictionary as a description file gives it: its data types by name and its objects
    /// by index.
    /// </summary>
    public class EcInfoOd
    {
        public EcInfoOdDataTypeMap DataTypes { get; private set; }

        /// <summary>
        /// Sorted by object index.
        /// </summary>
        public SortedDictionary<uint, EcInfoOdObject> Objects { get; private set; }

        public EcInfoOd()
        {
            this.DataTypes = new EcInfoOdDataTypeMap();
            this.Objects = new SortedDictionary<uint, EcInfoOdObject>();
        }
    }

    /// <summary>
    /// One object of an object dictionary; its type is looked up by TypeName in the data types of
    /// the parent dictionary.
    /// </summary>
    public class EcInfoOdObject
    {
        public EcInfoOd Parent { get; private set; }
        public uint Index { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public uint BitSize { get; set; }
        public EcInfoOdObjectInfo Info { get; set; }
        public EcInfoOdFlags Flags { get; set; }
        public bool DependOnSlot { get; set; }

        public EcInfoOdObject(EcInfoOd parent)
        {
            this.Parent = parent;
        }

        public override string ToString() { return Name; }
    }

    public enum EcInfoOdAccessFlags
    {
        ERo,
        ERw,
        EWo
    }

    /// <summary>
    /// The states in which an access is allowed; ENoRestrictions (zero) allows it in every state.
    /// </summary>
    public enum EcInfoOdAccessRestrictions
    {
        ENoRestrictions,
        EPreOp,
        ESafeOp,
        EOp,
        EPreOpSafeOp,
        EPreOpOp,
        ESafeOpOp
    }

    public enum EcInfoOdCategory
    {
        EMandatory,
        EOptional,
        EConditional
    }

    public enum EcInfoOdPdoMapping
    {
        ENone,
        ERxPdo,
        ETxPdo,
        ETxOrRxPdo
    }

    /// <summary>
    /// The texts of the object flags in description files. Parse gives the passed default for a
    /// text it does not know.
    /// </summary>
    public static class EcInfoOdFlagsHelper
    {
        private static readonly string[] AccessFlagNames = { "ro", "rw", "wo" };
        private static readonly string[] RestrictionNames = { "", "PreOP", "SafeOP", "OP", "PreOP_SafeOP", "PreOP_OP", "SafeOP_OP" };
        private static readonly string[] CategoryNames = { "m", "o", "c" };
        private static readonly string[] PdoMappingNames = { "", "R", "T", "RT" };

        private static int Find(string[] names, string text)
        {
            if (text == null)
                return -1;
            return Array.FindIndex(names, n => n.Length > 0 && n.Equals(text.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public static string GetName(EcInfoOdAccessFlags input) { return AccessFlagNames[(int)input]; }
        public static string GetName(EcInfoOdAccessRestrictions input) { return RestrictionNames[(int)input]; }
        public static string GetName(EcInfoOdCategory input) { return CategoryNames[(int)input]; }
        public static string GetName(EcInfoOdPdoMapping input) { return PdoMappingNames[(int)input]; }

        public static EcInfoOdAccessFlags Parse(EcInfoOdAccessFlags input, string text)
        {
            int i = Find(AccessFlagNames, text);
            return i < 0 ? input : (EcInfoOdAccessFlags)i;
        }

        public static EcInfoOdAccessRestrictions Parse(EcInfoOdAccessRestrictions input, string text)
        {
            int i = Find(RestrictionNames, text);
            return i < 0 ? input : (EcInfoOdAccessRestrictions)i;
        }

        public static EcInfoOdCategory Parse(EcInfoOdCategory input, string text)
        {
            int i = Find(CategoryNames, text);
            return i < 0 ? input : (EcInfoOdCategory)i;
        }

        /// <summary>
        /// "TR" is read as "RT".
        /// </summary>
        public static EcInfoOdPdoMapping Parse(EcInfoOdPdoMapping input, string text)
        {
            if (text != null && text.Trim().Equals("TR", StringComparison.OrdinalIgnoreCase))
                return EcInfoOdPdoMapping.ETxOrRxPdo;
            int i = Find(PdoMappingNames, text);
            return i < 0 ? input : (EcInfoOdPdoMapping)i;
        }
    }
}
