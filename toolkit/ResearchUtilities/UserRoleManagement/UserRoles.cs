/*
 * The three fixed roles, with a lookup from slug to role.
 */
using System.Collections.Generic;

namespace ResearchUtilities.UserRoleManagement
{
    public static class UserRoles
    {
        public static UserRole Player1 { get; } = new UserRole("player-1", "Player 1");
        public static UserRole Player2 { get; } = new UserRole("player-2", "Player 2");
        public static UserRole Analyst { get; } = new UserRole("analyst", "Analyst");

        /// <summary>
        /// Static initializers run in textual order, so the roles above exist before this map reads
        /// their slugs. A repeated slug would make Add throw during type initialization.
        /// </summary>
        public static Dictionary<string, UserRole> AllRoles { get; } = new Dictionary<string, UserRole> {
            { Player1.Slug, Player1 },
            { Player2.Slug, Player2 },
            { Analyst.Slug, Analyst }
        };
    }
}
