// Stand-in for Utilizr.Rest.MultipartFormPost (the maker's REST library): a multipart/form-data POST over HttpWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Utilizr.Rest
{
    public static class MultipartFormPost
    {
        /// <summary>
        /// Each entry is one part named by its key: a FileUploadParam as a file, any other value as text. Returns the
        /// reply; a reply outside 2xx, a timeout or a failed connection throws WebException.
        /// </summary>
        public static HttpWebResponse Post(string url, Dictionary<string, object> parameters, Dictionary<string, string> headers, int timeoutMs)
        {
            var boundary = "----" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            foreach (var parameter in parameters)
            {
                var file = parameter.Value as FileUploadParam;
                Write(body, $"--{boundary}\r\nContent-Disposition: form-data; name=\"{parameter.Key}\""
                    + (file == null ? "\r\n\r\n" : $"; filename=\"{file.FileName}\"\r\nContent-Type: {file.ContentType}\r\n\r\n"));
                if (file != null)
                    body.Write(file.File, 0, file.File.Length);
                else
                    Write(body, Convert.ToString(parameter.Value));
                Write(body, "\r\n");
            }
            Write(body, $"--{boundary}--\r\n");

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Timeout = request.ReadWriteTimeout = timeoutMs;
            foreach (var header in headers)
                request.Headers[header.Key] = header.Value;
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
                body.WriteTo(stream);
            return (HttpWebResponse)request.GetResponse();
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
