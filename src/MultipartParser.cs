using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace BradaBex
{
    // Reads a multipart/form-data body (its first line is the boundary) and keeps the first part that carries a file.
    // Works on the bytes, so binary files come through unchanged.
    public class MultipartParser
    {
        public bool Success { get; private set; }
        public string Filename { get; private set; }
        public byte[] FileContents { get; private set; }

        public MultipartParser(Stream stream)
        {
            byte[] data;
            using (MemoryStream mem = new MemoryStream())
            {
                stream.CopyTo(mem);
                data = mem.ToArray();
            }

            int lineEnd = IndexOf(data, Encoding.ASCII.GetBytes("\r\n"), 0);
            if (lineEnd <= 0)
                return;
            // Every part after the first ends at CRLF + the boundary line.
            byte[] delimiter = new byte[lineEnd + 2];
            delimiter[0] = (byte)'\r';
            delimiter[1] = (byte)'\n';
            Array.Copy(data, 0, delimiter, 2, lineEnd);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

            int pos = lineEnd + 2;
            while (pos < data.Length)
            {
                int headersEnd = IndexOf(data, headerEnd, pos);
                if (headersEnd < 0)
                    return;
                int start = headersEnd + headerEnd.Length;
                int end = IndexOf(data, delimiter, start);
                if (end < 0)
                    return;

                string headers = Encoding.UTF8.GetString(data, pos, headersEnd - pos);
                Match name = Regex.Match(headers, "filename=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                if (name.Success && name.Groups[1].Value != "")
                {
                    Filename = name.Groups[1].Value;
                    FileContents = new byte[end - start];
                    Array.Copy(data, start, FileContents, 0, end - start);
                    Success = true;
                    return;
                }
                // After the delimiter: CRLF before the next part, or "--" at the end.
                pos = end + delimiter.Length + 2;
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
