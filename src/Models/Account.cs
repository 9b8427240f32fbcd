using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Exceptions;

namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Models
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Account owns a set of licenses and one lock duration that applies to every lock taken on
    /// them.
    /// </summary>
    [DebuggerDisplay("External ID: {ExternalId}, Duration:{LockDuration}")]
    public class Account
    {
        /// <summary>
        /// Default duration for locking licenses, the lock will automatically expire after timespan has been elapsed.
        /// </summary>
        public static readonly TimeSpan DefaultLockDuration = TimeSpan.FromMinutes(30);

        private ICollection<License> _Licenses;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Account()
        {
            // Both constructors run this, so every account gets a fresh ExternalId and starts with
            // the 30-minute default.
            LockDuration = DefaultLockDuration;
            ExternalId = Guid.NewGuid();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="lockDuration">When any lock get older than this duration, it will be removed.</param>
        public Account(TimeSpan lockDuration) : this()
        {
            // Zero or negative durations are rejected because every lock would lapse at once.
            if (lockDuration <= TimeSpan.Zero)
            {
                throw new ArgumentException("lockDuration needs to be > 0.");
            }

            this.LockDuration = lockDuration;
        }

        public int InternalId { get; private set; }

        public Guid ExternalId { get; private set; }

        /// <summary>
        /// The duration is stored as ticks, the form persisted in the database; LockDuration
        /// converts both ways.
        /// </summary>
        public long LockDurationTicks { get; private set; }

        /// <summary>
        /// When any lock get older than this duration, it will be removed.
        /// </summary>
        public TimeSpan LockDuration
        {
            get
            {
                return new TimeSpan(this.LockDurationTicks);
            }

            private set
            {
                this.LockDurationTicks = value.Ticks;
            }
        }

        /// <summary>
        /// Database ids of all licenses owned by the account.
        /// </summary>
        public IEnumerable<int> LicenseIds => this.LicensesInternal.Select(l => l.Id);

        /// <summary>
        /// Internal collection of licenses. Only use the property if you are absolutely certain on what you are doing
        /// because there are a lot of business rules implemented that should not be circumvented! Not meant to be udes
        /// by you!
        /// </summary>
        protected internal virtual ICollection<License> LicensesInternal => this._Licenses ?? (this._Licenses = new List<License>());

        /// <summary>
        /// Number of licenses assigned to the account.
        /// </summary>
        public int LicensesCount => this.LicensesInternal.Count;

        /// <summary>
        /// Add new license to the account object.
        /// </summary>
        /// <param name="license">License to be added.</param>
        public void AddLicense(License license)
        {
            // No check for duplicates or for a license belonging to another account.
            this.LicensesInternal.Add(license);
        }

        /// <summary>
        /// Delete a license from the account object.
        /// </summary>
        /// <param name="licenseId">Id of the license to be removed.</param>
        public void DeleteLicense(int licenseId)
        {
            // Single throws InvalidOperationException when no license has this id.
            License toBeRemoved = this.LicensesInternal.Single(l => l.Id == licenseId);

            this.LicensesInternal.Remove(toBeRemoved);
        }

        /// <summary>
        /// Lock license from the account object.
        /// </summary>
        /// <param name="clientType">Monitor or Modeller license.</param>
        /// <param name="clientId">User id from the incoming user.</param>
        /// <param name="clientDescription">Description from the user e.g. username.</param>
        public void LockLicense(ClientApplicationType clientType, string clientId, string clientDescription)
        {
            // Reuses the seat the user already holds for this type, so locking again renews the
            // lock rather than taking a second seat.
            License availableLicense = this.GetAvailableLicense(clientType, clientId);
            availableLicense.Lock(clientId, clientDescription, this.LockDuration);
        }

        /// <summary>
        /// Release the license on the account object.
        /// </summary>
        /// <param name="clientType">Monitor or Modeller license.</param>
        /// <param name="clientId">User id from the incoming user.</param>
        public void ReleaseLicense(ClientApplicationType clientType, string clientId)
        {
            // SingleOrDefault throws if the user holds locks on more than one license of this
            // type.
            License result = this.GetSingleLockedLicense(clientType, clientId);
            if (result == null)
            {
                throw new NotFoundException($"License for client type {clientType} and user {clientId} can not be released as no license is available.");
            }

            result.Release(clientId);
        }

        /// <summary>
        /// Matches by Name through ClientApplicationType.Equals, so an instance loaded from the
        /// database matches the static fields.
        /// </summary>
        private IEnumerable<License> GetLicensesForApplicationType(ClientApplicationType clientApplicationType)
        {
            return this.LicensesInternal.Where(p => p.ClientApplicationType.Equals(clientApplicationType));
        }

        private License GetSingleLockedLicense(ClientApplicationType clientApplicationType, string clientUserId)
        {
            // returns existing resource, if the user has already locked one
            return this.GetLicensesForApplicationType(clientApplicationType).SingleOrDefault(l => l.HasClientAlreadyLockedALicense(clientUserId));
        }

        private License GetAvailableLicense(ClientApplicationType clientApplicationType, string clientUserId)
        {
            // returns only one resource, even if the user has locked more than one
            License result = this.GetSingleLockedLicense(clientApplicationType, clientUserId);

            // A held seat is returned even when the license is now full or expired; License.Lock
            // then just renews the lock date.
            if (result != null)
            {
                return result;
            }

            // returns the first resource with free licenses
            result = this.LicensesInternal.FirstOrDefault(l => (l.ClientApplicationType.Equals(clientApplicationType)) && l.GetNumberOfAvailable(this.LockDuration) > 0);
            // Thrown when no license of this type exists, or all are expired or full.
            if (result == null)
            {
                throw new NoLicenseAvailableException($"No license for client application type {clientApplicationType} available.");
            }

            return result;
        }
    }
}
