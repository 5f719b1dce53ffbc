/*
 * The EL6752 slave variant that can be saved and restored. It packs its UniqueId, Name, Settings
 * and Startups into an El6752ConfigSlave and reads them back. After a load it rebuilds its catalog
 * data.
 */
using System.Collections.Generic;
using static EcEniEngine.EcEniGateway;

namespace SeldaLor
{
    public class EcGatewayEl6752Slave : EcGatewayEl6752BaseSlave
    {
        public EcGatewayEl6752Slave(EcGatewayEl6752 gateway)
            : base(gateway)
        {
            Name = "EL6752/xxx0 Slave";
        }

        #region Implementations

        /// <summary>
        /// Settings and Startups are placed into the config by reference, not copied, so later
        /// edits to this slave also show in an unsaved config object.
        /// </summary>
        public override object Serialize()
        {
            var target = new El6752ConfigSlave
            {
                UniqueId = UniqueId,

                Name = Name,

                Settings = Settings,
                Startups = Startups
            };

            return target;
        }

        /// <summary>
        /// Does nothing if the data is not an El6752ConfigSlave or the gateway's engine object is
        /// not an EcEniGatewayEl6752. Modules and EdsContent are not part of the saved data.
        /// </summary>
        public override void Deserialize(object data)
        {
            var source = data as El6752ConfigSlave;

            if (source == null)
            {
                return;
            }

            //Don't allow deserialize if type mismatch
            if (!(Gateway.EniGateway is EcEniEngine.EcEniGatewayEl6752))
            {
                return;
            }

            UniqueId = source.UniqueId;

            Name = source.Name;

            Settings = source.Settings;
            Startups = source.Startups;

            LoadCatalogData();
        }

        #endregion

        #region Sub-Classes

        /// <summary>
        /// Saved form of the slave.
        /// </summary>
        public class El6752ConfigSlave
        {
            public uint UniqueId { get; set; }

            public string Name { get; set; }

            public El6752SlaveSettings Settings { get; set; }
            public List<El6752SlaveStartup> Startups { get; set; }
        }

        #endregion
    }
}
