namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Models
{
    using System;

    /// <summary>
    /// One user's hold on a seat of a license; its age decides when it lapses.
    /// </summary>
    public class Lock
    {
        /// <summary>
        /// Protected constructor for entity framework.
        /// </summary>
        protected Lock()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="clientUserId">User id from the incoming user.</param>
        /// <param name="clientDescription">Description from the user e.g. username.</param>
        public Lock(string clientUserId, string clientDescription)
        {
            if (string.IsNullOrEmpty(clientDescription))
            {
                throw new ArgumentException("Value cannot be null or empty.", "clientDescription");
            }

            if (string.IsNullOrEmpty(clientUserId))
            {
                throw new ArgumentException("Value cannot be null or empty.", "clientUserId");
            }

            this.ClientUserId = clientUserId;
            this.ClientDescription = clientDescription;
            // The lock time starts at creation; UpdateLockDate resets it on renewal.
            this.LockDateTimeOffset = DateTimeOffset.UtcNow;
        }

        public int Id { get; private set; }

        /// <summary>
        /// Date and time, when the license was locked in UTC.
        /// </summary>
        public DateTime LockDateTime { get; private set; }

        /// <summary>
        /// Date and time, when the license was locked in UTC with offset.
        /// </summary>
        public DateTimeOffset LockDateTimeOffset
        {
            get
            {
                // The stored value is treated as UTC whatever its Kind, so the offset is always
                // zero.
                return new DateTimeOffset(TimeZoneInfo.ConvertTimeFromUtc(this.LockDateTime, TimeZoneInfo.Utc));
            }

            set
            {
                this.LockDateTime = value.UtcDateTime;
            }
        }

        /// <summary>
        /// User id from the incoming user.
        /// </summary>
        public string ClientUserId { get; private set; }

        /// <summary>
        /// Description from the user e.g. username.
        /// </summary>
        public string ClientDescription { get; private set; }

        protected internal virtual License License { get; private set; }

        public int LicenseId { get; private set; }

        public void UpdateLockDate()
        {
            // DateTime.UtcNow converts implicitly to DateTimeOffset with zero offset, so the
            // stored UTC value is unchanged.
            this.LockDateTimeOffset = DateTime.UtcNow;
        }
    }
}
