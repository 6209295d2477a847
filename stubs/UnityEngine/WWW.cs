// Stand-in for the Unity engine's WWW and WWWForm. file:// URLs (and plain paths) are read from disk at once; http(s)
// URLs to this machine (127.0.0.1 / localhost) are fetched on a background task; any other host fails with an error,
// as there is no network here. A coroutine yielding a WWW waits until isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, byte[]>> fields = new List<KeyValuePair<string, byte[]>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, byte[]>(fieldName, Encoding.UTF8.GetBytes(value ?? "")));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = "application/x-www-form-urlencoded";
                return h;
            }
        }

        // application/x-www-form-urlencoded body: name=value&name=value
        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, byte[]> f in fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(Encoding.ASCII.GetString(WebUtility.UrlEncodeToBytes(f.Value, 0, f.Value.Length)));
                }
                return Encoding.ASCII.GetBytes(sb.ToString());
            }
        }
    }

    public sealed class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        readonly object gate = new object();
        byte[] m_Bytes;
        string m_Error;
        bool m_Done;
        string m_LocalPath;
        AssetBundle m_Bundle;

        public WWW(string url) : this(url, (byte[])null, null) { }

        public WWW(string url, WWWForm form) : this(url, form != null ? form.data : null, form != null ? form.headers : null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Uri uri;
            if (url == null)
                Finish(null, "URL is null");
            else if (!url.Contains("://"))
                ReadFile(url);
            else if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                ReadFile(Uri.UnescapeDataString(url.Substring("file://".Length)));
            else if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https") &&
                     (uri.Host == "127.0.0.1" || uri.Host == "localhost"))
                Task.Run(() => Fetch(uri, postData, headers));
            else
                Finish(null, "Cannot resolve destination host");
        }

        /// <summary>
        /// The file is read whole inside the constructor, so isDone is already true when it
        /// returns; Unity loads file URLs asynchronously as well, and its isDone turns true only
        /// later.
        /// </summary>
        void ReadFile(string path)
        {
            try
            {
                m_LocalPath = path;
                Finish(File.ReadAllBytes(path), null);
            }
            catch (Exception e)
            {
                Finish(null, "Couldn't open file " + path + ": " + e.Message);
            }
        }

        void Fetch(Uri uri, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (request.Content != null && h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            request.Content.Headers.Remove("Content-Type");
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else
                            request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using (HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult())
                {
                    byte[] body = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    Finish(body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                Finish(null, e.Message);
            }
        }

        void Finish(byte[] body, string error)
        {
            lock (gate)
            {
                m_Bytes = body ?? new byte[0];
                m_Error = error;
                m_Done = true;
            }
        }

        public string url { get; private set; }
        public bool isDone { get { lock (gate) return m_Done; } }
        /// <summary>
        /// Only 0 or 1 here, while Unity's progress rises by fractions as data arrives.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { lock (gate) return m_Error; } }

        public byte[] bytes { get { lock (gate) return m_Bytes ?? new byte[0]; } }

        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        // A bundle read from a file URL is the bundle stand-in over that file; fetched bytes make no bundle.
        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone || error != null || m_LocalPath == null) return null;
                if (m_Bundle == null) m_Bundle = AssetBundle.CreateFromFile(m_LocalPath);
                return m_Bundle;
            }
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose aborts a running request and frees its data.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return s == null ? null : WebUtility.UrlEncode(s); }
    }
}
