/*
 * Exception that carries only a message and adds no other data.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Exceptions
{
    using System;

    public class NoLicenseAvailableException : Exception
    {
        public NoLicenseAvailableException(string message)
            : base(message) { }
    }
}
