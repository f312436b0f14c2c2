// Plain stand-in for the game's server and its analytics endpoint (not the real services): one small
// HTTP server on 127.0.0.1 answering vk_user_controller.php, fb_user_controller.php and
// analytics/data.php?action=track (each tracked post is written out as a line).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace LocalServer
{
    public class GameServer
    {
        private readonly string salt;
        private HttpListener listener;

        /// <summary>Posted fields of each player, by id.</summary>
        public readonly Dictionary<string, Dictionary<string, string>> VkUsers = new Dictionary<string, Dictionary<string, string>>();
        public readonly Dictionary<string, Dictionary<string, string>> FbUsers = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>Form fields of each analytics track request.</summary>
        public readonly List<Dictionary<string, string>> Tracked = new List<Dictionary<string, string>>();

        /// <param name="salt">The salt the game hashes ids with (hash = md5(salt + id), lower hex).</param>
        public GameServer(string salt)
        {
            this.salt = salt;
        }

        /// <summary>Answers "http://127.0.0.1:port/".</summary>
        public string Start()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string baseUrl = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Task.Run(Serve);
            return baseUrl;
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                NameValueCollection query = context.Request.QueryString;
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Dictionary<string, string> form = ToDictionary(HttpUtility.ParseQueryString(body));
                string path = context.Request.Url.AbsolutePath;
                string answer;
                if (path.EndsWith("/analytics/data.php") && query["action"] == "track")
                {
                    lock (Tracked)
                    {
                        Tracked.Add(form);
                        Console.WriteLine("analytics track: " + string.Join(", ", form.Select(f => f.Key + "=" + f.Value)));
                    }
                    answer = "{\"result\":\"ok\"}";
                }
                else if (path.EndsWith("/vk_user_controller.php"))
                {
                    answer = User(VkUsers, "vkId", query, form);
                }
                else if (path.EndsWith("/fb_user_controller.php"))
                {
                    answer = User(FbUsers, "fbId", query, form);
                }
                else
                {
                    answer = Error("unknown request");
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>setInfo stores the posted fields (id in the form), getInfo answers them (id in the
        /// query) under the keys VkProfile.Deserialize reads: camelCase to snake_case, the id as "id".</summary>
        private string User(Dictionary<string, Dictionary<string, string>> users, string idKey, NameValueCollection query, Dictionary<string, string> form)
        {
            string action = query["action"];
            string id;
            if (action != "setInfo")
            {
                id = query[idKey];
            }
            else if (!form.TryGetValue(idKey, out id))
            {
                id = null;
            }
            string hash = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(salt + id)));
            if (id == null || query["hash"] != hash)
            {
                return Error("wrong hash");
            }
            lock (users)
            {
                if (action == "setInfo")
                {
                    users[id] = form;
                    return "{\"result\":\"ok\"}";
                }
                Dictionary<string, string> fields;
                if (action != "getInfo" || !users.TryGetValue(id, out fields))
                {
                    return Error("unknown user");
                }
                Dictionary<string, string> profile = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> field in fields)
                {
                    string key = field.Key == idKey ? "id" : Regex.Replace(field.Key, "[A-Z]", "_$0").ToLowerInvariant();
                    profile[key] = field.Value;
                }
                return JsonSerializer.Serialize(profile);
            }
        }

        private static string Error(string message)
        {
            return JsonSerializer.Serialize(new Dictionary<string, string> { { "error", message } });
        }

        private static Dictionary<string, string> ToDictionary(NameValueCollection values)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string key in values.AllKeys)
            {
                if (key != null)
                {
                    result[key] = values[key];
                }
            }
            return result;
        }
    }
}
