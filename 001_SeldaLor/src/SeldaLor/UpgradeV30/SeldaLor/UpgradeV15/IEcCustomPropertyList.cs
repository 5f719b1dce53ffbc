/*
 * Same members as SeldaLor.IEcCustomPropertyList, but a distinct interface; a class that
 * implements one does not implement the other.
 */
#pragma warning disable 1591

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    public interface IEcCustomPropertyList
    {
        string this[string id] { get; set; }
        string[] Keys { get; }
        bool ContainsKey(string id);

        void Remove(string key);
        void Clear();
        void ClearAll();
    }
}
