/*
 * Drives the log-in flow over the API. Login posts credentials and unpacks the JWT carried in the
 * reply's ResponseDesc, and Token keeps only that JWT's Token field so other test classes can make
 * authorized calls. LastCode reads the one-time code from the newest SMS the gateway logged for
 * the admin's mobile. The tests check what the reply holds and what it leaves out, the countdown
 * after wrong passwords, that a code validates only once, and that ResendOTP makes the previous
 * code stop working. Test classes run one after another, because a log-in elsewhere during a test
 * would change which text LastCode reads.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BradaBex.Tests
{
    // Log-in (Authentification), its one-time code by SMS and mail, ValidateOTP and ResendOTP.
    public class LoginTests
    {
        /// <summary>
        /// Account and mobile the log-in tests use; the mobile must equal the SMS log's mobile
        /// field exactly, since Outbox.Sms compares whole strings.
        /// </summary>
        public const string Admin = "admin", AdminPassword = "Admin@123", AdminMobile = "+254712345678";

        // Logs in and answers the TokenList the reply's JWT carries.
        public static JsonNode Login(string user = Admin, string password = AdminPassword) =>
            Api.Jwt((string)Api.Post("Authentification", new { UserName = user, Password = password })["ResponseDesc"]);

        /// <summary>
        /// Each call logs in afresh, so each call also sends a new one-time code.
        /// </summary>
        public static string Token(string user = Admin, string password = AdminPassword) => (string)Login(user, password)["Token"];

        /// <summary>
        /// Takes the leading digits of the newest text to the admin's mobile; with no text logged
        /// yet, Last() throws.
        /// </summary>
        static string LastCode() => Regex.Match((string)Outbox.Sms(AdminMobile).Last()["message"], @"^\d+").Value;

        [Fact]
        public void LogInAnswersTheMenuTheUserAndATokenThatLaterCallsFind()
        {
            var login = Login();
            Assert.Equal("1", (string)login["ResponseCode"]);
            Assert.Equal("admin", (string)login["UserName"]);
            Assert.NotEmpty(login["Menu"].AsArray());
            Assert.Contains("admin@bradabex.test", (string)login["UserDetails"]["ResponseDesc"]);
            // Nothing in the reply or its token gives away a password, the gateway's key or the code.
            Assert.Null(Api.Jwt((string)login["Token"])["pass"]);
            foreach (var secret in new[] { "SMsAPIKey", "EmailPassword", "RandNo", "SMSText" })
                Assert.Null(login[secret]);
            // A company with no POS configuration of its own logs in too.
            Assert.Equal("1", (string)Login("other")["ResponseCode"]);

            // ResendOTP is a GET authorized with the token the log-in answered.
            var resend = Api.Get("ResendOTP", (string)login["Token"]);
            Assert.Equal("1", (string)resend["ResponseCode"]);
        }

        [Fact]
        public void WrongPasswordCountsDownAndUnknownUserIsRefused()
        {
            // Each wrong password lowers the count by one, here from 3 to 2, and is refused with
            // code 200; a right password afterwards still logs in.
            Assert.Equal("3 attempts remaining", (string)Login(Admin, "wrong")["ResponseDesc"]);
            var second = Login(Admin, "wrong");
            Assert.Equal("200", (string)second["ResponseCode"]);
            Assert.Equal("2 attempts remaining", (string)second["ResponseDesc"]);
            Assert.Equal("1", (string)Login()["ResponseCode"]);

            // An unknown user gets code 100, not the 200 a wrong password gets.
            var unknown = Login("nobody", "x");
            Assert.Equal("100", (string)unknown["ResponseCode"]);
            Assert.Equal("Invalid Credentials", (string)unknown["ResponseDesc"]);
        }

        [Fact]
        public void TheCodeArrivesBySmsAndMailAndValidatesOnce()
        {
            Login();
            string code = LastCode();
            // The mail's subject carries the code itself, so only the mail sent for this log-in
            // matches.
            Assert.Contains(Outbox.Mail("Verification Code_" + code), m => m.Contains(code));

            // Putting a digit in front gives a wrong code, which is refused without using up the
            // right one; the right code then validates once and is refused the second time.
            Assert.NotEqual("1", (string)Api.Post("ValidateOTP", new { Username = Admin, OTP = "1" + code })["ResponseCode"]);
            Assert.Equal("1", (string)Api.Post("ValidateOTP", new { Username = Admin, OTP = code })["ResponseCode"]);
            Assert.NotEqual("1", (string)Api.Post("ValidateOTP", new { Username = Admin, OTP = code })["ResponseCode"]);
        }

        [Fact]
        public void ResendOTPSendsANewCodeAndTheOldOneNoLongerValidates()
        {
            var token = Token();
            string first = LastCode();
            Assert.Equal("1", (string)Api.Get("ResendOTP", token)["ResponseCode"]);
            // Read after ResendOTP, so this is the newer text.
            string second = LastCode();
            Assert.NotEqual(first, second);
            Assert.NotEqual("1", (string)Api.Post("ValidateOTP", new { Username = Admin, OTP = first })["ResponseCode"]);
            Assert.Equal("1", (string)Api.Post("ValidateOTP", new { Username = Admin, OTP = second })["ResponseCode"]);
        }
    }
}
