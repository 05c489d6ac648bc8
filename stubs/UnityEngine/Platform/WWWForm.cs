// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Fields for a POST. Text fields alone give an application/x-www-form-urlencoded body; any
    /// binary field makes it multipart/form-data.
    /// </summary>
    public class WWWForm
    {
        private readonly List<string> fieldNames = new List<string>();
        private readonly List<byte[]> fieldValues = new List<byte[]>();
        private readonly List<string> fileNames = new List<string>();
        private readonly List<string> mimeTypes = new List<string>();
        private readonly string boundary;
        private bool multipart;

        public WWWForm()
        {
            var random = new System.Random();
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var text = new StringBuilder(40);
            for (int i = 0; i < 40; i++)
            {
                text.Append(chars[random.Next(chars.Length)]);
            }
            boundary = text.ToString();
        }

        public void AddField(string fieldName, string value)
        {
            AddField(fieldName, value, Encoding.UTF8);
        }

        public void AddField(string fieldName, string value, Encoding e)
        {
            fieldNames.Add(fieldName);
            fieldValues.Add((e ?? Encoding.UTF8).GetBytes(value ?? ""));
            fileNames.Add(null);
            mimeTypes.Add("text/plain; charset=\"" + (e ?? Encoding.UTF8).WebName + "\"");
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            AddBinaryData(fieldName, contents, null, null);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            AddBinaryData(fieldName, contents, fileName, null);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            multipart = true;
            fieldNames.Add(fieldName);
            fieldValues.Add(contents ?? new byte[0]);
            fileNames.Add(fileName ?? fieldName + ".dat");
            mimeTypes.Add(mimeType ?? "application/octet-stream");
        }

        /// <summary>The Content-Type header of the body.</summary>
        public Dictionary<string, string> headers
        {
            get
            {
                var result = new Dictionary<string, string>();
                result["Content-Type"] = multipart
                    ? "multipart/form-data; boundary=" + boundary
                    : "application/x-www-form-urlencoded";
                return result;
            }
        }

        /// <summary>The body of the POST.</summary>
        public byte[] data
        {
            get
            {
                var body = new MemoryStream();
                if (multipart)
                {
                    for (int i = 0; i < fieldNames.Count; i++)
                    {
                        var part = new StringBuilder();
                        part.Append("--").Append(boundary).Append("\r\n");
                        part.Append("Content-Type: ").Append(mimeTypes[i]).Append("\r\n");
                        part.Append("Content-disposition: form-data; name=\"").Append(fieldNames[i]).Append('"');
                        if (fileNames[i] != null)
                        {
                            part.Append("; filename=\"").Append(fileNames[i]).Append('"');
                        }
                        part.Append("\r\n\r\n");
                        Write(body, Encoding.UTF8.GetBytes(part.ToString()));
                        Write(body, fieldValues[i]);
                        Write(body, Encoding.ASCII.GetBytes("\r\n"));
                    }
                    Write(body, Encoding.ASCII.GetBytes("--" + boundary + "--\r\n"));
                }
                else
                {
                    for (int i = 0; i < fieldNames.Count; i++)
                    {
                        if (i > 0)
                        {
                            body.WriteByte((byte)'&');
                        }
                        Write(body, Escape(Encoding.UTF8.GetBytes(fieldNames[i] ?? "")));
                        body.WriteByte((byte)'=');
                        Write(body, Escape(fieldValues[i]));
                    }
                }
                return body.ToArray();
            }
        }

        private static byte[] Escape(byte[] bytes)
        {
            return WebUtility.UrlEncodeToBytes(bytes, 0, bytes.Length);
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
