/*
 * Exercises the seat rules on Account, License and lock states in memory, with no database. The
 * tests cover which licence a lock lands on, renewal by the same user, and refusals for full,
 * expired or missing licences. They also cover locks older than the account's lock duration,
 * release, and name lookup of client application types. Each test builds its own account and
 * licences, so none depends on another.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Tests
{
    using System;
    using System.Threading;
    using Xunit;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Exceptions;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Models;

    /// <summary>
    /// Locking, releasing and client application types in memory, through Account, License and Lock.
    /// </summary>
    public class LicenseRulesTests
    {
        /// <summary>
        /// The lock duration passed to the counting methods in tests whose account is built with
        /// new Account().
        /// </summary>
        private static readonly TimeSpan Duration = Account.DefaultLockDuration;

        [Fact]
        public void LockLicense_TakesAFreeSeatOfTheAskedType()
        {
            var account = new Account();
            var designer = new License(null, 1, ClientApplicationType.Designer);
            var fullMonitor = new License(null, 1, ClientApplicationType.Monitor);
            var freeMonitor = new License(null, 1, ClientApplicationType.Monitor);
            account.AddLicense(designer);
            account.AddLicense(fullMonitor);
            account.AddLicense(freeMonitor);
            // For second to land on freeMonitor, first must have taken fullMonitor, the Monitor
            // licence added earlier; the Designer licence keeps its one seat free.
            account.LockLicense(ClientApplicationType.Monitor, "first", "First");

            account.LockLicense(ClientApplicationType.Monitor, "second", "Second");

            Assert.True(freeMonitor.HasClientAlreadyLockedALicense("second"));
            Assert.Equal(1, designer.GetNumberOfAvailable(Duration));
        }

        [Fact]
        public void LockLicense_SameUserRenewsInsteadOfTakingASecondSeat()
        {
            var account = new Account();
            var license = new License(null, 2, ClientApplicationType.Monitor);
            account.AddLicense(license);
            account.LockLicense(ClientApplicationType.Monitor, "user", "User");
            DateTime first = license.GetLockStateForUser("user").LockDateTime;
            // Sleeping makes the renewed lock time measurably later than the first.
            Thread.Sleep(20);

            account.LockLicense(ClientApplicationType.Monitor, "user", "User");

            // Renewal keeps the count at one of two seats.
            Assert.Equal(1, license.GetNumberOfLocks(Duration));
            Assert.True(license.GetLockStateForUser("user").LockDateTime > first);
        }

        [Fact]
        public void LockLicense_WithoutAFreeSeat_ThrowsNoLicenseAvailable()
        {
            var account = new Account();
            account.AddLicense(new License(null, 1, ClientApplicationType.Monitor));
            // Expired a day ago, this licence refuses every lock even with five seats.
            account.AddLicense(new License(DateTimeOffset.UtcNow.AddDays(-1), 5, ClientApplicationType.Designer));
            account.LockLicense(ClientApplicationType.Monitor, "first", "First");

            Assert.Throws<NoLicenseAvailableException>(() => account.LockLicense(ClientApplicationType.Monitor, "second", "Second"));
            Assert.Throws<NoLicenseAvailableException>(() => account.LockLicense(ClientApplicationType.Designer, "first", "First"));
            // With no Planner licence at all the same exception is expected, not
            // NotFoundException.
            Assert.Throws<NoLicenseAvailableException>(() => account.LockLicense(ClientApplicationType.Planner, "first", "First"));
        }

        [Fact]
        public void LockLicense_StaleLockIsNotCountedAndItsSeatIsTakenAgain()
        {
            // A 50 ms lock duration against a 100 ms sleep makes the first lock stale: it no
            // longer counts, the seat shows as free and second takes it, leaving first without a
            // lock.
            var account = new Account(TimeSpan.FromMilliseconds(50));
            var license = new License(null, 1, ClientApplicationType.Monitor);
            account.AddLicense(license);
            account.LockLicense(ClientApplicationType.Monitor, "first", "First");
            Thread.Sleep(100);

            Assert.Equal(1, license.GetNumberOfAvailable(account.LockDuration));
            account.LockLicense(ClientApplicationType.Monitor, "second", "Second");

            Assert.False(license.HasClientAlreadyLockedALicense("first"));
            Assert.True(license.HasClientAlreadyLockedALicense("second"));
        }

        [Fact]
        public void ReleaseLicense_FreesTheSeat_AndAUserHoldingNoneGetsNotFound()
        {
            var account = new Account();
            var license = new License(null, 1, ClientApplicationType.Monitor);
            account.AddLicense(license);
            account.LockLicense(ClientApplicationType.Monitor, "first", "First");

            account.ReleaseLicense(ClientApplicationType.Monitor, "first");

            Assert.Equal(1, license.GetNumberOfAvailable(Duration));
            // Releasing a lock the user no longer holds throws NotFoundException.
            Assert.Throws<NotFoundException>(() => account.ReleaseLicense(ClientApplicationType.Monitor, "first"));
        }

        [Fact]
        public void FromString_GivesTheStaticInstances_AndRejectsUnknownNames()
        {
            Assert.Same(ClientApplicationType.Monitor, ClientApplicationType.FromString("Monitor"));
            Assert.Same(ClientApplicationType.Designer, ClientApplicationType.FromString("Designer"));
            Assert.Same(ClientApplicationType.Planner, ClientApplicationType.FromString("Planner"));
            // Lower-case "monitor" is rejected, so names match case-sensitively.
            Assert.Throws<ArgumentOutOfRangeException>(() => ClientApplicationType.FromString("monitor"));
        }
    }
}
