/*
 * Runs the licensing model end to end against the database the parameterless LicensingDbContext
 * opens. It switches EF to the SQLite configuration and applies pending migrations. It then takes
 * one account through creation, adding licences, locking, renewing, releasing, deleting a licence,
 * a report and deletion. The account's ExternalId is the only state carried between steps: each
 * Step opens its own context, loads the account by that id, runs the lambda and saves. Try prints
 * the two expected domain exceptions and lets the run go on.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Example
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using System.Linq;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.DatabaseContext;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Exceptions;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Migrations;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Models;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Repositories;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Stubs;

    /// <summary>
    /// A caller's part: the database named "Licenses" in App.config, brought up to date, then the
    /// account, its licences and locks with one context per step.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // EF6 takes its code-based configuration once per process, so this must run before the
            // migrator or any context touches EF.
            DbConfiguration.SetConfiguration(new SqliteConfiguration());
            var migrator = new DbMigrator(new Configuration());
            migrator.Update();
            Console.WriteLine($"Migrations applied: {string.Join(", ", migrator.GetDatabaseMigrations().Reverse())}");

            Guid id;
            using (var context = new LicensingDbContext())
            {
                var repository = new AccountRepository(context);
                Account account = repository.Create(TimeSpan.FromMinutes(10));
                repository.SaveChanges();
                // Only the Guid outlives this context; later steps reload the account by it
                // instead of reusing this tracked entity.
                id = account.ExternalId;
                Console.WriteLine($"Created account {id}, lock duration {account.LockDuration}");
            }

            Step(id, (repository, account) =>
            {
                account.AddLicense(new License(null, 2, ClientApplicationType.Monitor));
                account.AddLicense(new License(DateTimeOffset.UtcNow.AddYears(1), 1, ClientApplicationType.FromString("Designer")));
            });
            Step(id, (repository, account) =>
            {
                Console.WriteLine($"Licences saved: {account.LicensesCount}, ids {string.Join(", ", account.LicenseIds)}");
                account.LockLicense(ClientApplicationType.Monitor, "alice", "Alice's workstation");
                account.LockLicense(ClientApplicationType.Monitor, "bob", "Bob's laptop");
                // The Monitor licence has two seats, now held by alice and bob; the Designer
                // licence's one seat goes to alice.
                account.LockLicense(ClientApplicationType.Designer, "alice", "Alice's workstation");
                Console.WriteLine("Locked Monitor seats for alice and bob, a Designer seat for alice");
            });
            Step(id, (repository, account) =>
            {
                // bob already holds a Monitor seat, so this renews his lock instead of taking
                // another.
                account.LockLicense(ClientApplicationType.Monitor, "bob", "Bob's laptop");
                Console.WriteLine("Bob renewed his Monitor seat");
                // Both Monitor seats are held within the ten-minute lock duration, so carol is
                // expected to get NoLicenseAvailableException; Try prints it and the step still
                // reaches SaveChanges.
                Try(() => account.LockLicense(ClientApplicationType.Monitor, "carol", "Carol's tablet"));
            });
            Step(id, (repository, account) =>
            {
                account.ReleaseLicense(ClientApplicationType.Monitor, "alice");
                Console.WriteLine("Alice released her Monitor seat");
                // dave holds no Monitor lock, so this is expected to throw NotFoundException.
                Try(() => account.ReleaseLicense(ClientApplicationType.Monitor, "dave"));
            });
            Step(id, (repository, account) =>
            {
                int licenseId = account.LicenseIds.Last();
                account.DeleteLicense(licenseId);
                Console.WriteLine($"Deleted licence {licenseId}");
            });

            using (var context = new LicensingDbContext())
            {
                // ToList reads all accounts first, so the licence query inside the loop does not
                // run while this one is still being read.
                foreach (Account account in new AccountRepository(context).GetAll().ToList())
                {
                    // ToList before Select runs GetNumberOfAvailable in memory, as LINQ to
                    // Entities cannot translate that call.
                    var seats = context.Licenses.Where(l => l.AccountId == account.InternalId).ToList()
                        .Select(l => $"{l.ClientApplicationType} {l.GetNumberOfAvailable(account.LockDuration)} of {l.UserLimit} free");
                    Console.WriteLine($"Account {account.ExternalId}: {account.LicensesCount} licence(s); {string.Join("; ", seats)}");
                }
            }

            Step(id, (repository, account) =>
            {
                repository.Delete(account.ExternalId);
                Console.WriteLine($"Deleted account {account.ExternalId}");
            });
            using (var context = new LicensingDbContext())
            {
                Console.WriteLine($"Accounts left: {new AccountRepository(context).GetAll().Count()}");
            }
        }

        /// <summary>
        /// One unit of work: a new context, the account, the step, SaveChanges.
        /// </summary>
        private static void Step(Guid id, Action<AccountRepository, Account> step)
        {
            // A fresh context per step means each step sees only what earlier steps saved; if the
            // step throws, SaveChanges is skipped and none of its changes are kept.
            using (var context = new LicensingDbContext())
            {
                var repository = new AccountRepository(context);
                step(repository, repository.Get(id));
                repository.SaveChanges();
            }
        }

        /// <summary>
        /// Only the two domain exceptions are caught; any other exception still ends the program.
        /// </summary>
        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e) when (e is NoLicenseAvailableException || e is NotFoundException)
            {
                Console.WriteLine($"{e.GetType().Name}: {e.Message}");
            }
        }
    }
}
