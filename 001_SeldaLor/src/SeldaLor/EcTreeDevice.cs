/*
 * Wraps a numeric device id and formats it as display text or a tree name from resource strings;
 * the virtual serialization methods do nothing here.
 */
namespace SeldaLor
{
    public class EcTreeDevice
    {
		private uint _uniqueId;

        public uint UniqueId
		{
			get { return _uniqueId; }
			set { _uniqueId = value; }
		}

        public override string ToString()
        {
            return string.Concat(AppStrings.ResourceStrings.DeviceTextPrefix(), UniqueId, AppStrings.ResourceStrings.DeviceTextSuffix());
        }

        public virtual string ToTreeName()
        {
            return string.Concat(AppStrings.ResourceStrings.DeviceTreeNamePrefix(), UniqueId);
        }

        public virtual object Serialize()
        {
            // The base version returns null, so callers get no data unless a subclass overrides
            // this.
            return null;
        }

        public virtual void Deserialize(object data) {}
    }
}
