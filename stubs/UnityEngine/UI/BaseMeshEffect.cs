// Stand-in for Unity's UI BaseMeshEffect (engine replaced by a plain .NET stand-in).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A component that edits the mesh of the Graphic beside it.
    /// </summary>
    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }
}
