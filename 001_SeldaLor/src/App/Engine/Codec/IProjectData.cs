/*
 * Get and set methods for a project's pages, label and payload, plus a title and a path. Each
 * method is marked SpecialName, the metadata flag that compiled property accessors also carry.
 */
namespace App.Engine.Codec
{
    using System.Collections.Generic;

    internal interface IProjectData
    {
        [System.Runtime.CompilerServices.SpecialName]
        List<global::Topology.BlockKind> GetPages();

        [System.Runtime.CompilerServices.SpecialName]
        void SetPages(List<global::Topology.BlockKind> p0);

        [System.Runtime.CompilerServices.SpecialName]
        string GetLabel();

        [System.Runtime.CompilerServices.SpecialName]
        byte[] GetPayload();

        [System.Runtime.CompilerServices.SpecialName]
        void SetPayload(byte[] p0);

        /// <summary>
        /// Title and path have getters only, so they cannot be changed through this interface.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        string GetTitle();

        [System.Runtime.CompilerServices.SpecialName]
        void SetLabel(string p0);

        [System.Runtime.CompilerServices.SpecialName]
        string GetPath();
    }
}
