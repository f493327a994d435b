/*
 * Tracks registered hero previews and remembers one as the current choice: each preview's click
 * event routes to OnHeroSelected, which deselects the previous choice and looks up the new one by
 * hero index. OnSceneSwitch clears the choice and deselects every preview, and OnDestroy drops all
 * subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace General.Interface
{
    public class HeroCollectorManager : MonoBehaviour
    {
        private HeroCollectorPreview _currentSelectedHero;
        private List<HeroCollectorPreview> _heroPreviews = new List<HeroCollectorPreview>();

        public void OnSceneSwitch()
        {
            _currentSelectedHero = null;

            for (int i = 0; i < _heroPreviews.Count; i++)
            {
                // Unity's null check also skips previews whose objects were destroyed.
                if (_heroPreviews[i] != null)
                {
                    _heroPreviews[i].Deselect();
                }
            }
        }

        public void RegisterHeroPreview(HeroCollectorPreview preview)
        {
            // The Contains check keeps the list free of duplicates and subscribes each preview
            // once.
            if (!_heroPreviews.Contains(preview))
            {
                _heroPreviews.Add(preview);
                preview.OnClickEvent += OnHeroSelected;
            }
        }

        public void UnregisterHeroPreview(HeroCollectorPreview preview)
        {
            if (_heroPreviews.Contains(preview))
            {
                _heroPreviews.Remove(preview);
                preview.OnClickEvent -= OnHeroSelected;
            }
        }

        private void OnHeroSelected(HeroConfig heroConfig, int heroIndex)
        {
            // The previous choice is deselected first; List.Find then returns null when no
            // registered preview has the clicked index, leaving nothing current.
            if (_currentSelectedHero != null)
            {
                _currentSelectedHero.Deselect();
            }

            // Select new hero
            _currentSelectedHero = _heroPreviews.Find(x => x.GetHeroIndex() == heroIndex);
        }

        private void OnDestroy()
        {
            // Cleanup event subscriptions
            foreach (var preview in _heroPreviews)
            {
                if (preview != null)
                {
                    preview.OnClickEvent -= OnHeroSelected;
                }
            }
            _heroPreviews.Clear();
        }
    }
}
