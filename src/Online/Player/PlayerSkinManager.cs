/*
 * Reads a saved skin index at Start and applies it to the character's mesh renderer.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Online.Player
{
    public class PlayerSkinManager : MonoBehaviour
    {
        [SerializeField] private SkinnedMeshRenderer _characterMeshRenderer;
        private Material _characterMaterial;

        public int SelectedSkinIndex { get; set; } = -1;

        public void Start()
        {
            // GetSkinData returns default, so the index becomes 0 instead of the initial -1.
            SelectedSkinIndex = GetSkinData("SelectedPlayerSkin");
            UpdateSkin(SelectedSkinIndex);

            UpdateSkin(SelectedSkinIndex);
        }

        private void OnSkinChanged()
        {
            UpdateSkin(SelectedSkinIndex);
        }

        private void UpdateSkin(int skinIndex)
        {
            if (_characterMaterial == null)
            {
                // Renderer.material gives this renderer its own material instance; it is cached so
                // later calls reuse the same instance.
                _characterMaterial = _characterMeshRenderer.material;
            }
        }


        private int GetSkinData(string key)
        {
            return default;
        }
    }
}
