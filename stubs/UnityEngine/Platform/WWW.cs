// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>
    /// The old download class, over <see cref="UnityWebRequest"/> as in Unity: the request starts
    /// when the object is made, and a coroutine that yields it resumes when it is done.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest request;
        private Texture2D loadedTexture;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public WWW(string url, WWWForm form)
        {
            request = UnityWebRequest.Post(url, form);
            request.SendWebRequest();
        }

        public WWW(string url, byte[] postData)
            : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            string verb = postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST;
            request = new UnityWebRequest(url, verb, new DownloadHandlerBuffer(), null);
            if (postData != null)
            {
                request.uploadHandler = new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" };
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
            request.SendWebRequest();
        }

        public override bool keepWaiting
        {
            get { return !request.isDone; }
        }

        public bool isDone
        {
            get { return request.isDone; }
        }

        public string url
        {
            get { return request.url; }
        }

        public float progress
        {
            get { return Math.Max(0f, request.downloadProgress); }
        }

        public float uploadProgress
        {
            get { return Math.Max(0f, request.uploadProgress); }
        }

        /// <summary>Null while running and on success; else the connection error or e.g. "404 Not Found".</summary>
        public string error
        {
            get
            {
                if (!request.isDone)
                {
                    return null;
                }
                switch (request.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                        return request.error;
                    case UnityWebRequest.Result.ProtocolError:
                        return request.responseCode + " " + UnityWebRequest.ReasonPhrase(request.responseCode);
                    default:
                        return null;
                }
            }
        }

        public byte[] bytes
        {
            get
            {
                if (!request.isDone || request.downloadHandler == null)
                {
                    return new byte[0];
                }
                return request.downloadHandler.data ?? new byte[0];
            }
        }

        public string text
        {
            get
            {
                if (!request.isDone || request.downloadHandler == null)
                {
                    return "";
                }
                return request.downloadHandler.text ?? "";
            }
        }

        /// <summary>The response headers, with the status line under "STATUS".</summary>
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                var headers = new Dictionary<string, string>();
                if (!request.isDone)
                {
                    return headers;
                }
                Dictionary<string, string> received = request.GetResponseHeaders();
                if (received != null)
                {
                    foreach (KeyValuePair<string, string> header in received)
                    {
                        headers[header.Key.ToUpperInvariant()] = header.Value;
                    }
                }
                if (request.responseCode > 0)
                {
                    headers["STATUS"] = "HTTP/1.1 " + request.responseCode + " " + UnityWebRequest.ReasonPhrase(request.responseCode);
                }
                return headers;
            }
        }

        /// <summary>The downloaded image as a texture (made once); null while running or when nothing came.</summary>
        public Texture2D texture
        {
            get
            {
                if (!request.isDone)
                {
                    return null;
                }
                // Made once and kept here, whereas Unity's WWW makes a new Texture2D on every read
                // of texture.
                if (loadedTexture == null)
                {
                    byte[] data = bytes;
                    if (data.Length == 0)
                    {
                        return null;
                    }
                    loadedTexture = new Texture2D(2, 2);
                    loadedTexture.LoadImage(data);
                }
                return loadedTexture;
            }
        }

        public void Dispose()
        {
            request.Dispose();
        }

        public static string EscapeURL(string s)
        {
            return UnityWebRequest.EscapeURL(s);
        }

        public static string EscapeURL(string s, Encoding e)
        {
            return UnityWebRequest.EscapeURL(s, e);
        }

        public static string UnEscapeURL(string s)
        {
            return UnityWebRequest.UnEscapeURL(s);
        }

        public static string UnEscapeURL(string s, Encoding e)
        {
            return UnityWebRequest.UnEscapeURL(s, e);
        }
    }
}
