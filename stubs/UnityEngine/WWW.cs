// Stand-in for Unity's WWW: a real HTTP request made with HttpClient to 127.0.0.1, finished when the reply has arrived; other addresses answer as an offline device would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public byte[] data
        {
            get
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(fields);
                return content.ReadAsByteArrayAsync().Result;
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        byte[] body;
        string errorText;

        public string url { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsLoopback)
            {
                task = Fetch(postData, headers);
            }
            else
            {
                errorText = "Cannot resolve destination host: this machine reaches only 127.0.0.1";
                body = new byte[0];
                task = Task.CompletedTask;
            }
        }

        async Task Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    Dictionary<string, string> read = new Dictionary<string, string>();
                    read["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) read[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) read[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    responseHeaders = read;
                    body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode) errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                errorText = e.GetBaseException().Message;
                body = new byte[0];
            }
        }

        public bool isDone { get { return task.IsCompleted; } }
        /// <summary>
        /// Progress is only ever 0 or 1, unlike Unity, which reports fractional progress while the
        /// transfer is under way.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public float uploadProgress { get { return isDone ? 1f : 0f; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { return isDone ? errorText : null; } }
        public byte[] bytes { get { return isDone ? body : new byte[0]; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(body) : ""; } }
        /// <summary>
        /// A fresh 1x1 placeholder comes back on every read, not an image decoded from the body as
        /// Unity's WWW returns.
        /// </summary>
        public Texture2D texture { get { return new Texture2D(1, 1); } }

        /// <summary>
        /// The body is empty, so the texture is left as it was, unlike Unity, which loads the
        /// downloaded image into it.
        /// </summary>
        public void LoadImageIntoTexture(Texture2D tex) { }
        public AssetBundle assetBundle { get { return isDone && errorText == null ? new AssetBundle(url, Encoding.UTF8.GetString(body)) : null; } }

        /// <summary>
        /// Disposing does not cancel a request still in flight, unlike Unity, which aborts the
        /// download.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>
    /// A content bundle, read from its file: a line "asset name, tab, type" (GameObject, Material, ...) each; its
    /// assets load as placeholders of their type.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Type> assets = new Dictionary<string, Type>();

        internal AssetBundle(string url, string lines)
        {
            name = url;
            foreach (string line in lines.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] asset = line.Trim().Split('\t');
                assets[asset[0]] = typeof(Object).Assembly.GetType("UnityEngine." + asset[1]);
            }
        }

        public string[] GetAllAssetNames() { return assets.Keys.ToArray(); }

        public Object LoadAsset(string name) { return assets.ContainsKey(name) ? Resources.Load(this.name + "/" + name, assets[name]) : null; }

        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name) as T; }

        /// <summary>
        /// The type argument is ignored, unlike Unity, which returns only an asset of the requested
        /// type.
        /// </summary>
        public Object LoadAsset(string name, System.Type type) { return LoadAsset(name); }

        /// <summary>
        /// The body is empty, so nothing is freed, unlike Unity, which unloads the bundle and
        /// optionally its loaded objects.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
