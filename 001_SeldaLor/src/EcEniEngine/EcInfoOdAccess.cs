/*
 * Holds an access-flags value and separate read and write restriction values as settable
 * properties with no logic of their own.
 */
namespace EcEniEngine
{
    using System.Xml.XPath;
    using EcResources.Logger;
    using za;

    public class EcInfoOdAccess
    {
        #region EcInfoOdAccess Properties

        public EcInfoOdAccessFlags AccessFlags { get; set; }

        public EcInfoOdAccessRestrictions ReadRestrictions { get; set; }

        public EcInfoOdAccessRestrictions WriteRestrictions { get; set; }
        #endregion
    }
}
