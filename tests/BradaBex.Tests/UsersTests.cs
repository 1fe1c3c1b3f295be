/*
 * Exercises the log-in calls, self-registration, password changes, one-time pins, account status
 * and the SMS queue. Fresh gives each run its own names, mobiles and ID numbers, so the tests that
 * lock or change an account never touch the seeded admin. Most replies carry a ResponseCode and a
 * ResponseDesc. Several log-ins put a JWT into ResponseDesc, and Api.Jwt opens it so its claims
 * can be checked. Mails and texts are read back from Outbox, by key or by mobile.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;
using static BradaBex.Tests.Api;

namespace BradaBex.Tests
{
    // Users, the other log-ins and the account jobs; SentSMS and SaveSMSResponse. Every test that changes an
    // account (wrong passwords, locking, activation) acts on a user it registers itself.
    public class UsersTests
    {
        /// <summary>
        /// Last number Fresh handed out; it is only read and written under the lock.
        /// </summary>
        static long last;

        // A fresh eight-digit number for names, mobiles and codes that must not repeat between runs.
        static string Fresh()
        {
            // Ticks / 10000 is milliseconds, and % 100000000 keeps eight digits. Math.Max keeps
            // the numbers rising within a run even for two calls in the same millisecond: if the
            // clock gives 00004567 twice, the second call answers 00004568. D8 pads with leading
            // zeros.
            lock (typeof(UsersTests))
                return (last = Math.Max(last + 1, DateTime.UtcNow.Ticks / 10000 % 100000000)).ToString("D8");
        }

        static string Code(JsonNode reply) => (string)reply["ResponseCode"];

        static string Desc(JsonNode reply) => (string)reply["ResponseDesc"];

        // Registers a user of company 001 through SaveUserDetails (self-registration); answers name, mobile, e-mail.
        static (string User, string Mobile, string Email) Register(string password)
        {
            // The mobile goes in as "07" + n and is answered as "2547" + n, the form later looked
            // up in the outbox.
            string n = Fresh(), user = "self" + n, email = user + "@bradabex.test";
            var reply = Api.Post("SaveUserDetails", new
            {
                Company = "001", IDNo = "2" + n, MobileNo = "07" + n, Email = email, UserName = user,
                Password = password, ConfirmPassword = password
            });
            // SaveUserDetails reports success with "1" in ResponseDesc, whereas SaveUser puts it
            // in ResponseCode.
            Assert.Equal("1", Desc(reply));
            return (user, "2547" + n, email);
        }

        // Adds a user to the caller's company through SaveUser; answers name and mobile (as the SMS goes out).
        static (string User, string Mobile) AddUser(string token)
        {
            // Added as a CASHIER of BR2 in the company of the token's user; no password is given.
            string n = Fresh(), user = "clerk" + n;
            var reply = Api.Post("SaveUser", new
            {
                Branch = "BR2", MobileNo = "07" + n, Email = user + "@bradabex.test", UserName = user,
                Description = "Clerk Number" + n, IDNo = "3" + n, UserGroup = "CASHIER"
            }, token);
            Assert.Equal("1", Code(reply));
            return (user, "2547" + n);
        }

        /// <summary>
        /// Single fails unless UsersList holds the user exactly once.
        /// </summary>
        static JsonNode UserInList(string token, string user) =>
            Api.Get("UsersList", token).AsArray().Single(u => (string)u["UserName"] == user);

        [Fact]
        public void AuthentificationTempLogsInWithATokenThatLaterCallsFind()
        {
            // ResponseDesc is a JWT whose claims carry the result, the branch, the menu and a
            // Token that UsersList accepts.
            var login = Api.Jwt(Desc(Api.Post("AuthentificationTemp", new { UserName = "admin", Password = "Admin@123" })));
            Assert.Equal("1", (string)login["ResponseCode"]);
            Assert.Equal("HQ", (string)login["Branch"]);
            Assert.NotEmpty(login["Menu"].AsArray());
            Assert.Equal("admin", (string)UserInList((string)login["Token"], "admin")["UserName"]);

            // An unknown user gets the same kind of JWT, carrying Invalid Credentials.
            var unknown = Api.Jwt(Desc(Api.Post("AuthentificationTemp", new { UserName = "nobody" + Fresh(), Password = "x" })));
            Assert.Equal("Invalid Credentials", (string)unknown["ResponseDesc"]);
        }

        [Fact]
        public void AuthentificationVersion1AnswersTheUserWithACodeThatValidates()
        {
            var self = Register("Pass@1");
            var login = Api.Jwt(Desc(Api.Post("AuthentificationVersion1", new { UserName = self.User, Password = "Pass@1" })));
            Assert.Equal("1", (string)login["Result"]);
            Assert.Equal("Bradabex Demo Ltd", (string)login["CompanyName"]);
            // The reply must carry none of these fields.
            foreach (var secret in new[] { "SMsAPIKey", "EmailPassword", "RandNo", "SMSText" })
                Assert.Null(login[secret]);
            // This pin is texted to the mobile with a leading '+'; the code is the leading digits
            // of the last message, and ValidateOTP accepts it.
            string code = Regex.Match((string)Outbox.Sms("+" + self.Mobile).Last()["message"], @"^\d+").Value;
            Assert.Equal("1", Code(Api.Post("ValidateOTP", new { Username = self.User, OTP = code })));
        }

        [Fact]
        public void AuthentificationVersion1CountsWrongPasswordsDownAndLocksTheAccount()
        {
            var self = Register("Pass@1");
            string Result(string user, string password) =>
                (string)Api.Jwt(Desc(Api.Post("AuthentificationVersion1", new { UserName = user, Password = password })))["Result"];

            // Four wrong passwords in a row count down 3, 2, 1 and then lock the account.
            Assert.Equal("3 attempts remaining", Result(self.User, "wrong"));
            Assert.Equal("2 attempts remaining", Result(self.User, "wrong"));
            Assert.Equal("1 attempt remaining!!!", Result(self.User, "wrong"));
            Assert.Equal("Sorry, your account has been locked", Result(self.User, "wrong"));
            // Once the account is locked, even the right password is refused.
            Assert.StartsWith("Your account is locked", Result(self.User, "Pass@1"));
            // An unknown user gets Invalid Credentials instead of a countdown.
            Assert.Equal("Invalid Credentials", Result("nobody" + Fresh(), "x"));
        }

        [Fact]
        public void AuthenticateBuildsATokenThatLaterCallsAccept()
        {
            var self = Register("Pass@1");
            // Authenticate answers the token itself as a JSON string, not inside a ResponseDesc.
            string token = Api.Post("Authenticate", new { Username = self.User, Password = "Pass@1" }).GetValue<string>();
            // The token names the user in its user claim, has no pass claim, and UsersList accepts
            // it.
            Assert.Equal(self.User, (string)Api.Jwt(token)["user"]);
            Assert.Null(Api.Jwt(token)["pass"]);
            Assert.Equal(self.Email, (string)UserInList(token, self.User)["Email"]);

            // A wrong password makes the call throw.
            Assert.Throws<Exception>(() => Api.Post("Authenticate", new { Username = self.User, Password = "wrong" }));
        }

        [Fact]
        public void TestReadsTheTokenHeaderAsAJwt()
        {
            // With admin's token Test answers an empty string; without a token the call throws.
            Assert.Equal("", Api.Get("Test", LoginTests.Token()).GetValue<string>());
            Assert.Throws<Exception>(() => Api.Get("Test"));
        }

        [Fact]
        public void MenuListAnswersTheMenusOfTheUsersGroup()
        {
            // The user name is part of the path. Menus come back as a tree: Users has a Users List
            // child, Quotations is not among admin's top titles, and an unknown user gets an empty
            // list.
            var menus = Api.Get("MenuList/admin").AsArray();
            Assert.Contains(menus.Single(m => (string)m["title"] == "Users")["children"].AsArray(), c => (string)c["title"] == "Users List");
            var titles = menus.Select(m => (string)m["title"]).ToList();
            Assert.Contains("Users", titles);
            Assert.Contains("Petty Cash", titles);
            Assert.DoesNotContain("Quotations", titles);
            Assert.Empty(Api.Get("MenuList/nobody" + Fresh()).AsArray());
        }

        [Fact]
        public void GetUserDetailsAnswersTheProfileOfARegisteredUser()
        {
            var self = Register("Pass@1");
            // ResponseDesc holds the text of a JSON array with one profile; an unknown user gets
            // "[]".
            var details = JsonNode.Parse(Desc(Api.Get("GetUserDetails/" + self.User))).AsArray().Single();
            Assert.Equal(self.Email, (string)details["Email"]);
            Assert.Equal("Bradabex Demo Ltd", (string)details["CompanyName"]);
            Assert.Equal("[]", Desc(Api.Get("GetUserDetails/nobody" + Fresh())));
        }

        [Fact]
        public void SendOTPSendsTheCodeBySmsAndMail()
        {
            string n = Fresh(), email = "otp" + n + "@bradabex.test";
            // Without a Token only a code that a log-in stored for the user goes out.
            Assert.Equal("UnAuthorized", Desc(Api.Post("SendOTP", new { Otp = long.Parse(n), Email = email, MobileNo = "07" + n, UserName = "admin" })));
            // No text went out to the new mobile.
            Assert.Empty(Outbox.Sms("2547" + n));

            var reply = Api.Post("SendOTP", new { Otp = long.Parse(n), Email = email, MobileNo = "07" + n, UserName = "admin" }, LoginTests.Token());
            Assert.Equal("1", Code(reply));
            // The pin is matched as long.Parse(n) because leading zeros drop: an n of "00004567"
            // shows up as 4567 in both the text and the mail key.
            Assert.Contains(Outbox.Sms("2547" + n),
                m => (string)m["message"] == long.Parse(n) + " is your one time pin. It will expire in the next 2 minutes");
            Assert.Single(Outbox.Mail("Verification Code_" + long.Parse(n)));

            // An unknown user is answered with ResponseCode "200".
            Assert.Equal("200", Code(Api.Post("SendOTP", new { Otp = 1, Email = email, MobileNo = "07" + n, UserName = "nobody" + n })));
        }

        [Fact]
        public void SaveUserDetailsRegistersAUserWhoLogsIn()
        {
            var self = Register("Pass@1");
            Assert.Equal("1", (string)LoginTests.Login(self.User, "Pass@1")["ResponseCode"]);

            string n = Fresh();
            // Body changes the name, the company and the confirmation, so that each check below
            // fails for one reason only.
            object Body(string user, string company, string confirm) => new
            {
                Company = company, IDNo = "2" + n, MobileNo = "07" + n, Email = "x" + n + "@bradabex.test", UserName = user,
                Password = "Pass@1", ConfirmPassword = confirm
            };
            Assert.Equal("User name already exists", Desc(Api.Post("SaveUserDetails", Body(self.User, "001", "Pass@1"))));
            Assert.Equal("Password and confirm password do not match", Desc(Api.Post("SaveUserDetails", Body("u" + n, "001", "Pass@2"))));
            Assert.Equal("Unknown company", Desc(Api.Post("SaveUserDetails", Body("u" + n, "999", "Pass@1"))));
            // A 150-character user name is answered with ResponseCode "200".
            Assert.Equal("200", Code(Api.Post("SaveUserDetails", Body(new string('u', 150), "001", "Pass@1"))));
        }

        [Fact]
        public void ResetPasswordReplacesTheOldPassword()
        {
            var self = Register("Pass@1");
            object Body(string old, string confirm) =>
                P(new { UserName = self.User, OldPassword = old, NewPassword = "New@2", ConfirmPassword = confirm });

            // Refused resets leave Pass@1 in place, which is why the successful one below can
            // still give it as the old password.
            Assert.Equal("The old password is incorrect", Desc(Api.Post("ResetPassword", Body("wrong", "New@2"))));
            Assert.Equal("New password and confirm password do not match", Desc(Api.Post("ResetPassword", Body("Pass@1", "New@3"))));
            // Leaving out ConfirmPassword is answered with ResponseCode "200" and changes nothing.
            Assert.Equal("200", Code(Api.Post("ResetPassword", P(new { UserName = self.User, OldPassword = "Pass@1", NewPassword = "New@2" }))));
            Assert.Equal("1", Code(Api.Post("ResetPassword", Body("Pass@1", "New@2"))));
            Assert.Equal("1", (string)LoginTests.Login(self.User, "New@2")["ResponseCode"]);
        }

        [Fact]
        public void ForgotPasswordCodeArrivesBySmsAndValidatesOnce()
        {
            var self = Register("Pass@1");
            // The user is found by e-mail, and ResponseDesc answers the user name.
            var sent = Api.Post("SendOTPOnForgotPassword", P(new { self.Email }));
            Assert.Equal(self.User, Desc(sent));
            // The regex both takes the code from the last text and pins its wording, with 5
            // minutes of validity here against the 2 minutes of SendOTP.
            string code = Regex.Match((string)Outbox.Sms(self.Mobile).Last()["message"], @"^(\d+) is your one time pin\. It will expire in the next 5 minutes$").Groups[1].Value;

            object Body(string otp) => P(new { UserName = self.User, RandomNumber = otp });
            // A wrong code is refused, the right one is accepted once, and using it a second time
            // is refused.
            Assert.Equal("Invalid OTP", Desc(Api.Post("ValidateOTPOnForgotPassword", Body("1" + code))));
            Assert.Equal("1", Code(Api.Post("ValidateOTPOnForgotPassword", Body(code))));
            Assert.Equal("Invalid OTP", Desc(Api.Post("ValidateOTPOnForgotPassword", Body(code))));

            // An unknown e-mail is answered with ResponseCode "200".
            Assert.Equal("200", Code(Api.Post("SendOTPOnForgotPassword", P(new { Email = "nobody" + Fresh() + "@bradabex.test" }))));
        }

        [Fact]
        public void SaveUserAddsAUserThatUsersListShows()
        {
            string token = LoginTests.Token();
            var added = AddUser(token);
            // Listed with the group it was saved with, as Active, and with its full name taken
            // from Description.
            var listed = UserInList(token, added.User);
            Assert.Equal("CASHIER", (string)listed["UserGroup"]);
            Assert.Equal("Active", (string)listed["Status"]);
            Assert.StartsWith("Clerk Number", (string)listed["FullName"]);

            object Body(string user, string branch, string group) => new
            {
                Branch = branch, MobileNo = "0700000000", Email = "", UserName = user, Description = "x", IDNo = "1", UserGroup = group
            };
            // A repeated name, an unknown group and an unknown branch are each refused with their
            // own message.
            Assert.Equal("User name already exists", Desc(Api.Post("SaveUser", Body(added.User, "BR2", "CASHIER"), token)));
            Assert.Equal("Unknown security group", Desc(Api.Post("SaveUser", Body("u" + Fresh(), "BR2", "NOPE"), token)));
            Assert.Equal("Unknown branch", Desc(Api.Post("SaveUser", Body("u" + Fresh(), "NOPE", "CASHIER"), token)));
        }

        [Fact]
        public void RegistrationNotificationSendsATemporaryPasswordThatLogsInAndResets()
        {
            string token = LoginTests.Token();
            var added = AddUser(token);
            // Only a signed-in user of the same company sends a user new credentials.
            Assert.Equal("UnAuthorized", Desc(Api.Post("SendNotificationToUserOnRegistration", P(new { UserName = added.User }))));
            // With the token but for the name "other" the call is refused as well, and no mail
            // goes out for that name.
            Assert.Equal("UnAuthorized", Desc(Api.Post("SendNotificationToUserOnRegistration", P(new { UserName = "other" }), token)));
            Assert.Empty(Outbox.Mail("System account credentials_other"));
            // For the user just added to admin's company the call succeeds.
            Assert.Equal("1", Code(Api.Post("SendNotificationToUserOnRegistration", P(new { UserName = added.User }), token)));

            // The SMS masks the e-mail after its first letter, so an address starting with clerk
            // shows as c****.
            Assert.Contains(Outbox.Sms(added.Mobile), m => ((string)m["message"]).StartsWith("Dear Clerk, your system login credentials has been send to email c****"));
            string mail = Outbox.Mail("System account credentials_" + added.User).Single();
            // The reset link's id is a JWT whose claims carry UserName and the temporary Password;
            // the same password also appears in bold in the mail.
            var link = Api.Jwt(Regex.Match(mail, @"#/pages/resetpassword\?id=([\w.-]+)").Groups[1].Value);
            Assert.Equal(added.User, (string)link["UserName"]);
            string temporary = (string)link["Password"];
            Assert.Contains("Temporary password: <b>" + temporary + "</b>", mail);

            // The temporary password logs in and serves as the old password for the reset that
            // follows.
            Assert.Equal("1", (string)LoginTests.Login(added.User, temporary)["ResponseCode"]);
            Assert.Equal("1", Code(Api.Post("ResetPassword", P(new { UserName = added.User, OldPassword = temporary, NewPassword = "Mine@1", ConfirmPassword = "Mine@1" }))));
            Assert.Equal("1", (string)LoginTests.Login(added.User, "Mine@1")["ResponseCode"]);
        }

        [Fact]
        public void InActivateAndActivateUserAccountChangeTheListedStatus()
        {
            string token = LoginTests.Token();
            var added = AddUser(token);
            // Inactivating and activating each answer "1" and flip the Status that UsersList
            // shows.
            Assert.Equal("1", Code(Api.Post("InActivateUserAccount", P(new { UserName = added.User }), token)));
            Assert.Equal("Inactive", (string)UserInList(token, added.User)["Status"]);
            Assert.Equal("1", Code(Api.Post("ActivateUserAccount", P(new { UserName = added.User }), token)));
            Assert.Equal("Active", (string)UserInList(token, added.User)["Status"]);

            // An unknown user is refused by both calls.
            Assert.Equal("User not found", Desc(Api.Post("ActivateUserAccount", P(new { UserName = "nobody" + Fresh() }), token)));
            Assert.Equal("User not found", Desc(Api.Post("InActivateUserAccount", P(new { UserName = "nobody" + Fresh() }), token)));
        }

        [Fact]
        public void LoadSecurityGroupsbyCodeListsTheGroupsAUserCanBeGiven()
        {
            // Groups come as value and label pairs; CASHIER is labelled Cashiers, and LEADS is not
            // among them.
            var groups = Api.Get("LoadSecurityGroupsbyCode", LoginTests.Token()).AsArray();
            Assert.Contains(groups, g => (string)g["value"] == "CASHIER" && (string)g["label"] == "Cashiers");
            Assert.Contains(groups, g => (string)g["value"] == "ADMIN");
            Assert.DoesNotContain(groups, g => (string)g["value"] == "LEADS");
        }

        [Fact]
        public void DecriptDataAnswersThePlainTextOnlyForTheSystemKey()
        {
            // The records as MibeviaCryptoEngine.Encrypt(base64 of "Receipt RCT000123 confirmed", true) gives them.
            const string records = "RuoiPsU0aaRRlRVK9vw+ABnPFzcxg14bDdl/g277WObJSxvd87Y/8w==";
            // The key claim of admin's token is the key DecriptData takes.
            string key = (string)Api.Jwt(LoginTests.Token())["key"];
            var reply = Api.Post("DecriptData", P(new { Key = key, Records = records }));
            Assert.Equal("1", Code(reply));
            Assert.Equal("Receipt RCT000123 confirmed", Desc(reply));
            // Any other key gets UnAuthorized.
            Assert.Equal("UnAuthorized", Desc(Api.Post("DecriptData", P(new { Key = "wrong", Records = records }))));
        }

        [Fact]
        public void ConfirmationURLCarriesTheReferenceAndTheFinalStep()
        {
            // ConfirmationURL answers a link whose query values are Base64 text.
            var reply = Api.Post("ConfirmationURL", new
            {
                FirstStepTransactionName = "Invoice Reviewal", TransactionFirstName = "Invoice", ReferenceNo = "RCT>>>000123",
                UserName = "admin", OtherNames = "John Kamau", CompanyEmail = "info@bradabex.test", CompanyMobileNo = "0700000001",
                CompanyName = "Bradabex Demo Ltd"
            });
            Assert.Equal("1", Code(reply));
            // Read as the page it opens reads its query (a reference whose Base64 holds a '+').
            string Part(string url, string name) =>
                Encoding.UTF8.GetString(Convert.FromBase64String(System.Web.HttpUtility.ParseQueryString(new Uri(url).Query)[name]));
            string url = Desc(reply);
            Assert.StartsWith("http://127.0.0.1:8080/confirm/?id=", url);
            // ParseQueryString URL-decodes, turning an unescaped '+' into a space that Base64
            // would refuse, so Part reads the values back only when the link escapes them.
            Assert.Equal("Invoice Reviewal", Part(url, "transaction"));
            // The id decodes to JSON with the reference, the name and UrlFinalStep, itself a link
            // whose transaction is TransactionFirstName followed by "#FinalStep".
            var ids = JsonNode.Parse(Part(url, "id"));
            Assert.Equal("RCT>>>000123", (string)ids["ReferenceNo"]);
            Assert.Equal("John Kamau", (string)ids["Name"]);
            Assert.Equal("Invoice#FinalStep", Part((string)ids["UrlFinalStep"], "transaction"));
        }

        [Fact]
        public void SentSMSSendsTheQueuedMessagesAndSaveSMSResponseDecidesWhatIsQueued()
        {
            // The seed's queued welcome message (db/10_users.sql); a reply without a status puts it back in the queue.
            const string mobile = "254712345678", text = "Welcome to Bradabex Demo Ltd.";
            // Counts the texts sent to that mobile with exactly the welcome text.
            int Sent() => Outbox.Sms(mobile).Count(m => (string)m["message"] == text);
            // Builds a one-element reply array. responsecode is set only when a status is given,
            // and TransactionDate is now in the /Date(milliseconds)/ JSON form.
            object Reply(string status) => new[] { new
            {
                Company = "001", DocNo = "WELCOME", MobileNo = mobile, responsecode = status == "" ? "" : "1003",
                responsestatus = status, TransactionType = "Notification",
                TransactionDate = $"/Date({DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()})/"
            } };

            Api.Post("SaveSMSResponse", Reply("Failed"));
            // Counted after the Failed reply, so texts sent in earlier runs do not matter.
            int before = Sent();
            Api.Get("SentSMS");
            // After a Failed reply, SentSMS sends nothing more.
            Assert.Equal(before, Sent());

            // A reply without a status puts the message back in the queue. The next SentSMS sends
            // it once and the one after sends nothing, so sending takes it off the queue.
            Api.Post("SaveSMSResponse", Reply(""));
            Api.Get("SentSMS");
            Assert.Equal(before + 1, Sent());
            Api.Get("SentSMS");
            Assert.Equal(before + 1, Sent());
        }
    }
}
