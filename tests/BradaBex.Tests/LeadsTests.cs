/*
 * Drives the lead, one-time code, quotation, SMS, M-Pesa and company-details endpoints and checks
 * their answers against what the fake Outbox received by mail and SMS. A lead is registered with a
 * fresh e-mail; its password is read back from the credentials mail, and each one-time code is
 * read from the latest mail or SMS. The payment tests use the seeded company user paygo, whose
 * log-ins must be paid before the code validates. They feed AddMPesaPaymentUsingOTP with the item
 * and code from ValidateOTP, so the order is: log in, read the code, validate, then pay.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace BradaBex.Tests
{
    // Leads (register, log in, one-time codes, quotations), M-Pesa payment of a payable log-in, SendSMS, the
    // M-Pesa callbacks and SMSEmailAndCompanyDetails.
    public class LeadsTests
    {
        // Seed of db/70_leads.sql: company 002 pays KES 50 to paybill 400200 for each log-in of its user paygo.
        const string Paygo = "paygo", PaygoMobile = "254733000070";

        /// <summary>
        /// Fixed once per run, so every Fresh value in a run shares this prefix and differs only in
        /// the counter.
        /// </summary>
        static readonly string Run = DateTime.UtcNow.Ticks.ToString();
        static int n;
        static string Fresh(string prefix) => prefix + Run + "x" + ++n;

        /// <summary>
        /// A log-in answer carries its token as text in ResponseDesc; it is handed to Api.Jwt and
        /// the tests read fields such as Token, Menu and CompanyType from what that answers.
        /// </summary>
        static JsonNode Jwt(JsonNode reply) => Api.Jwt((string)reply["ResponseDesc"]);

        static JsonNode Register(string email) =>
            Api.Post("AddLeadsStepOne", new { Username = "Jane Lead", Country = "Kenya", Email = email, DateDone = "2026-01-10 10:00:00" });

        // Registers a lead with a fresh e-mail; answers its e-mail and the password the service mailed to it.
        static (string email, string password) NewLead()
        {
            // Always a new address, since registering an address twice is refused.
            string email = Fresh("lead") + "@lead.test";
            Assert.Equal("1", (string)Register(email)["ResponseCode"]);
            // Single makes sure exactly one credentials mail went to this address. The password is
            // the text between the bold tags after "Password: ".
            string mail = Outbox.Mail("System account credentials_" + email).Single();
            return (email, Regex.Match(mail, @"Password: <b>([^<]+)</b>").Groups[1].Value);
        }

        // The last one-time code mailed to this address.
        static string MailedCode(string email) =>
            Regex.Match(Outbox.Mail("Verification Code_").Last(m => m.Contains("To: " + email)), @"Subject: Verification Code_(\d+)").Groups[1].Value;

        static JsonNode LeadLogin(string email, string password, string operation = "Authentification") =>
            Jwt(Api.Post(operation, new { UserName = email, Password = password }));

        static JsonNode Validate(string user, string otp) => Api.Post("ValidateOTP", new { Username = user, OTP = otp });

        [Fact]
        public void AddLeadsStepOneMailsAPasswordAndRefusesARepeatOrAMissingEmail()
        {
            var (email, password) = NewLead();
            // Only the shape of the password is checked, not its value.
            Assert.Matches(@"^L\d+@s$", password);
            Assert.Contains("Dear Jane Lead", Outbox.Mail("System account credentials_" + email).Single());

            var again = Register(email);
            Assert.Equal("201", (string)again["ResponseCode"]);
            Assert.Equal("This e-mail address is already registered", (string)again["ResponseDesc"]);
            var noEmail = Api.Post("AddLeadsStepOne", new { Username = "No Mail", Country = "Kenya", DateDone = "2026-01-10 10:00:00" });
            Assert.Equal("201", (string)noEmail["ResponseCode"]);
            Assert.Equal("Email is required", (string)noEmail["ResponseDesc"]);
        }

        [Fact]
        public void ALeadLogsInThroughAuthentificationAndGetsItsMenuDropdownsAndACode()
        {
            var (email, password) = NewLead();
            var login = LeadLogin(email, password);
            Assert.Equal("1", (string)login["ResponseCode"]);
            Assert.Equal(email, (string)login["UserName"]);
            Assert.Equal("Jane Lead", (string)login["UserNameDesc"]);
            // A lead's menu starts at the "/leads" path and its log-in carries the quotation
            // dropdowns, including counties.
            Assert.Equal("/leads", (string)login["Menu"][0]["path"]);
            Assert.Contains("Nairobi", (string)login["leadsQuotationDropdownsResponse"]["counties"]);
            Assert.Matches(@"^\d+$", MailedCode(email));

            var direct = LeadLogin(email, password, "AuthentificationLeads");
            Assert.Equal("1", (string)direct["ResponseCode"]);
            Assert.Equal(email, (string)direct["UserName"]);
        }

        [Fact]
        public void AWrongLeadPasswordCountsDownOnlyOnAuthentificationLeads()
        {
            var (email, password) = NewLead();
            // A wrong password through Authentification answers "Invalid Credentials" and does not
            // count down: the first wrong try on AuthentificationLeads still reports 3 attempts
            // left.
            Assert.Equal("Invalid Credentials", (string)LeadLogin(email, "wrong")["ResponseDesc"]);
            var first = LeadLogin(email, "wrong", "AuthentificationLeads");
            Assert.Equal("200", (string)first["ResponseCode"]);
            Assert.Equal("3 attempts remaining", (string)first["ResponseDesc"]);
            Assert.Equal("2 attempts remaining", (string)LeadLogin(email, "wrong", "AuthentificationLeads")["ResponseDesc"]);
            // Two wrong tries do not stop the correct password from logging in.
            Assert.Equal("1", (string)LeadLogin(email, password)["ResponseCode"]);
            Assert.Equal("Invalid Credentials", (string)LeadLogin("nobody" + email, "wrong", "AuthentificationLeads")["ResponseDesc"]);
        }

        [Fact]
        public void ValidateOTPLeadsTakesTheMailedCodeOnceAlsoThroughValidateOTP()
        {
            var (email, password) = NewLead();
            LeadLogin(email, password);
            string code = MailedCode(email);

            // The code is taken through ValidateOTP and marks the lead's log-in as not payable.
            // Reusing the same code through ValidateOTPLeads is refused, so a code works only
            // once.
            var through = Validate(email, code);
            Assert.Equal("1", (string)through["ResponseCode"]);
            Assert.False((bool)through["IsPayable"]);
            var again = Api.Post("ValidateOTPLeads", new { Username = email, OTP = code });
            Assert.Equal("Invalid OTP", (string)again["ResponseDesc"]);

            // Logging in again mails a new code, which ValidateOTPLeads accepts.
            LeadLogin(email, password);
            Assert.Equal("1", (string)Api.Post("ValidateOTPLeads", new { Username = email, OTP = MailedCode(email) })["ResponseCode"]);
            Assert.Equal("Invalid OTP", (string)Api.Post("ValidateOTPLeads", new { Username = "nobody" + email, OTP = code })["ResponseDesc"]);
        }

        [Fact]
        public void ThreeWrongCodesLockTheLead()
        {
            var (email, password) = NewLead();
            LeadLogin(email, password);
            string code = MailedCode(email);
            for (int i = 0; i < 3; i++)
                Assert.Equal("Invalid OTP", (string)Api.Post("ValidateOTPLeads", new { Username = email, OTP = "1" + code })["ResponseDesc"]);

            // After three wrong codes even the right code is refused with the lock message, and
            // logging in fails too.
            Assert.StartsWith("Your account is locked", (string)Api.Post("ValidateOTPLeads", new { Username = email, OTP = code })["ResponseDesc"]);
            Assert.Equal("Invalid Credentials", (string)LeadLogin(email, password)["ResponseDesc"]);
        }

        [Fact]
        public void ResendOTPLeadsMailsANewCodeAndTheOldOneNoLongerValidates()
        {
            var (email, password) = NewLead();
            string token = (string)LeadLogin(email, password)["Token"];
            string first = MailedCode(email);

            // ResendOTPLeads and ResendOTP each mail a different code, and only the latest one
            // validates.
            Assert.Equal("1", (string)Api.Get("ResendOTPLeads", token)["ResponseCode"]);
            string second = MailedCode(email);
            Assert.NotEqual(first, second);
            Assert.Equal("1", (string)Api.Get("ResendOTP", token)["ResponseCode"]);
            string third = MailedCode(email);
            Assert.NotEqual(second, third);

            Assert.Equal("Invalid OTP", (string)Validate(email, second)["ResponseDesc"]);
            Assert.Equal("1", (string)Validate(email, third)["ResponseCode"]);
            // An unknown token answers an object with no ResponseCode, not a refusal.
            Assert.Null((string)Api.Get("ResendOTPLeads", "unknown-token")["ResponseCode"]);
        }

        [Fact]
        public void SendOTPLeadsSendsTheCodeBySmsAndMail()
        {
            var (email, password) = NewLead();
            string token = (string)LeadLogin(email, password)["Token"];
            // The code falls between 100000 and 899999, so it is always six digits.
            long otp = 100000 + DateTime.UtcNow.Ticks % 800000;
            string mobile = "07" + (DateTime.UtcNow.Ticks % 100000000).ToString("D8");

            var sent = Api.Post("SendOTPLeads", new { Otp = otp, MobileNo = mobile, Email = email, UserName = "Jane" }, token);
            Assert.Equal("1", (string)sent["ResponseCode"]);
            // The SMS outbox holds the number in international form: the leading 0 is replaced by
            // 254, so "07..." is looked up as "2547...".
            Assert.Contains(Outbox.Sms("254" + mobile.Substring(1)), m => (string)m["message"] == "Verification Code: " + otp);
            Assert.Contains(Outbox.Mail("Verification Code_" + otp), m => m.Contains("To: " + email));

            // Without a known token the send is refused with code "200".
            Assert.Equal("200", (string)Api.Post("SendOTPLeads", new { Otp = otp, MobileNo = mobile, Email = email }, "unknown-token")["ResponseCode"]);
        }

        [Fact]
        public void GetDropdownValuesLeadsQuotationListsCompanyTypesWithBusinessTypesAndCounties()
        {
            var reply = Api.Get("GetDropdownValuesLeadsQuotation");
            Assert.Equal("1", (string)reply["ResponseCode"]);
            // Company types arrive as JSON text; each one carries its array of business types.
            var types = JsonNode.Parse((string)reply["companytypes"]).AsArray();
            Assert.Contains(types, t => (string)t["CompanyType"] == "Retail" && t["BusinessTypes"].AsArray().Any(b => (string)b == "Shop"));
            Assert.Contains(JsonNode.Parse((string)reply["counties"]).AsArray(), c => (string)c["County"] == "Nakuru");
        }

        [Fact]
        public void CalculateLeadsQuotePricesUsersTravelAndANightAndRefusesUnknownNames()
        {
            object Quote(string type, string county, int users) => new
            {
                CompanyType = type, Email = "x@lead.test", BusinessType = "Shop", County = county, OtherCounty = "", Town = "Naivasha",
                NoOfBranches = 2, NoOfUsers = users, DateDone = "2026-01-10 10:00:00"
            };
            var reply = Api.Post("CalculateLeadsQuote", Quote("Retail", "Nakuru", 3));
            Assert.Equal("1", (string)reply["ResponseCode"]);
            var quote = JsonNode.Parse((string)reply["ResponseDesc"]);
            // Worked numbers for 3 users: the installation is 6000, 2000 per user. The total of
            // 13000 adds 7000 for travel and one night.
            Assert.Equal(6000m, (decimal)quote["InstallationAmount"]);
            Assert.Equal(13000m, (decimal)quote["Total"]);
            Assert.Equal(4, quote["HostingOptions"].AsArray().Count);
            Assert.Equal(30000m, (decimal)JsonNode.Parse((string)Api.Post("CalculateLeadsQuote", Quote("Motorcycles", "Nairobi", 10))["ResponseDesc"])["Total"]);

            Assert.Equal("Unknown county", (string)Api.Post("CalculateLeadsQuote", Quote("Retail", "Atlantis", 3))["ResponseDesc"]);
            Assert.Equal("Unknown company type", (string)Api.Post("CalculateLeadsQuote", Quote("Bakery", "Nakuru", 3))["ResponseDesc"]);
            // Zero users is refused with code "200".
            Assert.Equal("200", (string)Api.Post("CalculateLeadsQuote", Quote("Retail", "Nakuru", 0))["ResponseCode"]);
        }

        [Fact]
        public void AddLeadsQuoteSavesTheQuoteOfTheLoggedInLeadAndItsCompanyType()
        {
            var (email, password) = NewLead();
            string token = (string)LeadLogin(email, password)["Token"];
            object Quote(string hosting) => new
            {
                CompanyType = "Retail", BusinessType = "Shop", OtherBusinessType = "", County = "Nakuru", OtherCounty = "", Town = "Naivasha",
                NoOfBranches = 2, NoOfUsers = 3, InstallationAmountPerUser = 2000, TransportFee = 3000, AccomodationFeePerNight = 4000,
                HostingType = hosting, HostingPaymode = "Monthly", DateDone = "2026-01-10 10:00:00"
            };

            var saved = Api.Post("AddLeadsQuote", Quote("Cloud"), token);
            Assert.Equal("1", (string)saved["ResponseCode"]);
            // The saved answer names a quotation number of QT plus six digits and the amount in
            // KES with thousands separators.
            Assert.Matches(@"^Quotation QT\d{6} saved: KES 19,500\.00$", (string)saved["ResponseDesc"]);
            // After the quote is saved, the lead's next log-in reports the company type from it.
            Assert.Equal("Retail", (string)LeadLogin(email, password)["CompanyType"]);

            Assert.Equal("Unknown hosting type or pay mode", (string)Api.Post("AddLeadsQuote", Quote("Satellite"), token)["ResponseDesc"]);
            // Without a token the save is refused.
            Assert.Equal("200", (string)Api.Post("AddLeadsQuote", Quote("Cloud"))["ResponseCode"]);
        }

        /// <summary>
        /// One M-Pesa paybill payment to shortcode 400200 for company 002. RandomNumberItemId and
        /// RandomNumber tie it to the log-in item and code that ValidateOTP answered.
        /// </summary>
        static object Payment(string id, decimal amount, int item, long otp, string user = Paygo) => new
        {
            UserName = user, TransactionType = "PayBill", MpesaTransactionId = id, TransactionAmount = amount, BusinessShortcode = "400200",
            BillReferenceNumber = "002", CustomerPhoneNumber = PaygoMobile, CustomerFirstName = "Pay", CustomerLastName = "Go",
            TransactionStatus = "Completed", MpesaTransactionDate = "2026-01-10 10:00:00", RandomNumberItemId = item, RandomNumber = otp
        };

        [Fact]
        public void APayableLogInValidatesOncePaidInFullByMPesaAndTheCodeComesBySms()
        {
            var login = LoginTests.Login(Paygo);
            // A payable log-in sends its code by SMS to the number with a leading "+", and the
            // code is the digits the message starts with.
            string code = Regex.Match((string)Outbox.Sms("+" + PaygoMobile).Last()["message"], @"^\d+").Value;
            var due = Validate(Paygo, code);
            Assert.Equal("1", (string)due["ResponseCode"]);
            Assert.True((bool)due["IsPayable"]);
            Assert.Equal("400200", (string)due["PaybillNo"]);
            Assert.Equal(50m, (decimal)due["AmountToPay"]);
            string item = (string)due["RandomNumberItems"];

            // Paying 20 of the 50 due is accepted but answers code "200" with the 30 still due.
            var part = Api.Post("AddMPesaPaymentUsingOTP", Payment(Fresh("QA"), 20, int.Parse(item), long.Parse(code)));
            Assert.Equal("200", (string)part["ResponseCode"]);
            Assert.Equal("Payment received; KES 30.00 is still due", (string)part["ResponseDesc"]);

            // a resent code takes over the unpaid item with what is still due
            Assert.Equal("1", (string)Api.Get("ResendOTP", (string)login["Token"])["ResponseCode"]);
            code = Regex.Match((string)Outbox.Sms("+" + PaygoMobile).Last()["message"], @"^\d+").Value;
            var rest = Validate(Paygo, code);
            // The resent code keeps the same item, now with 30 to pay instead of 50.
            Assert.Equal(item, (string)rest["RandomNumberItems"]);
            Assert.Equal(30m, (decimal)rest["AmountToPay"]);

            string id = Fresh("QB");
            var paid = Api.Post("AddMPesaPaymentUsingOTP", Payment(id, 30, int.Parse(item), long.Parse(code)));
            Assert.Equal("1", (string)paid["ResponseCode"]);
            // The receipt SMS goes to the number without "+"; it names the transaction id and ends
            // with the code.
            Assert.Contains(Outbox.Sms(PaygoMobile), m => ((string)m["message"]).Contains(id) && ((string)m["message"]).EndsWith("code is " + code + "."));
            var verified = Validate(Paygo, code);
            Assert.Equal("1", (string)verified["ResponseCode"]);
            // Once paid in full, the same code validates and the log-in is no longer payable.
            Assert.False((bool)verified["IsPayable"]);
        }

        [Fact]
        public void AddMPesaPaymentUsingOTPRefusesAnUnknownItemARepeatedIdAndAnUnknownUser()
        {
            LoginTests.Login(Paygo);
            string code = Regex.Match((string)Outbox.Sms("+" + PaygoMobile).Last()["message"], @"^\d+").Value;
            int item = int.Parse((string)Validate(Paygo, code)["RandomNumberItems"]);
            long otp = long.Parse(code);

            // A code one off from the mailed one matches no payment item.
            Assert.Equal("Payment item not found", (string)Api.Post("AddMPesaPaymentUsingOTP", Payment(Fresh("QC"), 50, item, otp + 1))["ResponseDesc"]);
            string id = Fresh("QD");
            Assert.Equal("1", (string)Api.Post("AddMPesaPaymentUsingOTP", Payment(id, 50, item, otp))["ResponseCode"]);
            // Once the first payment of the full 50 is recorded, repeating its transaction id is
            // refused.
            Assert.Equal("This M-Pesa transaction is already recorded", (string)Api.Post("AddMPesaPaymentUsingOTP", Payment(id, 50, item, otp))["ResponseDesc"]);
            // A new transaction id is still refused because the item is already paid.
            Assert.Equal("This item is already paid", (string)Api.Post("AddMPesaPaymentUsingOTP", Payment(Fresh("QE"), 50, item, otp))["ResponseDesc"]);
            Assert.Equal("User not found", (string)Api.Post("AddMPesaPaymentUsingOTP", Payment(Fresh("QF"), 50, item, otp, "nobody"))["ResponseDesc"]);
        }

        [Fact]
        public void SendSMSSendsTheTextWithTheTokenOrTheNamedUserAndNotWithAnUnknownToken()
        {
            string mobile = "07" + (DateTime.UtcNow.Ticks % 100000000).ToString("D8"), text = Fresh("Hello ");
            // The sender may be named by token or by UserName; both messages must arrive in the
            // order sent.
            Assert.Equal("1", (string)Api.Post("SendSMS", new { MobileNo = mobile, SMSText = text + "a" }, LoginTests.Token())["ResponseCode"]);
            Assert.Equal("1", (string)Api.Post("SendSMS", new { MobileNo = mobile, SMSText = text + "b", UserName = "admin" })["ResponseCode"]);
            var sms = Outbox.Sms("254" + mobile.Substring(1)).Select(m => (string)m["message"]).Where(m => m.StartsWith(text)).ToArray();
            Assert.Equal(new[] { text + "a", text + "b" }, sms);

            Assert.Equal("200", (string)Api.Post("SendSMS", new { MobileNo = mobile, SMSText = text }, "unknown-token")["ResponseCode"]);
        }

        [Fact]
        public void TheMPesaCallbacksAnswerAnEmptyResponse()
        {
            // Both callbacks answer an object without a ResponseCode.
            Assert.Null((string)Api.Get("PaymentConfirmation")["ResponseCode"]);
            Assert.Null((string)Api.Get("PaymentValidation")["ResponseCode"]);
        }

        [Fact]
        public void SMSEmailAndCompanyDetailsAnswersTheCompanyItsSettingsAndAStampOfTheCaller()
        {
            string token = LoginTests.Token();
            var own = Api.Get("SMSEmailAndCompanyDetails/001", token);
            // The result code sits inside a nested Response object, unlike the other endpoints.
            Assert.Equal("1", (string)own["Response"]["ResponseCode"]);
            Assert.Equal("BRADABEX DEMO LTD", (string)own["companyname"]);
            Assert.Equal("info@bradabex.test", (string)own["CompanyEmail"]);
            Assert.Equal("http://127.0.0.1:8091/sms/send", (string)own["SMSSettings"]["SMSURL"]);
            Assert.Equal("2525", (string)own["smtpServer"]["Port"]);
            // The stamp is a number, the caller's user name, a name and 14 digits, joined by
            // colons.
            Assert.Matches(@"^\d+:admin:BRADABEX:\d{14}$", (string)own["stamp"]);
            Assert.StartsWith("data:image/png;base64,", (string)own["logourl"]);

            var other = Api.Get("SMSEmailAndCompanyDetails/002", token);
            Assert.Equal("PAYGO TRADERS", (string)other["companyname"]);
            Assert.Equal("BRADABEX", (string)other["SMSSettings"]["SenderID"]);

            // An unknown company code, and a call without a token, are both refused with code
            // "200".
            Assert.Equal("200", (string)Api.Get("SMSEmailAndCompanyDetails/XYZ", token)["Response"]["ResponseCode"]);
            Assert.Equal("200", (string)Api.Get("SMSEmailAndCompanyDetails/001")["Response"]["ResponseCode"]);
        }
    }
}
