namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Models
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Exceptions;

    /// <summary>
    /// A license grants up to UserLimit concurrent locks for one client application type until its
    /// optional expiry.
    /// </summary>
    [DebuggerDisplay("UserLimit: {UserLimit}, ExpirationDate:{ExpirationDateTimeOffset}")]
    public class License
    {
        private ICollection<Lock> _LockStates;

        /// <summary>
        /// Constructor for entity framework.
        /// </summary>
        public License()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="expirationDate">Expiration date of the license, NULL for no expiration.</param>
        /// <param name="userLimit">Maximum locks.</param>
        /// <param name="clientApplicationType">Monitor or Modeller license.</param>
        public License(DateTimeOffset? expirationDate, int userLimit, ClientApplicationType clientApplicationType)
        {
            // A limit of zero or less is rejected, since no user could ever lock the license.
            if (userLimit <= 0)
            {
                throw new ArgumentException("userLimit needs to be > 0.");
            }

            if (clientApplicationType == null)
            {
                throw new ArgumentException("clientApplicationType must not be empty.");
            }

            this.ExpirationDateTimeOffset = expirationDate;
            this.UserLimit = userLimit;
            this.ClientApplicationType = clientApplicationType;
        }

        public int Id { get; private set; }

        /// <summary>
        /// Signature of the license.
        /// </summary>
        public string Signature { get; private set; }

        protected internal virtual Account Account { get; private set; }

        public int AccountId { get; private set; }

        /// <summary>
        /// Expiration date of the license in UTC. NULL for no expiration.
        /// </summary>
        public DateTime? ExpirationDateTime { get; private set; }

        /// <summary>
        /// Expiration date of the license in UTC with offset. NULL for no expiration.
        /// </summary>
        public DateTimeOffset? ExpirationDateTimeOffset
        {
            get
            {
                if (!this.ExpirationDateTime.HasValue)
                {
                    return null;
                }

                // The stored value is UTC, so the resulting offset is zero when the value's Kind
                // is Utc.
                return new DateTimeOffset(this.ExpirationDateTime.Value);
            }

            private set
            {
                if (!value.HasValue)
                {
                    this.ExpirationDateTime = null;

                    return;
                }

                // Stored as UTC DateTime; the original offset is lost, only the instant is kept.
                this.ExpirationDateTime = value.Value.UtcDateTime;
            }
        }

        /// <summary>
        /// Returns, whether license is expired or not.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                if (this.ExpirationDateTimeOffset.HasValue)
                {
                    // Expired once the expiry instant is strictly before now; a null expiry never
                    // expires.
                    return this.ExpirationDateTimeOffset.Value.CompareTo(DateTimeOffset.UtcNow) < 0;
                }

                return false;
            }
        }

        /// <summary>
        /// Maximum allowed locks for this license.
        /// </summary>
        public int UserLimit { get; private set; }

        public ClientApplicationType ClientApplicationType { get; private set; }

        protected internal virtual ICollection<Lock> LocksInternal
        {
            get
            {
                return this._LockStates ?? (this._LockStates = new List<Lock>());
            }

            private set
            {
                this._LockStates = value;
            }
        }

        /// <summary>
        /// Lock the license.
        /// </summary>
        /// <param name="clientUserId">User id from the incoming user.</param>
        /// <param name="clientDescription">Description from the user e.g. username.</param>
        /// <param name="lockDuration">Maximum lock duration of the given license.</param>
        public void Lock(string clientUserId, string clientDescription, TimeSpan lockDuration)
        {
            // Stale locks are pruned first so their seats can be reused and a lapsed lock of this
            // user is re-created instead of renewed.
            this.ReleaseExpired(lockDuration);

            // A user already holding a lock skips the capacity check, so renewing works even when
            // the license is full.
            if (!this.HasClientAlreadyLockedALicense(clientUserId))
            {
                if (this.GetNumberOfAvailable(lockDuration) == 0)
                {
                    throw new NoLicenseAvailableException("All licenses already in use.");
                }
            }

            Lock result = this.GetLockStateForUser(clientUserId);
            if (result != null)
            {
                result.UpdateLockDate();
            }
            else
            {
                // Lock throws ArgumentException if the user id or description is null or empty.
                this.LocksInternal.Add(new Lock(clientUserId, clientDescription));
            }
        }

        /// <summary>
        /// Release the license.
        /// </summary>
        /// <param name="clientUserId">User id from the incoming user.</param>
        public void Release(string clientUserId)
        {
            // Checked first so an unknown user gets NotFoundException rather than a silent no-op.
            if (!this.HasClientAlreadyLockedALicense(clientUserId))
            {
                throw new NotFoundException("License for user " + clientUserId + " can not be released as no license is reserved.");
            }

            Lock result = this.GetLockStateForUser(clientUserId);
            this.LocksInternal.Remove(result);
        }

        private void ReleaseExpired(TimeSpan lockDuration)
        {
            foreach (Lock l in this.GetExpiredLocks(lockDuration).ToList())
            {
                this.LocksInternal.Remove(l);
            }
        }

        /// <summary>
        /// Check if client user has already entitled a license.
        /// </summary>
        /// <param name="clientUserId">User id to be compared with the clients.</param>
        /// <returns>Whether client user has already locked a license.</returns>
        public bool HasClientAlreadyLockedALicense(string clientUserId)
        {
            Lock lockModel = this.GetLockStateForUser(clientUserId);

            return lockModel != null;
        }

        /// <summary>
        /// Get lock state for the user.
        /// </summary>
        /// <param name="clientUserId">User id to be found from the clients.</param>
        /// <returns>Client user.</returns>
        public Lock GetLockStateForUser(string clientUserId)
        {
            // ClientUserId.Equals is ordinal and case-sensitive; a null clientUserId just finds
            // nothing.
            return this.LocksInternal.FirstOrDefault(p => p.ClientUserId.Equals(clientUserId));
        }

        /// <summary>
        /// Get number of available licenses.
        /// </summary>
        /// <param name="lockDuration">Maximum lock duration of the given license.</param>
        /// <returns>Number of available/unoccupied licenses.</returns>
        public int GetNumberOfAvailable(TimeSpan lockDuration)
        {
            // An expired license offers no seats regardless of current locks.
            if (this.IsExpired)
            {
                return 0;
            }

            // Example: limit 5, 4 locks of which 1 is stale gives 5 - (4 - 1) = 2 free seats.
            return this.UserLimit - this.GetNumberOfLocks(lockDuration);
        }

        /// <summary>
        /// Get number of occupied licenses.
        /// </summary>
        /// <param name="lockDuration">Maximum lock duration of the given license.</param>
        /// <returns>Number of occupied licenses.</returns>
        public int GetNumberOfLocks(TimeSpan lockDuration)
        {
            // Stale locks are not counted as occupied even before ReleaseExpired removes them.
            return this.LocksInternal.Count - this.CountExpiredLocks(lockDuration);
        }

        /// <summary>
        /// Get expired locks.
        /// </summary>
        /// <param name="lockDuration">Maximum lock duration of the given license.</param>
        /// <returns>Locks which are expired when compared with the given duration.</returns>
        public IEnumerable<Lock> GetExpiredLocks(TimeSpan lockDuration)
        {
            // A lock is stale when lock time plus duration is before now. Example: locked 10:00
            // with 30 minutes is stale from just after 10:30.
            return this.LocksInternal.Where(l => new DateTimeOffset(l.LockDateTimeOffset.UtcDateTime).AddMinutes(lockDuration.TotalMinutes).CompareTo(DateTimeOffset.UtcNow) < 0);
        }

        /// <summary>
        /// Get number of expired locks.
        /// </summary>
        /// <param name="lockDuration">Maximum lock duration of the given license.</param>
        /// <returns>Number of locks which are expired when compared with the given duration.</returns>
        public int CountExpiredLocks(TimeSpan lockDuration)
        {
            return this.GetExpiredLocks(lockDuration).Count();
        }
    }
}
