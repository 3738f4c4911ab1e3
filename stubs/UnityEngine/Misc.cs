// Stand-in for the Unity engine (UnityEngine), written here: the rest of the engine host's state, web requests
// (UnityEngine.Networking), analytics (UnityEngine.Analytics), JsonUtility, ColorUtility, StackTraceUtility.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        public static List<KeyValuePair<string, IDictionary<string, object>>> AnalyticsEvents = new List<KeyValuePair<string, IDictionary<string, object>>>();
        public static List<string> PlayedSounds = new List<string>();

        static partial void ResetRest()
        {
            AnalyticsEvents.Clear();
            PlayedSounds.Clear();
            Shader.s_Found.Clear();
            UI.Selectable.s_Focused = null;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { IncludeFields = true };

        // Empty text gives null (default); text that is not JSON throws ArgumentException, as Unity's does.
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default(T);
            try { return JsonSerializer.Deserialize<T>(json, s_Options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
        }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return Environment.StackTrace; }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return CustomEvent(customEventName, new Dictionary<string, object>());
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            EngineHost.AnalyticsEvents.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    // Yielded from a coroutine, it waits (as a nested routine) until the request is done.
    public class UnityWebRequestAsyncOperation : System.Collections.IEnumerator
    {
        public UnityWebRequest webRequest { get; internal set; }
        public bool isDone { get { return webRequest.isDone; } }
        object System.Collections.IEnumerator.Current { get { return null; } }
        bool System.Collections.IEnumerator.MoveNext() { return !isDone; }
        void System.Collections.IEnumerator.Reset() { }
    }

    // A real HTTP GET run in the background. UNITY_WEB_HOST (e.g. http://127.0.0.1:5080), when set, replaces the
    // scheme, host and port of the URL. On an error status error is set and the text holds the body; with no answer
    // the text is empty.
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        volatile bool m_Done;

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public bool isDone { get { return m_Done; } }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest { url = uri }; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string target = url;
            string host = Environment.GetEnvironmentVariable("UNITY_WEB_HOST");
            if (!string.IsNullOrEmpty(host))
            {
                Uri h = new Uri(host);
                target = new UriBuilder(url) { Scheme = h.Scheme, Host = h.Host, Port = h.Port }.Uri.ToString();
            }
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage r = await s_Client.GetAsync(target))
                    {
                        string body = await r.Content.ReadAsStringAsync();
                        downloadHandler.text = body;
                        if (!r.IsSuccessStatusCode) error = "HTTP/1.1 " + (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                }
                catch (Exception e) { error = e.Message; }
                m_Done = true;
            });
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        public void Dispose() { }
    }
}
