/*
 * Adds to the BK1120 slave a typed view of its catalog device and a plain settable record that
 * Serialize fills and Deserialize reads back.
 */
using System;
using EcEniEngine;

namespace SeldaLor
{
    partial class EcGatewayBk1120Slave
    {
        /// <summary>
        /// Because of the as cast, this is null when CatalogDevice is unset or is not a
        /// Bk1120CatalogDevice.
        /// </summary>
        public EcEniEngine.EcEniGatewayBk1120.Bk1120CatalogDevice Bk1120CatalogDevice { get { return CatalogDevice as EcEniEngine.EcEniGatewayBk1120.Bk1120CatalogDevice; } }
        public class Bk1120ConfigSlave
        {
            uint _UniqueId;
            public uint UniqueId { get { return _UniqueId; } set { _UniqueId = value; } }
            uint _Type;
            public uint Type { get { return _Type; } set { _Type = value; } }
            uint _SubType;
            public uint SubType { get { return _SubType; } set { _SubType = value; } }
            string _Name;
            public string Name { get { return _Name; } set { _Name = value; } }
        }
    }
}
