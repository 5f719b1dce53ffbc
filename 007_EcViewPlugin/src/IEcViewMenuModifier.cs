/*
 * Lets a plugin inspect a menu and remove its entries, either by item or by language id.
 */
namespace EcViewPlugin
{
    public interface IEcViewMenuModifier
    {
        object[] GetItems(object menu);
        string GetName(object menu);
        bool Remove(object menu, object menuToRemove);
        bool RemoveByLangId(object menu, int langId);
    }
}
