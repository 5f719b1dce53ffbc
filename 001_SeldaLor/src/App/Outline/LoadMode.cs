/*
 * Declares a provider of IProjectData and a three-value load mode whose default, 0, is None.
 */
namespace App.Outline
{
    internal interface IProjectSource
    {
        App.Engine.Codec.IProjectData GetProject();
    }

    internal enum LoadMode
    {
        None = 0,
        Fast = 1,
        Full = 2
    }
}
