// Plain stand-in for Unity's WWW and WWWForm (not the real engine): real requests through a static
// HttpClient, started at construction; isDone waits for the answer (at most the client's timeout),
// so a coroutine yielding a WWW resumes on the next frame with it and runs do not depend on the
// network's speed.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }

    /// <summary>GET without a form, POST (application/x-www-form-urlencoded) with one.</summary>
    public sealed class WWW : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Task sending;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            sending = Task.Run(() => Send(url, form));
        }

        public bool isDone { get { sending.Wait(); return true; } }
        public string text { get; private set; }
        public byte[] bytes { get; private set; }

        /// <summary>Null on success.</summary>
        public string error { get; private set; }

        /// <summary>Nothing native is held here: the answer was read whole.</summary>
        public void Dispose() { }

        private async Task Send(string url, WWWForm form)
        {
            try
            {
                using (HttpResponseMessage r = form == null
                    ? await Client.GetAsync(url)
                    : await Client.PostAsync(url, new FormUrlEncodedContent(form.fields)))
                {
                    bytes = await r.Content.ReadAsByteArrayAsync();
                    text = System.Text.Encoding.UTF8.GetString(bytes);
                    if (!r.IsSuccessStatusCode)
                    {
                        error = (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                text = "";
                bytes = new byte[0];
            }
        }
    }
}
