/*
 * Collects form fields in four parallel lists that always grow together, so index i names one
 * field's name, file name, bytes and content type. Each read of data rebuilds the body from those
 * lists: URL-encoded name=value pairs joined by '&', or multipart parts separated by the random
 * 40-character boundary chosen in the constructor once AddBinaryData has been called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Form fields for WWW / UnityWebRequest.Post: application/x-www-form-urlencoded, or
    /// multipart/form-data once binary data was added (as Unity does).
    /// </summary>
    public class WWWForm
    {
        private readonly List<byte[]> formData = new List<byte[]>();
        private readonly List<string> fieldNames = new List<string>();
        private readonly List<string> fileNames = new List<string>();
        private readonly List<string> types = new List<string>();
        private readonly string boundary;
        private bool containsFiles;

        public WWWForm()
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var sb = new StringBuilder(40);
            var rng = new System.Random();
            for (int i = 0; i < 40; i++) sb.Append(chars[rng.Next(chars.Length)]);
            boundary = sb.ToString();
        }

        internal static Encoding DefaultEncoding => Encoding.UTF8;

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);

        public void AddField(string fieldName, string value, Encoding e)
        {
            // A null encoding falls back to UTF-8 and a null value becomes an empty field here,
            // while Unity hands both straight to Encoding.GetBytes and so throws.
            e ??= Encoding.UTF8;
            fieldNames.Add(fieldName);
            fileNames.Add(null);
            formData.Add(e.GetBytes(value ?? ""));
            types.Add("text/plain; charset=\"" + e.WebName + "\"");
        }

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            containsFiles = true;
            // Null contents give an empty part here, while Unity reads contents.Length first and
            // throws.
            bool isPng = contents != null && contents.Length > 8 && contents[0] == 0x89 && contents[1] == 0x50 && contents[2] == 0x4e && contents[3] == 0x47;
            fileName ??= fieldName + (isPng ? ".png" : ".dat");
            mimeType ??= isPng ? "image/png" : "application/octet-stream";
            fieldNames.Add(fieldName);
            fileNames.Add(fileName);
            formData.Add(contents ?? new byte[0]);
            types.Add(mimeType);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var h = new Dictionary<string, string>();
                h["Content-Type"] = containsFiles
                    ? "multipart/form-data; boundary=\"" + boundary + "\""
                    : "application/x-www-form-urlencoded";
                return h;
            }
        }

        internal string ContentType => headers["Content-Type"];

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                if (containsFiles)
                {
                    byte[] dDash = Encoding.ASCII.GetBytes("--");
                    byte[] crlf = Encoding.ASCII.GetBytes("\r\n");
                    byte[] bnd = Encoding.ASCII.GetBytes(boundary);
                    for (int i = 0; i < formData.Count; i++)
                    {
                        ms.Write(dDash); ms.Write(bnd); ms.Write(crlf);
                        string head = "Content-Type: " + types[i] + "\r\nContent-disposition: form-data; name=\"" + fieldNames[i] + "\"";
                        if (fileNames[i] != null) head += "; filename=\"" + fileNames[i] + "\"";
                        head += "\r\n\r\n";
                        ms.Write(Encoding.UTF8.GetBytes(head));
                        ms.Write(formData[i]);
                        ms.Write(crlf);
                    }
                    ms.Write(dDash); ms.Write(bnd); ms.Write(dDash); ms.Write(crlf);
                }
                else
                {
                    for (int i = 0; i < formData.Count; i++)
                    {
                        if (i > 0) ms.WriteByte((byte)'&');
                        ms.Write(Encoding.ASCII.GetBytes(WebUtility.UrlEncode(fieldNames[i]) ?? ""));
                        ms.WriteByte((byte)'=');
                        ms.Write(Encoding.ASCII.GetBytes(UrlEncodeBytes(formData[i])));
                    }
                }
                return ms.ToArray();
            }
        }

        private static string UrlEncodeBytes(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 3);
            foreach (byte b in bytes)
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
                    sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
