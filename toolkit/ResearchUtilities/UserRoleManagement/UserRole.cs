/*
 * A role identified by a slug and a display name. It has value equality and hashing over both
 * fields, so roles compare by content.
 */
namespace ResearchUtilities.UserRoleManagement
{
    public struct UserRole
    {
        public UserRole(string slug, string name)
        {
            Slug = slug;
            Name = name;
        }

        public static bool operator ==(UserRole userRole1, UserRole userRole2) => userRole1.Equals(userRole2);
        public static bool operator !=(UserRole userRole1, UserRole userRole2) => !userRole1.Equals(userRole2);


        public string Slug { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Anything that is not a UserRole, including null, is unequal. Two default instances, with
        /// both strings null, are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is UserRole o)
                return Name == o.Name && Slug == o.Slug;
            else
                return false;
        }

        public override int GetHashCode()
        {
            return (Slug, Name).GetHashCode();
        }
    }
}
