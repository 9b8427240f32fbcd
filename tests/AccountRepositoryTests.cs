/*
 * Checks AccountRepository and Account against a real migrated SQLite file by writing in one
 * context and asserting in a later one, so each assertion sees only rows that reached the file.
 * Save is the common setup: it creates an account with the default lock duration, lets the test
 * add licences or locks, saves, and hands back the ExternalId that later contexts look the account
 * up by. The tests cover creation and its durations, lookup failures, deletion of accounts and
 * licences, and locks that persist or are removed.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Tests
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Xunit;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.DatabaseContext;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Exceptions;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Models;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Repositories;

    /// <summary>
    /// AccountRepository and Account on a migrated SQLite file, with a new context for each step as a service has.
    /// </summary>
    public class AccountRepositoryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own file from
        /// TestDatabase.Migrated; the counts asserted assume it starts with no accounts.
        /// </summary>
        private readonly string _File = TestDatabase.Migrated();

        [Fact]
        public async Task Create_AndCreateRange_AreSavedWithTheirDurations()
        {
            Guid byDefault, given, fromRange, savedAsync;
            using (var context = TestDatabase.Context(this._File))
            {
                var repository = new AccountRepository(context);
                byDefault = repository.Create(null).ExternalId;
                given = repository.Create(TimeSpan.FromHours(1)).ExternalId;
                // The range yields two accounts and Last picks the two-hour one; with the two
                // single creates and the async one below, that makes 5 rows.
                fromRange = repository.CreateRange(new TimeSpan?[] { null, TimeSpan.FromHours(2) }).Last().ExternalId;
                repository.SaveChanges();
            }

            using (var context = TestDatabase.Context(this._File))
            {
                var repository = new AccountRepository(context);
                savedAsync = repository.Create(TimeSpan.FromMinutes(5)).ExternalId;
                await repository.SaveChangesAsync();
            }

            using (var context = TestDatabase.Context(this._File))
            {
                var repository = new AccountRepository(context);
                // A null duration gives Account.DefaultLockDuration.
                Assert.Equal(Account.DefaultLockDuration, repository.Get(byDefault).LockDuration);
                Assert.Equal(TimeSpan.FromHours(1), repository.Get(given).LockDuration);
                Assert.Equal(TimeSpan.FromHours(2), repository.Get(fromRange).LockDuration);
                Assert.Equal(TimeSpan.FromMinutes(5), repository.Get(savedAsync).LockDuration);
                Assert.Equal(5, repository.GetAll().Count());
            }
        }

        [Fact]
        public void Lookups_ThrowForUnknownMissingOrSeveralAccounts()
        {
            using (var context = TestDatabase.Context(this._File))
            {
                var repository = new AccountRepository(context);
                // With no accounts, GetSingle throws NotFoundException; a zero lock duration is
                // refused before anything is added, as the single account GetSingle finds next
                // shows.
                Assert.Throws<NotFoundException>(() => repository.GetSingle());
                Assert.Throws<ArgumentException>(() => repository.Create(TimeSpan.Zero));
                repository.Create(null);
                repository.SaveChanges();
            }

            using (var context = TestDatabase.Context(this._File))
            {
                var repository = new AccountRepository(context);
                // The first row of a fresh identity column gets 1.
                Assert.Equal(1, repository.GetSingle().InternalId);
                Assert.Throws<NotFoundException>(() => repository.Get(Guid.NewGuid()));
                repository.Create(null);
                repository.SaveChanges();
            }

            using (var context = TestDatabase.Context(this._File))
            {
                // With two accounts GetSingle is expected to throw InvalidOperationException
                // rather than NotFoundException.
                Assert.Throws<InvalidOperationException>(() => new AccountRepository(context).GetSingle());
            }
        }

        [Fact]
        public void DeleteRange_WithAnUnknownId_DeletesNothing()
        {
            Guid known = this.Save(account => { });

            using (var context = TestDatabase.Context(this._File))
            {
                var repository = new AccountRepository(context);
                // The known id comes first, yet after the throw and a SaveChanges the account is
                // still there, so an unknown id stops the whole range.
                Assert.Throws<NotFoundException>(() => repository.DeleteRange(new[] { known, Guid.NewGuid() }));
                repository.SaveChanges();
            }

            using (var context = TestDatabase.Context(this._File))
            {
                Assert.Equal(1, context.Accounts.Count());
            }
        }

        [Fact]
        public void Delete_RemovesTheAccountWithItsLicenceAndLockRows()
        {
            Guid id = this.Save(account =>
            {
                account.AddLicense(new License(null, 1, ClientApplicationType.Monitor));
                account.LockLicense(ClientApplicationType.Monitor, "user", "User");
            });
            this.Save(account => account.AddLicense(new License(null, 1, ClientApplicationType.Planner)));

            using (var context = TestDatabase.Context(this._File))
            {
                var repository = new AccountRepository(context);
                repository.Delete(id);
                repository.SaveChanges();
            }

            using (var context = TestDatabase.Context(this._File))
            {
                // Only the other account and its Planner licence remain, and no lock rows, so the
                // deleted account's licence and lock went with it.
                Assert.Equal(1, context.Accounts.Count());
                Assert.Equal(1, context.Licenses.Count());
                Assert.Equal(0, context.LockStates.Count());
            }
        }

        [Fact]
        public void AddLicense_AndDeleteLicense_AreSaved()
        {
            // A fixed expiry far ahead keeps the Designer licence unexpired and gives an exact
            // value to compare after the round trip.
            DateTimeOffset expiry = new DateTimeOffset(2100, 1, 2, 3, 4, 5, TimeSpan.Zero);
            Guid id = this.Save(account =>
            {
                account.AddLicense(new License(expiry, 3, ClientApplicationType.Designer));
                account.AddLicense(new License(null, 1, ClientApplicationType.Monitor));
            });

            int deleted;
            using (var context = TestDatabase.Context(this._File))
            {
                var repository = new AccountRepository(context);
                Account account = repository.Get(id);
                Assert.Equal(2, account.LicensesCount);
                // UserLimit 3 singles out the Designer licence, the only one with that limit.
                License designer = context.Licenses.Single(l => l.UserLimit == 3);
                Assert.Equal(ClientApplicationType.Designer, designer.ClientApplicationType);
                Assert.Equal(expiry, designer.ExpirationDateTimeOffset);
                // Which licence is deleted does not matter: the checks below use only its id and
                // the counts.
                deleted = account.LicenseIds.First();
                account.DeleteLicense(deleted);
                repository.SaveChanges();
            }

            using (var context = TestDatabase.Context(this._File))
            {
                Account account = new AccountRepository(context).Get(id);
                Assert.Equal(1, account.LicensesCount);
                Assert.DoesNotContain(deleted, account.LicenseIds);
                Assert.Equal(1, context.Licenses.Count());
            }
        }

        [Fact]
        public void LockLicense_IsSavedAndCountedByTheNextContext()
        {
            Guid id = this.Save(account =>
            {
                account.AddLicense(new License(null, 1, ClientApplicationType.Monitor));
                account.LockLicense(ClientApplicationType.Monitor, "first", "First");
            });

            using (var context = TestDatabase.Context(this._File))
            {
                var repository = new AccountRepository(context);
                Account account = repository.Get(id);
                // The one Monitor seat is held by the saved lock of "first", read back in this new
                // context, so "second" is refused while "first" may lock again.
                Assert.Throws<NoLicenseAvailableException>(() => account.LockLicense(ClientApplicationType.Monitor, "second", "Second"));
                account.LockLicense(ClientApplicationType.Monitor, "first", "First");
                repository.SaveChanges();
            }

            using (var context = TestDatabase.Context(this._File))
            {
                // Renewing left one lock row, still owned by first.
                Assert.Equal("first", context.LockStates.Single().ClientUserId);
            }
        }

        [Fact]
        public void ReleaseLicense_DeletesTheLockRow()
        {
            Guid id = this.Save(account =>
            {
                account.AddLicense(new License(null, 2, ClientApplicationType.Monitor));
                account.LockLicense(ClientApplicationType.Monitor, "first", "First");
                account.LockLicense(ClientApplicationType.Monitor, "second", "Second");
            });

            using (var context = TestDatabase.Context(this._File))
            {
                var repository = new AccountRepository(context);
                repository.Get(id).ReleaseLicense(ClientApplicationType.Monitor, "first");
                repository.SaveChanges();
            }

            using (var context = TestDatabase.Context(this._File))
            {
                // The two-seat licence had both seats held; releasing "first" leaves exactly
                // second's row, so release removes the row.
                Assert.Equal("second", context.LockStates.Single().ClientUserId);
            }
        }

        /// <summary>
        /// Creates an account, lets the step change it and saves it, in a context of its own.
        /// </summary>
        private Guid Save(Action<Account> step)
        {
            using (var context = TestDatabase.Context(this._File))
            {
                var repository = new AccountRepository(context);
                // Create(null) gives the default lock duration; the step runs before the save, so
                // its licences and locks are saved with the account.
                Account account = repository.Create(null);
                step(account);
                repository.SaveChanges();
                // ExternalId is read after SaveChanges and returned for later contexts to look up.
                return account.ExternalId;
            }
        }
    }
}
