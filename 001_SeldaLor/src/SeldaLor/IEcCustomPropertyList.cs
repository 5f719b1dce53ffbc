/*
 * String-to-string property list with an indexer, a key listing, a containment test, single
 * removal and two clearing methods.
 */
namespace SeldaLor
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
