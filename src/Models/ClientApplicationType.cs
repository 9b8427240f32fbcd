using System;

namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Models
{
    /// <summary>
    /// Representation of client application type.
    /// </summary>
    public class ClientApplicationType
    {
        /// <summary>
        /// These are the only instances code can create, since both constructors are private;
        /// FromString maps names back to them.
        /// </summary>
        public static ClientApplicationType Monitor = new ClientApplicationType("Monitor");

        public static ClientApplicationType Designer = new ClientApplicationType("Designer");

        public static ClientApplicationType Planner = new ClientApplicationType("Planner");

        /// <summary>
        /// Display name of client application type.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Parameterless constructor left for Entity Framework.
        /// </summary>
        private ClientApplicationType()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of client application type.</param>
        private ClientApplicationType(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Converts a string into a client application type.
        /// </summary>
        /// <param name="id">The name of the type.</param>
        /// <returns>The resulting client application type.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the given name does not exist.</exception>
        public static ClientApplicationType FromString(string id)
        {
            if (id == Monitor.Name)
            {
                return Monitor;
            }

            if (id == Designer.Name)
            {
                return Designer;
            }

            if (id == Planner.Name)
            {
                return Planner;
            }

            // Comparison is exact and case-sensitive; a null id also ends here.
            throw new ArgumentOutOfRangeException("Unknown client type: " + id);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.Name;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Equality by Name only, so separately loaded instances with the same name compare
            // equal; GetHashCode agrees.
            if (obj is ClientApplicationType other)
            {
                return this.Name.Equals(other.Name);
            }

            return false;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }
    }
}
