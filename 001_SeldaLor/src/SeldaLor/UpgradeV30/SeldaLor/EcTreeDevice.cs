/*
 * Base tree node identified by UniqueId: ToString and ToTreeName build display text by joining
 * resource strings with the id, and Serialize and Deserialize are empty virtual hooks that
 * subclasses may override.
 */
namespace SeldaLor.UpgradeV30.SeldaLor
{
    public class EcTreeDevice
    {
        // Methods
        public override string ToString()
        {
            return string.Concat(AppStrings.ResourceStrings.FW(), this.UniqueId, AppStrings.ResourceStrings.Fw());
        }

        public virtual string ToTreeName()
        {
            return string.Concat(AppStrings.ResourceStrings.FX(), this.UniqueId);
        }

        public virtual object Serialize()
        {
            return null;
        }

        public virtual void Deserialize(object data)
        {
        }

        // Properties
        public uint UniqueId { get; set; }
    }
}
