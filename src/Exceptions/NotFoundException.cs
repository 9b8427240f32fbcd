/*
 * Message-only exception with no members beyond its base constructor.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Exceptions
{
    using System;

    public class NotFoundException : Exception
    {
        public NotFoundException(string message)
            : base(message) { }
    }
}
