/*
 * Links a gateway slave to a module entry that an MDP gateway looks up by module ident. The text
 * for display and the tree comes from the entry's module type when an entry is set, and from Name
 * otherwise. The saved form keeps only the unique id, the name and the module ident. Loading it
 * therefore looks the entry up again through the gateway instead of storing it.
 */
namespace SeldaLor
{
    public class EcGatewayMdpSlave : EcGatewaySlave
    {
        public uint ModuleIdent
        {
            // Zero means no module entry, and it is also the value Serialize writes in that case.
            get { return ModuleEntry == null ? 0 : ModuleEntry.ModuleIdent; }
        }

        private EcGatewayMdp.ModuleEntry moduleEntry;
        public EcGatewayMdp.ModuleEntry ModuleEntry
        {
            get { return this.moduleEntry; }
            set { this.moduleEntry = value; }
        }

        public EcGatewayMdpSlave(EcGatewayMdp gateway)
            : base(gateway)
        {
            Name = "mdp";
        }

        public override string ToString()
        {
            return ModuleEntry == null ? Name : ModuleEntry.ModuleType;
        }

        public override string ToTreeName()
        {
            return "Slave #" + UniqueId + " (" + (ModuleEntry != null
                ? ModuleEntry.ModuleType
                : Name);
        }

        public override object Serialize()
        {
            // Stores the module ident, which is zero when no module entry is set.
            return new MdpConfigSlave
            {
                UniqueId = UniqueId,
                ModuleIdent = this.ModuleIdent,
                Name = Name,
            };
        }

        public override void Deserialize(object data)
        {
            var config = data as MdpConfigSlave;
            // A null input or an object of any other type returns early and leaves the slave
            // unchanged.
            if (config == null)
            {
                return;
            }

            UniqueId = config.UniqueId;
            Name = config.Name;
            // ModuleEntry is looked up again from the saved ident through the gateway, not read
            // from the data.
            LoadEsiData(config.ModuleIdent);
        }

        public void LoadEsiData(uint moduleIdent)
        {
            var gateway = Gateway as EcGatewayMdp;
            // If the gateway is not an EcGatewayMdp, ModuleEntry keeps whatever value it had
            // before.
            if (gateway == null) { return; }

            // Whatever FindModuleEntry returns replaces the current entry.
            ModuleEntry = gateway.FindModuleEntry(moduleIdent);
        }

        /// <summary>
        /// Holds only what is saved for the slave, as written by Serialize and read back by
        /// Deserialize.
        /// </summary>
        public class MdpConfigSlave
        {
            private uint uniqueId;
            public uint UniqueId
            {
                get { return this.uniqueId; }
                set { this.uniqueId = value; }
            }

            private uint moduleIdent;
            public uint ModuleIdent
            {
                get { return this.moduleIdent; }
                set { this.moduleIdent = value; }
            }

            private string name;
            public string Name
            {
                get { return this.name; }
                set { this.name = value; }
            }
        }
    }
}
