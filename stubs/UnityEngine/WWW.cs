// Stand-in for the Unity engine's WWW (UnityEngine): fetches a URL. Only local files ("file://"
// URLs) are read, at once when the WWW is made, so it is done before the first yield; error is
// null on success and the reason otherwise; texture makes a Texture2D from the bytes.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        readonly byte[] _bytes;
        readonly string _error;

        public WWW(string url)
        {
            const string scheme = "file://";
            if (url != null && url.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    _bytes = File.ReadAllBytes(Uri.UnescapeDataString(url.Substring(scheme.Length)));
                }
                catch (Exception e)
                {
                    _error = e.Message;
                }
            }
            else
                _error = "Cannot connect to destination host";
        }

        // Read by name when a coroutine yields the WWW.
        public bool isDone { get { return true; } }
        public string error { get { return _error; } }

        // A new texture each time, as in the engine; the data must be a PNG or JPEG image.
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                if (_bytes != null)
                    t.LoadImage(_bytes);
                return t;
            }
        }

        public void Dispose()
        {
        }
    }
}
