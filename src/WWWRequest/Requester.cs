/*
 * Sends the game's HTTP requests from a Unity component and returns each result through a
 * callback. Each public method packs a URL, optional caller data and a callback into a
 * DataRequest. Call then starts the _Call coroutine, which issues a GET, or a POST when a form is
 * given, and waits for it to finish. HandleResponse writes the results onto that same DataRequest
 * and invokes the callback. The social-network methods build controller URLs under requestPath and
 * sign each one with an MD5 of salt plus the user id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace net.priririx.words.WWWRequest
{
    public class Requester : MonoBehaviour
    {
        /// <summary>
        /// Serialized, so a value set in the Inspector replaces this default; each social-network
        /// URL is this prefix followed by a controller script name and its query.
        /// </summary>
        [SerializeField] string requestPath = "https://api.wordgame.example/games/abcat/";
        /// <summary>
        /// Prepended to the user id before MD5 hashing in all four social-network methods; changing
        /// it changes every hash sent.
        /// </summary>
        string salt = "YOUR_REQUEST_SALT";

        /// <summary>
        /// Uses url exactly as given, without the requestPath prefix; data is not touched here and
        /// comes back in the DataRequest passed to the callback.
        /// </summary>
        public void RequestURL(string url, Action<DataRequest> callbackFunction = null, object[] data = null)
        {
            DataRequest dataRequest = new DataRequest();

            dataRequest.url = url;
            dataRequest.data = data;
            dataRequest.callback = callbackFunction;

            Call(dataRequest);
        }

        /// <summary>
        /// The callback receives a center-pivoted sprite, or null after an error is logged.
        /// </summary>
        public void DownloadTexture2D(string url, int width, int height, Action<Sprite> callbackFunction = null)
        {
            DataRequest dataRequest = new DataRequest();

            dataRequest.url = url;
            dataRequest.callback = delegate (DataRequest d) {
                if (d.error == null)
                {
                    // LoadImage resizes the texture to the decoded image, so width and height only
                    // set the starting size; the rect below reads texture.width and texture.height
                    // afterwards, so a 64x64 request that loads a 200x100 PNG yields a 200x100
                    // sprite.
                    var texture = new Texture2D(width, height);
                    texture.LoadImage(d.bytes);
                    Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    if (callbackFunction != null)
                    {
                        callbackFunction(sprite);
                    }
                }
                else
                {
                    Debug.LogError("DownloadTexture2D Error: " + d.error);
                    if (callbackFunction != null)
                    {
                        callbackFunction(null);
                    }
                }
            };

            Call(dataRequest);
        }

        #region VkNetwork methods

        /// <summary>
        /// Fetches profile data by VK id with a GET; the Facebook id is sent when Facebook is
        /// authorized, otherwise the literal "-1".
        /// </summary>
        public void GetInfoByVk(string vkId, Action<DataRequest> callbackFunction, object[] data = null)
        {
            string fbId = "-1";
            if (SocialNetworkManager.Instance.FbController.IsAuthorized)
            {
                FbProfile fbProfile = (FbProfile)SocialNetworkManager.Instance.FbController.Profile;
                fbId = fbProfile.FbId;
            }


            // The hash is the helper's MD5 of salt followed by the VK id, lowercased; for vkId
            // "42" with Facebook signed out the URL ends
            // "vk_user_controller.php?vkId=42&fbId=-1&hash=<hash>&action=getInfo".
            string reqContent = string.Format("vk_user_controller.php?vkId={0}&fbId={1}&hash={2}&action=getInfo", vkId, fbId, Helpers.CreateMD5(salt + vkId).ToLower());

            DataRequest dataRequest = new DataRequest();

            dataRequest.url = requestPath + reqContent;
            dataRequest.data = data;
            dataRequest.callback = callbackFunction;

            Call(dataRequest);
        }

        public void SetInfoByVk(VkProfile vkProfile, Action<DataRequest> callbackFunction, object[] data = null)
        {
            // Builds the POST body: booleans are sent as "1" or "0", other values as their
            // ToString text; names, avatar, LastSaveEnergy and the group flags are not sent.
            WWWForm form = new WWWForm();
            form.AddField("vkId", vkProfile.VkId.ToString());
            form.AddField("bestScore", vkProfile.BestScore.ToString());
            form.AddField("isBuyNoAds", vkProfile.IsBuyNoAds ? "1" : "0");
            form.AddField("totalMoney", vkProfile.TotalMoney.ToString());
            form.AddField("ruUserLevelInfo", vkProfile.RuUserLevelInfo.ToString());
            form.AddField("enUserLevelInfo", vkProfile.EnUserLevelInfo.ToString());
            form.AddField("esUserLevelInfo", vkProfile.EsUserLevelInfo.ToString());
            form.AddField("frUserLevelInfo", vkProfile.FrUserLevelInfo.ToString());
            form.AddField("itUserLevelInfo", vkProfile.ItUserLevelInfo.ToString());
            form.AddField("geUserLevelInfo", vkProfile.GeUserLevelInfo.ToString());
            form.AddField("ptrbUserLevelInfo", vkProfile.PtrbUserLevelInfo.ToString());
            form.AddField("trUserLevelInfo", vkProfile.TrUserLevelInfo.ToString());
            form.AddField("amuletRang", vkProfile.AmuletRang.ToString());
            form.AddField("energyValue", vkProfile.EnergyValue.ToString());
            form.AddField("freezeBoosterValue", vkProfile.FreezeBoosterValue.ToString());
            form.AddField("castTopBoosterValue", vkProfile.CastTopBoosterValue.ToString());
            form.AddField("tutorialStep", vkProfile.TutorialStep.ToString());

            // Only the hash and action go in the query string; the VK id itself travels in the
            // form, and the hash is computed from that same id.
            string reqContent = string.Format("vk_user_controller.php?hash={0}&action=setInfo", Helpers.CreateMD5(salt + vkProfile.VkId).ToLower());
            DataRequest dataRequest = new DataRequest();

            dataRequest.url = requestPath + reqContent;
            dataRequest.data = data;
            dataRequest.callback = callbackFunction;

            // Passing the form makes _Call issue a POST instead of a GET.
            Call(dataRequest, form);
        }

        #endregion

        #region FcbkNetwork methods

        /// <summary>
        /// Mirrors GetInfoByVk for Facebook: the VK id is sent when VK is authorized, otherwise
        /// "-1", and the hash is built from salt plus the Facebook id.
        /// </summary>
        public void GetInfoByFb(string fbId, Action<DataRequest> callbackFunction, object[] data = null)
        {
            string vkId = "-1";
            if (SocialNetworkManager.Instance.VkController.IsAuthorized)
            {
                VkProfile vkProfile = (VkProfile)SocialNetworkManager.Instance.VkController.Profile;
                vkId = vkProfile.VkId;
            }
            string reqContent = string.Format("fb_user_controller.php?fbId={0}&vkId={1}&hash={2}&action=getInfo", fbId, vkId, Helpers.CreateMD5(salt + fbId).ToLower());

            DataRequest dataRequest = new DataRequest();

            dataRequest.url = requestPath + reqContent;
            dataRequest.data = data;
            dataRequest.callback = callbackFunction;

            Call(dataRequest);
        }

        /// <summary>
        /// Sends the same form fields as SetInfoByVk, except the id field is fbId, which is also
        /// the hash input.
        /// </summary>
        public void SetInfoByFb(FbProfile fbProfile, Action<DataRequest> callbackFunction, object[] data = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("fbId", fbProfile.FbId.ToString());
            form.AddField("bestScore", fbProfile.BestScore.ToString());
            form.AddField("isBuyNoAds", fbProfile.IsBuyNoAds ? "1" : "0");
            form.AddField("totalMoney", fbProfile.TotalMoney.ToString());
            form.AddField("ruUserLevelInfo", fbProfile.RuUserLevelInfo.ToString());
            form.AddField("enUserLevelInfo", fbProfile.EnUserLevelInfo.ToString());
            form.AddField("esUserLevelInfo", fbProfile.EsUserLevelInfo.ToString());
            form.AddField("frUserLevelInfo", fbProfile.FrUserLevelInfo.ToString());
            form.AddField("itUserLevelInfo", fbProfile.ItUserLevelInfo.ToString());
            form.AddField("geUserLevelInfo", fbProfile.GeUserLevelInfo.ToString());
            form.AddField("ptrbUserLevelInfo", fbProfile.PtrbUserLevelInfo.ToString());
            form.AddField("trUserLevelInfo", fbProfile.TrUserLevelInfo.ToString());
            form.AddField("amuletRang", fbProfile.AmuletRang.ToString());
            form.AddField("energyValue", fbProfile.EnergyValue.ToString());
            form.AddField("freezeBoosterValue", fbProfile.FreezeBoosterValue.ToString());
            form.AddField("castTopBoosterValue", fbProfile.CastTopBoosterValue.ToString());
            form.AddField("tutorialStep", fbProfile.TutorialStep.ToString());

            string reqContent = string.Format("fb_user_controller.php?hash={0}&action=setInfo", Helpers.CreateMD5(salt + fbProfile.FbId).ToLower());
            DataRequest dataRequest = new DataRequest();

            dataRequest.url = requestPath + reqContent;
            dataRequest.data = data;
            dataRequest.callback = callbackFunction;

            Call(dataRequest, form);
        }

        #endregion

        /// <summary>
        /// The coroutine runs on this component, so destroying it or deactivating its GameObject
        /// stops the request, and the callback never runs.
        /// </summary>
        private void Call(DataRequest data, WWWForm form = null)
        {
            StartCoroutine(_Call(data, form));
        }

        private IEnumerator _Call(DataRequest data, WWWForm form = null)
        {
            WWW www;
            if(form == null)
            {
                // EscapeUriString percent-encodes characters such as spaces but keeps ?, & and =
                // as they are, so the query structure built by the callers survives.
                www = new WWW(Uri.EscapeUriString(data.url));
            }
            else
            {
                www = new WWW(Uri.EscapeUriString(data.url), form);
            }
            
            // Yielding the WWW suspends the coroutine until the request finishes, whether it
            // succeeds or not.
            yield return www;
            HandleResponse(www, data);
            // Runs only after HandleResponse and the callback have returned, so callbacks read
            // results while the WWW is alive; an exception thrown in a callback ends the coroutine
            // before this line.
            www.Dispose();
        }

        private void HandleResponse(WWW www, DataRequest data)
        {
            // Fills the caller's own DataRequest and then calls the callback synchronously inside
            // the coroutine; with no callback the request still completes but its result is
            // dropped.
            data.response = www.text;
            data.error = www.error;
            data.bytes = www.bytes;

            if (data.callback != null)
            {
                data.callback(data);
            }
        }
    }
}
