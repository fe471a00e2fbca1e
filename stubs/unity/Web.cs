// Stand-in for UnityWebRequest and WWWForm (UnityEngine.Networking): a real HTTP request, made when
// it is sent; the coroutine that yields it resumes on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace UnityEngine
{
    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> campos = new List<KeyValuePair<string, string>>();
        public void AddField(string nombre, string valor) { campos.Add(new KeyValuePair<string, string>(nombre, valor)); }
        public void AddField(string nombre, int valor) { AddField(nombre, valor.ToString()); }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text = "";
    }

    /// <summary>
    /// Unlike Unity's, this operation has no webRequest, isDone or progress members.
    /// </summary>
    public class UnityWebRequestAsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static HttpClient cliente = new HttpClient();
        string metodo, url;
        WWWForm formulario;
        public string error;
        public Result result = Result.InProgress;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string url) => new UnityWebRequest { metodo = "GET", url = url };
        public static UnityWebRequest Post(string url, WWWForm form) => new UnityWebRequest { metodo = "POST", url = url, formulario = form };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                HttpRequestMessage peticion = new HttpRequestMessage(new HttpMethod(metodo), url);
                if (formulario != null) { peticion.Content = new FormUrlEncodedContent(formulario.campos); }
                using (HttpResponseMessage respuesta = cliente.Send(peticion))
                {
                    downloadHandler.text = new StreamReader(respuesta.Content.ReadAsStream()).ReadToEnd();
                    result = respuesta.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    error = respuesta.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)respuesta.StatusCode + " " + respuesta.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            return new UnityWebRequestAsyncOperation();
        }

        /// <summary>
        /// Dispose does nothing here, whereas Unity's releases the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}
