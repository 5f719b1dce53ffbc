/*
 * Holds the list of gateways and turns them into name and string pairs for saving. On load it
 * feeds those strings back to the gateways whose names match. It also finds gateways by class or
 * by EGatewayType, using two static tables that map each enum value to a gateway class and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SeldaLor.EcGatewayList;
using static EcEniEngine.EcEniGateway;

namespace SeldaLor
{
    public class EcGatewayList
    {
        #region Sub-Classes

        /// <summary>
        /// Name identifies the gateway on load. Data holds the gateway's Serialize result as
        /// converted to a string by EcTypeSerializer.
        /// </summary>
        public class GatewayConfigDevice
        {
            public string Name { get; set; }

            public string Data { get; set; }
        }

        #endregion

        #region Properties

        private List<EcGateway> _gateways;

        public List<EcGateway> Gateways { get { return _gateways; } private set { _gateways = value; } }

        #endregion

        #region Constructor

        internal EcGatewayList()
        {
            Gateways = new List<EcGateway>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null, not an empty list, when there are no gateways. A gateway whose Serialize
        /// returns null gets no entry, so the result can hold fewer items than Gateways.
        /// </summary>
        public List<GatewayConfigDevice> SerializeData()
        {
            if (Gateways.Count == 0)
            {
                return null;
            }

            var configGateways = new List<GatewayConfigDevice>();

            foreach (var device in Gateways)
            {
                var data = device.Serialize();

                if (data != null)
                {
                    var gateway = new GatewayConfigDevice { Name = device.Name, Data = EcTypeSerializer.Instance.Serialize(data) };

                    configGateways.Add(gateway);
                }
            }

            return configGateways;
        }

        /// <summary>
        /// Each entry goes to the first gateway whose Name equals the entry's name exactly,
        /// case-sensitive. Entries without a match are skipped. If an entry's Data deserializes to
        /// null, the method returns at once, so entries after it are not applied.
        /// </summary>
        public void DeserializeData(List<GatewayConfigDevice> configGateways)
        {
            if (configGateways == null)
            {
                return;
            }

            foreach (var item in configGateways)
            {
                var device = Gateways.FirstOrDefault(gateway => gateway.Name.Equals(item.Name));

                if (device == null)
                {
                    continue;
                }

                var data = EcTypeSerializer.Instance.Deserialize(item.Data);

                if (data == null)
                {
                    return;
                }

                device.Deserialize(data);
            }
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass of the requested type does not match. With
        /// duplicates, the first gateway in the list wins.
        /// </summary>
        public EcGateway GetByType(Type type)
        {
            return Gateways.FirstOrDefault(gateway => gateway.GetType() == type);
        }

        /// <summary>
        /// Unknown, or any value GatewayTypeToType does not map, gives null without searching the
        /// list.
        /// </summary>
        public EcGateway GetByType(EGatewayType slave)
        {
            var type = GatewayTypeToType(slave);

            return type != null ?  GetByType(type) : null;
        }

        /// <summary>
        /// A type counts as supported only when a gateway of exactly that class is in the list.
        /// </summary>
        public bool IsSupported(EGatewayType slave)
        {
            return GetByType(slave) != null;
        }

        #region Static Helper Methods


        /// <summary>
        /// Any value not listed, including Unknown, maps to null. Keep this switch in step with
        /// GatewayTypeFromType.
        /// </summary>
        public static Type GatewayTypeToType(EGatewayType type)
        {
            switch (type)
            {
                case EGatewayType.BK1120:
                   return typeof(EcGatewayBk1120);

                case EGatewayType.EL6224:
                    return typeof(EcGatewayEl6224);

                case EGatewayType.EL6631_0010:
                    return typeof(EcGatewayEl66310010);

                case EGatewayType.EL6731:
                    return typeof(EcGatewayEl6731);

                case EGatewayType.EL6731_0010:
                    return typeof(EcGatewayEl67310010);

                case EGatewayType.EL6751:
                    return typeof(EcGatewayEl6751);

                case EGatewayType.EL6751_0010:
                    return typeof(EcGatewayEl67510010);

                case EGatewayType.MDP:
                    return typeof(EcGatewayMdp);

                case EGatewayType.EL6752:
                    return typeof(EcGatewayEl6752);

                case EGatewayType.EL6752_0010:
                    return typeof(EcGatewayEl67520010);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Inverse of GatewayTypeToType. For example, typeof(EcGatewayEl6752) gives EL6752, which
        /// maps back to the same class. Exact comparison means subclasses and null both give
        /// Unknown.
        /// </summary>
        public static EGatewayType GatewayTypeFromType(Type type)
        {
            if (type == typeof(EcGatewayBk1120))
            {
                return EGatewayType.BK1120;
            }

            if (type == typeof(EcGatewayEl6224))
            {
                return EGatewayType.EL6224;
            }

            if (type == typeof(EcGatewayEl66310010))
            {
                return EGatewayType.EL6631_0010;
            }

            if (type == typeof(EcGatewayEl6731))
            {
                return EGatewayType.EL6731;
            }

            if (type == typeof(EcGatewayEl67310010))
            {
                return EGatewayType.EL6731_0010;
            }

            if (type == typeof(EcGatewayEl6751))
            {
                return EGatewayType.EL6751;
            }

            if (type == typeof(EcGatewayEl67510010))
            {
                return EGatewayType.EL6751_0010;
            }

            if (type == typeof(EcGatewayMdp))
            {
                return EGatewayType.MDP;
            }

            if (type == typeof(EcGatewayEl6752))
            {
                return EGatewayType.EL6752;
            }

            if (type == typeof(EcGatewayEl67520010))
            {
                return EGatewayType.EL6752_0010;
            }

            return EGatewayType.Unknown;
        }

        #endregion

        #endregion
    }
}
