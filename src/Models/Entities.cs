/*
 * Entity classes for the database tables the services read and write, one class per table. Keys
 * come from [Key] attributes or, where none is given, from Entity Framework's convention of a
 * property named ID or the class name plus ID. The services find the caller by matching a
 * request's Token header to Token.Text, then reading its UserName and the User row. That row's
 * Company scopes every later lookup. Approvers joins to User on user name, and Cycles holds the
 * invoice that a review notification describes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BradaBex.Models
{
    // The tables of AppDbContext, each mapped by its exact name (db/00_tables.sql creates them).

    [Table("User")]
    public class User
    {
        /// <summary>
        /// This is the key by naming convention, but UserName, not this number, is what Token,
        /// Approvers and the services match on.
        /// </summary>
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string Company { get; set; }
        public string Branch { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string MobileNo { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Nullable. The approver lookup keeps only rows where IsActive == true, so null counts the
        /// same as false there.
        /// </summary>
        public bool? IsActive { get; set; }
        public bool? ImmediateChange { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int? LoginTrials { get; set; }
    }

    [Table("Tokens")]
    public class Token
    {
        /// <summary>
        /// The token string itself is the key, so there is one row per issued token, and its stored
        /// length is capped at 2000.
        /// </summary>
        [Key, MaxLength(2000)]
        public string Text { get; set; }
        /// <summary>
        /// Links the token to User.UserName; the services read it to learn who is calling.
        /// </summary>
        public string UserName { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? LastTimeUsed { get; set; }
    }

    [Table("Company")]
    public class Company
    {
        /// <summary>
        /// AdminCode is the key, so each code has exactly one Company row.
        /// </summary>
        [Key]
        public string AdminCode { get; set; }
        public string AdminName { get; set; }
        public string CompanyType { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
    }

    [Table("SMSSetting")]
    public class SMSSetting
    {
        /// <summary>
        /// Keyed by company, so each company has at most one SMS gateway configuration; SMSURL is
        /// the address SMSHandler posts to.
        /// </summary>
        [Key]
        public string Company { get; set; }
        public string Status { get; set; }
        public string APIKey { get; set; }
        public string SenderID { get; set; }
        public string UserName { get; set; }
        public string SMSURL { get; set; }
    }

    [Table("SMTPServer")]
    public class SMTPServer
    {
        /// <summary>
        /// Keyed by company like SMSSetting. Sender, ServerName, Port, UserName and Password are
        /// copied into EmailCredentialParameters before a mail goes out, and Port is kept as text.
        /// </summary>
        [Key]
        public string Company { get; set; }
        public string Status { get; set; }
        public string ServerName { get; set; }
        public string Port { get; set; }
        public string Sender { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        public string Url { get; set; }
        public string SentEmails { get; set; }
    }

    [Table("Leads")]
    public class Leads
    {
        public int LeadsID { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Status { get; set; }
        public string Username { get; set; }
        public string CompanyName { get; set; }
        public string CompanyType { get; set; }
        public string MobileNo { get; set; }
        public bool? IsActive { get; set; }
        public bool? ImmediateChange { get; set; }
        public DateTime? DateModified { get; set; }
        public int? LoginTrials { get; set; }
    }

    [Table("RandomNumbers")]
    public class RandomNumbers
    {
        public int ID { get; set; }
        public string Company { get; set; }
        public string UserName { get; set; }
        public long RandomNumber { get; set; }
        public string VStatus { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UPDatedDate { get; set; }
    }

    [Table("RandomNumbersLeads")]
    public class RandomNumbersLeads
    {
        public int ID { get; set; }
        public string Email { get; set; }
        public long RandomNumber { get; set; }
        public string VStatus { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UPDatedDate { get; set; }
    }

    [Table("RandomNumbersOnForgotPassword")]
    public class RandomNumbersOnForgotPassword
    {
        public int ID { get; set; }
        public string Company { get; set; }
        public string UserName { get; set; }
        public long RandomNumber { get; set; }
        public string VStatus { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UPDatedDate { get; set; }
    }

    [Table("TokenLeads")]
    public class TokenLeads
    {
        /// <summary>
        /// Uses the same token scheme as Token, but ties the token to an Email instead of a user
        /// name.
        /// </summary>
        [Key, MaxLength(2000)]
        public string Text { get; set; }
        public string Email { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? LastTimeUsed { get; set; }
    }

    [Table("Approvers")]
    public class Approvers
    {
        /// <summary>
        /// Composite key of Approver and Process: a user can approve several processes, but each
        /// pair appears once. Approver matches User.UserName, and the review notification reads
        /// rows whose Process is "Invoice Reviewal".
        /// </summary>
        [Key, Column(Order = 0)]
        public string Approver { get; set; }
        [Key, Column(Order = 1)]
        public string Process { get; set; }
    }

    [Table("POSConfiguration")]
    public class POSConfiguration
    {
        [Key]
        public string Company { get; set; }
        public string POSType { get; set; }
        public string InvoiceCondition1 { get; set; }
        public string InvoiceCondition2 { get; set; }
        public string InvoiceCondition3 { get; set; }
        public string ReportsThemeColor { get; set; }
    }

    [Table("Cycles")]
    public class Cycles
    {
        /// <summary>
        /// DocNo is the key. The review notification finds a row by DocNo together with Company and
        /// shows InvoiceNo, which is a separate column.
        /// </summary>
        [Key]
        public string DocNo { get; set; }
        public string Company { get; set; }
        public string InvoiceNo { get; set; }
        /// <summary>
        /// Not nullable, unlike most dates here; the notification formats it directly as
        /// dd/MMM/yyyy.
        /// </summary>
        public DateTime TransDate { get; set; }
        public string Customer { get; set; }
        public string CustomerID { get; set; }
        public string PinNo { get; set; }
        public string RegistrationNo { get; set; }
    }

    [Table("AuditTrail")]
    public class AuditTrail
    {
        public int ID { get; set; }
        public string UserID { get; set; }
        public string Action { get; set; }
        public DateTime? Date { get; set; }
    }
}
