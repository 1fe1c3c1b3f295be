/*
 * Reads what the run's SMS gateway and mail receiver wrote to disk, so tests can find the texts
 * and mails the server sent. The run folder comes from BRADABEX_RUN, or else from walking up from
 * the test binaries to the folder that holds scripts/start.sh. Sms reads the JSON-lines log, and
 * Mail reads the Maildir's new folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace BradaBex.Tests
{
    // What the SMS gateway stand-in and the mail receiver kept (run/sms.jsonl, the Maildir run/mail).
    public static class Outbox
    {
        public static readonly string Run = Environment.GetEnvironmentVariable("BRADABEX_RUN") ?? FindRun();

        static string FindRun()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // If no ancestor folder holds scripts/start.sh, dir ends as null and the next line
            // throws.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "scripts", "start.sh")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "run");
        }

        /// <summary>
        /// One JSON object per line, in file order, so Last() is the newest text; blank lines are
        /// skipped.
        /// </summary>
        public static JsonNode[] Sms(string mobile) =>
            File.ReadAllLines(Path.Combine(Run, "sms.jsonl")).Where(l => l.Length > 0).Select(l => JsonNode.Parse(l))
                .Where(m => (string)m["mobile"] == mobile).ToArray();

        // The decoded text of each mail whose subject starts with the given words, oldest first.
        public static string[] Mail(string subject) =>
            Directory.GetFiles(Path.Combine(Run, "mail", "new")).Select(f => new FileInfo(f)).OrderBy(f => f.LastWriteTimeUtc)
                .Select(f => File.ReadAllText(f.FullName)).Where(m => Regex.IsMatch(m, "^Subject: " + Regex.Escape(subject), RegexOptions.Multiline))
                .Select(Decode).ToArray();

        static string Decode(string mail)
        {
            var text = new StringBuilder(mail);
            // Keeps the raw mail and appends each base64 part decoded as UTF-8, so both the
            // encoded and the decoded text can be searched. The pattern skips the part's other
            // header lines up to the blank line. Soft line breaks ("=" at a line end) are then
            // removed.
            foreach (Match part in Regex.Matches(mail, @"Content-Transfer-Encoding: base64\r?\n(?:.+\r?\n)*\r?\n([A-Za-z0-9+/=\r\n]+)", RegexOptions.IgnoreCase))
                text.Append(Encoding.UTF8.GetString(Convert.FromBase64String(part.Groups[1].Value.Replace("\r", "").Replace("\n", ""))));
            return Regex.Replace(text.ToString(), "=\r?\n", "");
        }
    }
}
