/*
 * Destroys the assigned mesh with its component, using Destroy while playing and DestroyImmediate
 * otherwise.
 */
namespace DorteRel.Reborn
{
    using UnityEngine;

    /// <summary>Releases an unshared mesh with the component that owns it.</summary>
    public sealed class ArchitectureMeshLifetime062 : MonoBehaviour
    {
        public Mesh mesh;
        void OnDestroy()
        {
            if (mesh == null) return;
            Mesh value = mesh;
            mesh = null;
            if (Application.isPlaying) Destroy(value);
            else DestroyImmediate(value);
        }
    }
}
