// Stand-in for the Unity engine's WWW and WWWForm (UnityEngine): real HTTP on this machine; no engine here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly StringBuilder m_fields = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (m_fields.Length > 0)
                m_fields.Append('&');
            m_fields.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(m_fields.ToString()); }
        }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { UseProxy = false });

        readonly string m_url;
        readonly Task m_request;
        byte[] m_bytes = new byte[0];
        string m_error;
        Texture2D m_texture;
        AssetBundle m_assetBundle;

        public WWW(string url) : this(url, (byte[])null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data)
        {
        }

        WWW(string p_url, byte[] p_postData)
        {
            m_url = p_url;
            if (p_url.StartsWith("file://"))
            {
                string path = p_url.Substring("file://".Length);
                TaskCompletionSource<bool> read = new TaskCompletionSource<bool>();
                m_request = read.Task;
                // As in Unity, a request is never done in the frame it was made.
                EngineLoop.NextFrame(() =>
                {
                    if (File.Exists(path))
                        m_bytes = File.ReadAllBytes(path);
                    else
                        m_error = "Couldn't open file " + path;
                    read.SetResult(true);
                });
                return;
            }
            m_request = Send(p_postData);
            lock (EngineLoop.s_webRequests)
                EngineLoop.s_webRequests.Add(m_request);
        }

        async Task Send(byte[] p_postData)
        {
            try
            {
                Uri uri = new Uri(m_url);
                // Runs and tests must not reach a host outside this machine.
                if (!uri.IsLoopback)
                    throw new HttpRequestException("Cannot resolve destination host " + uri.Host);
                HttpRequestMessage message = new HttpRequestMessage(p_postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
                if (p_postData != null)
                {
                    message.Content = new ByteArrayContent(p_postData);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                using (HttpResponseMessage response = await s_client.SendAsync(message).ConfigureAwait(false))
                {
                    m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }

        /// <summary>
        /// The version is ignored and nothing is cached: every call downloads anew, where Unity
        /// serves the cached bundle for that version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        /// <summary>
        /// The crc is not checked either; Unity fails the load when it does not match.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            return new WWW(url);
        }

        public string url { get { return m_url; } }
        public bool isDone { get { return m_request.IsCompleted; } }
        /// <summary>
        /// Only 0 or 1, never a fraction, unlike Unity, which reports download progress in between.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? m_error : null; } }
        public byte[] bytes { get { return isDone ? m_bytes : new byte[0]; } }

        public string text
        {
            get
            {
                if (!isDone)
                    return string.Empty;
                using (StreamReader reader = new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// A blank 2 by 2 texture, never filled from the downloaded bytes, where Unity decodes the
        /// image.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                if (m_texture == null)
                    m_texture = new Texture2D(2, 2);
                return m_texture;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_assetBundle == null && isDone && m_error == null)
                {
                    m_assetBundle = new AssetBundle();
                    m_assetBundle.name = Path.GetFileNameWithoutExtension(m_url.Split('?')[0]);
                    m_assetBundle.m_data = m_bytes;
                }
                return m_assetBundle;
            }
        }

        /// <summary>
        /// Empty here, so a pending request runs on; Unity's Dispose stops the download.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
