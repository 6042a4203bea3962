// Stand-in for the engine's WWW and WWWForm: a real HTTP request (POST of a form-urlencoded body, or
// GET) made on a worker thread; a coroutine that yields it waits until it is done.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly StringBuilder body = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0) body.Append('&');
            body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public byte[] data => Encoding.UTF8.GetBytes(body.ToString());
    }

    public class WWW : IDisposable
    {
        volatile bool done;

        public WWW(string url) : this(url, (byte[])null) { }

        public WWW(string url, WWWForm form) : this(url, form.data) { }

        WWW(string url, byte[] postData)
        {
            this.url = url;
            new Thread(() => Run(postData)) { IsBackground = true }.Start();
        }

        public string url { get; }
        public string text { get; private set; } = "";
        public string error { get; private set; }
        public bool isDone => done;
        public float progress { get; private set; }
        public float uploadProgress { get; private set; }

        void Run(byte[] postData)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                if (postData != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    using (Stream s = request.GetRequestStream()) s.Write(postData, 0, postData.Length);
                }
                uploadProgress = 1f;
                using (var response = (HttpWebResponse)request.GetResponse())
                    text = Read(response);
                // Jumps from 0 to 1 once the whole body is read, where Unity's WWW raises progress
                // as data arrives.
                progress = 1f;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                error = (int)response.StatusCode + " " + response.StatusDescription;
                text = Read(response);
                progress = 1f;
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                done = true;
            }
        }

        static string Read(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) return reader.ReadToEnd();
        }

        public void Dispose() { }
    }
}
