namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;

    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.DatabaseContext;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Exceptions;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Models;

    /// <summary>
    /// Database access layer for accounts.
    /// </summary>
    public class AccountRepository
    {
        private readonly LicensingDbContext _Context;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">Database context to operate on.</param>
        public AccountRepository(LicensingDbContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            this._Context = context;
        }

        /// <summary>
        /// Create a new account for the database.
        /// </summary>
        /// <param name="lockDuration">Set the lock duration for this account. When 'NULL' the default value is used.</param>
        /// <returns>Prepared account object.</returns>
        public Account Create(TimeSpan? lockDuration)
        {
            // Delegates to CreateRange so single and bulk creation share one path; the one-element
            // array makes Single always succeed.
            return this.CreateRange(new[] { lockDuration }).Single();
        }

        /// <summary>
        /// Create new accounts for the database.
        /// </summary>
        /// <param name="lockDurations">Set the lock duration for each account. When 'NULL' the default value is used.</param>
        /// <returns>Prepared accounts objects.</returns>
        public IEnumerable<Account> CreateRange(IEnumerable<TimeSpan?> lockDurations)
        {
            // ToList materializes the accounts once, so the instances handed to AddRange are the
            // same ones returned; a null duration falls back to the parameterless constructor and
            // its default lock duration.
            List<Account> result = lockDurations.Select(duration => duration.HasValue ? new Account(duration.Value) : new Account()).ToList();
            // Only stages the accounts in the context; nothing reaches the database until
            // SaveChanges or SaveChangesAsync is called.
            this._Context.Accounts.AddRange(result);
            return result;
        }

        /// <summary>
        /// Get account from the database.
        /// </summary>
        /// <param name="externalId">Querying property for account from the database and also the identifier for ClientHandler.</param>
        /// <returns>Account queried from the database.</returns>
        public Account Get(Guid externalId)
        {
            // Licenses are loaded eagerly because Account rules such as LockLicense work on
            // LicensesInternal in memory.
            Account result = this._Context.Accounts.Include(p => p.LicensesInternal).SingleOrDefault(p => p.ExternalId == externalId);

            if (result == null)
            {
                throw new NotFoundException("Account does not exist.");
            }

            return result;
        }
        /// <summary>
        /// Get all accounts from the database.
        /// </summary>
        /// <returns>Account queried from the database.</returns>
        public IEnumerable<Account> GetAll()
        {
            // Returns a deferred query; it runs each time it is enumerated and only while the
            // context is alive.
            return this._Context.Accounts.Include(p => p.LicensesInternal);
        }

        /// <summary>
        /// Get single account from the database. If more than one account is in the database an exception is thrown.
        /// </summary>
        /// <returns>Account queried from the database.</returns>
        public Account GetSingle()
        {
            // SingleOrDefault throws InvalidOperationException when more than one account exists,
            // and returns null, turned into NotFoundException below, when there are none.
            Account result = this._Context.Accounts.Include(p => p.LicensesInternal).SingleOrDefault();

            if (result == null)
            {
                throw new NotFoundException("Account does not exist.");
            }

            return result;
        }

        /// <summary>
        /// Delete the account.
        /// </summary>
        /// <param name="externalId">Identification property of the account from the database and also the identifier for ClientHandler.</param>
        public void Delete(Guid externalId)
        {
            // Delegates to DeleteRange so a missing id raises the same NotFoundException.
            this.DeleteRange(new[] { externalId });
        }

        /// <summary>
        /// Delete the account.
        /// </summary>
        /// <param name="externalIds">Identification property of the account from the database and also the identifier for ClientHandler.</param>
        public void DeleteRange(IEnumerable<Guid> externalIds)
        {
            var accounts = new List<Account>();

            // Every id is looked up before anything is removed, so one unknown id throws and no
            // account is marked for deletion. Each id costs one database query.
            foreach (var externalId in externalIds)
            {
                Account result = this._Context.Accounts.FirstOrDefault(p => p.ExternalId.Equals(externalId));

                if (result == null)
                {
                    throw new NotFoundException($"Account with secret {externalId} does not exist. No account was deleted.");
                }

                accounts.Add(result);
            }

            // Removal is only staged; SaveChanges must follow to persist it.
            this._Context.Accounts.RemoveRange(accounts);
        }

        /// <summary>
        /// Persist changes into the database.
        /// </summary>
        public void SaveChanges()
        {
            this._Context.SaveChanges();
        }

        /// <summary>
        /// Persist changes into the database asynchronously.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task<int> SaveChangesAsync()
        {
            return this._Context.SaveChangesAsync();
        }
    }
}
