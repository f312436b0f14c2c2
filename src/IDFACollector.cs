/*
 * Keeps a running count of seconds played and, once per launch, posts that count with the
 * advertising identifier to a tracking URL. Start loads the stored values from PlayerPrefs and
 * starts two coroutines. One adds a second and saves it every second. The other waits ten seconds
 * and, if the network is reachable, requests the advertising identifier. The identifier callback
 * builds a form and passes it to Call, which runs the request as a coroutine and copies the result
 * into a DataRequest before invoking its callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace net.priririx.words
{
    public class IDFACollector : MonoBehaviour
    {

        /// <summary>
        /// Holds a request's URL and, once the request finishes, the response text, error and raw
        /// bytes that HandleResponse fills in.
        /// </summary>
        public class DataRequest
        {
            public string url;
            public string response;
            public string error;
            public object[] data;
            public Action<DataRequest> callback = null;
            public byte[] bytes;
        }


        /// <summary>
        /// Serialized, so a value set in the Inspector replaces this default.
        /// </summary>
        [SerializeField] string trackUrl = "https://services.analytics.example/analytics/data.php?action=track";
        const string keyTotalTime = "A_TOTAL_GAME_TIME";
        const string keyPayingCount = "A_PAYING_COUNT";
        int totalTime;
        /// <summary>
        /// Static, so it is shared by every instance and reloaded from PlayerPrefs by each Start.
        /// </summary>
        static int payingCount;

        private void Start()
        {
            // Defaults to 1 when nothing is stored yet, so a first launch reports 1 rather than 0.
            totalTime = PlayerPrefs.GetInt(keyTotalTime, 1);
            payingCount = PlayerPrefs.GetInt(keyPayingCount, 0);
            StartCoroutine(CountTotalTime());
            StartCoroutine(SendCustomData());
        }

        IEnumerator CountTotalTime()
        {
            PlayerPrefs.SetInt(keyTotalTime, totalTime);
            while (true)
            {
                // WaitForSeconds follows Time.timeScale, so less time is counted under a lowered
                // time scale and none while it is 0; saving after each tick means a crash loses at
                // most one second.
                yield return new WaitForSeconds(1);
                totalTime++;
                PlayerPrefs.SetInt(keyTotalTime, totalTime);
            }
        }

        IEnumerator SendCustomData()
        {
            yield return new WaitForSeconds(10);
            // Sent at most once per Start; with no connection the coroutine ends without retrying.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                TrackCustomData();
            }
            yield break;
        }

        private void TrackCustomData()
        {
            Application.RequestAdvertisingIdentifierAsync(
              (string advertisingId, bool trackingEnabled, string error) =>
              {
                  // A null id means none was given, and nothing is sent; nor is it when the user
                  // turned ad tracking off.
                  if (advertisingId != null && trackingEnabled)
                  {
                      WWWForm form = new WWWForm();
                      form.AddField("ad_id", advertisingId);
                      form.AddField("paying", payingCount);
                      form.AddField("os", "Android");
                      form.AddField("lang", Application.systemLanguage.ToString());
                      // The seconds counted so far, read at the moment the identifier arrives.
                      form.AddField("time_since_install", totalTime);
                      form.AddField("game_name", "wordycatplus");
                      // The callback is empty, so the server's reply goes unused.
                      Call(new DataRequest()
                      {
                          url = trackUrl,
                          callback = (dq) =>
                          {
                          }
                      }, form);
                  }
              }
            );
        }

        void Call(DataRequest data, WWWForm form = null)
        {
            StartCoroutine(_Call(data, form));
        }

        IEnumerator _Call(DataRequest data, WWWForm form = null)
        {
            WWW www;
            if (form == null)
            {
                // With no form this is a GET; when a form is given, the WWW constructor posts it.
                www = new WWW(Uri.EscapeUriString(data.url));

            }
            else
            {
                www = new WWW(Uri.EscapeUriString(data.url), form);
            }
            // Waits until the request completes, whether it succeeded or failed.
            yield return www;
            HandleResponse(www, data);
            www.Dispose();
        }

        void HandleResponse(WWW www, DataRequest data)
        {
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
