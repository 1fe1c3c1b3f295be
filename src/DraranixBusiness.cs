/*
 * Two independent steps work over the same Credentials. IsValid encrypts the given password and
 * compares it with the stored value of an active user or lead, so nothing stored is ever
 * decrypted. Build reads and decodes the signing key from configuration, signs an HS256 token and
 * records it in Tokens unless that exact text is already there. Build does no checking of its own,
 * so it issues a token for whatever name it is given.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using BradaBex.Interfaces;
using BradaBex.Models;

namespace BradaBex.DraranixBusiness
{
    // Valid when an active user with that name, or an active lead with that e-mail, has the password as stored.
    public class DraranixCredentialsValidator : ICredentialsValidator
    {
        public bool IsValid(Credentials creds)
        {
            // A missing name or a null password fails at once; an empty password still goes on to
            // the lookup.
            if (creds == null || string.IsNullOrEmpty(creds.Username) || creds.Password == null)
                return false;

            // The stored Password must have come from this same call with the same flag, because
            // the two strings are compared for equality.
            string password = MibeviaCryptoEngine.Encrypt(creds.Password, true);
            // Both sides are lower-cased, so the name matches regardless of case.
            string name = creds.Username.ToLower();

            using (var dc = new AppDbContext())
            {
                // IsActive != false lets a null flag count as active. Users are tried first, and
                // leads, matched on Email, only when no user matches.
                return dc.User.Any(u => u.UserName.ToLower() == name && u.IsActive != false && u.Password == password)
                    || dc.Leads.Any(l => l.Email.ToLower() == name && l.IsActive != false && l.Password == password);
            }
        }
    }

    // Makes the token the log-in makes and keeps it in Tokens, so that it works as the Token header.
    public class DraranixTokenBuilder : ITokenBuilder
    {
        public string Build(Credentials creds)
        {
            string systemKey = ConfigurationManager.AppSettings["SecurityKey"];
            // The configured key is decrypted and then turned from URL-safe Base64 back into
            // standard Base64 by swapping '-' and '_'.
            string key = MibeviaCryptoEngine.Decrypt(systemKey, true).Replace('-', '+').Replace('_', '/');
            // Pads the key to a multiple of four so that Convert.FromBase64String accepts it. A
            // 43-character key gets (4 - 43 % 4) % 4 = 1 '=', and a 44-character key gets none.
            key = key.PadRight(key.Length + (4 - key.Length % 4) % 4, '=');
            DateTime now = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

            // The payload holds only the name, the configured key string as read and iat in whole
            // seconds. Two builds for one name in the same second therefore produce the same token
            // text.
            string token = Jose.JWT.Encode(new Dictionary<string, object>
            {
                { "user", creds.Username },
                { "key", systemKey },
                { "iat", ((int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString() },
            }, Convert.FromBase64String(key), Jose.JwsAlgorithm.HS256);

            using (var dc = new AppDbContext())
            {
                // A repeated token is returned again but not inserted twice.
                if (!dc.Tokens.Any(t => t.Text == token))
                {
                    dc.Tokens.Add(new Token { UserName = creds.Username, Text = token, CreatedDate = now, LastTimeUsed = now });
                    dc.SaveChanges();
                }
            }
            return token;
        }
    }
}
