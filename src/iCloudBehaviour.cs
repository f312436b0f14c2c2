/*
 * Holds an on/off cloud setting, stored in PlayerPrefs as 1 or 0 and announced through
 * OnChangeCloudEnable on every assignment. Start restores the setting, defaulting to enabled, and
 * the component listens to ResourceManager's save event while enabled.
 */
using System;
using UnityEngine;

namespace net.priririx.words
{
    public class iCloudBehaviour : MonoBehaviour
    {
        private static string CLOUD_STATE = "ICLOUD_STATE";
        bool isCloudEnable = true;
        public event Action<bool> OnChangeCloudEnable;

        public bool IsCloudEnable
        {
            get { return isCloudEnable; }
            set
            {
                isCloudEnable = value;
                // The value is saved and the event raised even when it is unchanged, so listeners
                // can receive repeated notifications.
                PlayerPrefs.SetInt(CLOUD_STATE, isCloudEnable ? 1 : 0);

                if (OnChangeCloudEnable != null)
                    OnChangeCloudEnable(isCloudEnable);
            }
        }
        void Start()
        {
            // Assigns through the property so subscribers receive the restored value; OnEnable has
            // already run by this point.
            IsCloudEnable = PlayerPrefs.GetInt(CLOUD_STATE, 1) == 1 ? true : false;
        }

        private void OnEnable()
        {
            ResourceManager.Instance.OnSaveAllData += ResourceManager_OnSaveAllData;
        }
        private void OnDisable()
        {
            // Skips unsubscribing when no ResourceManager instance exists.
            if(!ResourceManager.IsNull)
                ResourceManager.Instance.OnSaveAllData -= ResourceManager_OnSaveAllData;
        }
        void OnCloudDataReceivedAction(iCloudData obj)
        {
        }

        public void DeleteAll()
        {
        }

        public void Load()
        {
        }

        private void ResourceManager_OnSaveAllData(bool value)
        {
        }
    }
}
