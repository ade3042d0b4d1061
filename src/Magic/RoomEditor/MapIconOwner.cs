/*
 * Shows an object's icon on the MiniMap once the icon asset has loaded, and removes it when the
 * object is destroyed or released to a pool, if hideOnDisable is set. The displayed flag makes
 * repeated Display and Hide calls no-ops. The loaded flag is static, so every owner shares it: any
 * OnDestroy clears it for all, and the next Display on any owner loads the asset again before
 * showing.
 */
using System.Collections;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
namespace Magic.RoomEditor
{
    public class MapIconOwner : MonoBehaviour, IPooled
    {
        public MapIcon MyMapIcon { get; set; }
        public bool startDisabled;
        public bool hideOnDisable=true;
        public Sprite icon;
        public MagicAsset mapIcon;
        private bool displayed;
        private static bool loaded;

        public void Display()
        {
            if (displayed||!gameObject.activeSelf || MiniMap.singleton == null) return;

            // Until the icon asset has loaded, it is loaded and the display is put off until the
            // loaded flag becomes true.
            if (!loaded) 
            {
                ResourceLoader.singleton.LoadSingle(mapIcon, false, SetLoaded);
                StartCoroutine(MagicUtility.RunWhenTrue(EffectiveDisplay, GetLoaded));
            }
            else
                EffectiveDisplay();
        }

        private bool GetLoaded()
        {
            return loaded;
        }

        private void SetLoaded()
        {
            loaded = true;
        }

        private void EffectiveDisplay()
        {
            displayed = true;
            MiniMap.singleton.DisplayItem(this,startDisabled);
        }

        public void Hide()
        {
            if (!displayed) return;

            if (MiniMap.singleton != null)
                MiniMap.singleton.RemoveItem(this);

            displayed = false;
        }

        private void Start()
        {
            // Display is the load callback here, and this load does not set the shared loaded
            // flag.
            ResourceLoader.singleton.LoadSingle(mapIcon, false, Display);
        }

        public void OnDestroy()
        {
            if(hideOnDisable)
                Hide();
            // Clears the flag for every owner, not just this one.
            loaded = false;
        }

        public void OnRelease()
        {
            if(hideOnDisable)
                Hide();
        }

        /// <summary>
        /// These calls do nothing when there is no MiniMap singleton.
        /// </summary>
        public void OnDisable()
        {
            // Runs whatever hideOnDisable is; that flag only governs OnDestroy and OnRelease.
            if (MiniMap.singleton != null)
                MiniMap.singleton.DisableItem(this);
        }

        public void OnEnable()
        {
            if (MiniMap.singleton != null)
                MiniMap.singleton.EnableItem(this);
        }

        public void OnInstantiate()
        {
            Display();
        }

        /// <summary>
        /// Starts the asset load while pooling, and sets the shared flag from the load callback
        /// only if it is not set yet.
        /// </summary>
        public IEnumerator OnPrePool()
        {
            if (loaded)
                ResourceLoader.singleton.LoadSingle(mapIcon, false);
            else
                ResourceLoader.singleton.LoadSingle(mapIcon, false, SetLoaded);

            yield break;
        }
    }
}
