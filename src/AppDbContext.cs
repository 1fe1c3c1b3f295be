/*
 * Gives the service one Entity Framework context over the fourteen tables it uses: users, tokens,
 * company and messaging settings, leads and their codes, approvers, POS configuration, cycles and
 * the audit trail. The classes shown create one context per operation in a using block, so no
 * context is shared between requests.
 */
using System.Data.Entity;
using BradaBex.Models;

namespace BradaBex
{
    // The Entity Framework view of the database that connection string conStr names; the schema comes from db/.
    public class AppDbContext : DbContext
    {
        /// <summary>
        /// Passing null turns off database initialisation, so Entity Framework does not create or
        /// migrate the database and the tables must already match the models.
        /// </summary>
        static AppDbContext()
        {
            Database.SetInitializer<AppDbContext>(null);
        }

        /// <summary>
        /// The name= form makes Entity Framework require a conStr entry in the configuration file,
        /// and first use fails without one.
        /// </summary>
        public AppDbContext() : base("name=conStr")
        {
        }

        public DbSet<User> User { get; set; }
        public DbSet<Token> Tokens { get; set; }
        public DbSet<Company> Company { get; set; }
        public DbSet<SMSSetting> SMSSetting { get; set; }
        public DbSet<SMTPServer> SMTPServer { get; set; }
        public DbSet<Leads> Leads { get; set; }
        public DbSet<RandomNumbers> RandomNumbers { get; set; }
        public DbSet<RandomNumbersLeads> RandomNumbersLeads { get; set; }
        public DbSet<RandomNumbersOnForgotPassword> RandomNumbersOnForgotPassword { get; set; }
        public DbSet<TokenLeads> TokenLeads { get; set; }
        public DbSet<Approvers> Approvers { get; set; }
        public DbSet<POSConfiguration> POSConfiguration { get; set; }
        public DbSet<Cycles> Cycles { get; set; }
        public DbSet<AuditTrail> AuditTrail { get; set; }
    }
}
