using System.Collections.Generic;

namespace AbroniumData
{
    /// <summary>
    /// The list of teams, with lookups by number and by index.
    /// </summary>
    public class Teams : List<Team>
    {
        public Teams GetActiveTeams()
        {
            Teams active = new Teams();
            foreach (Team team in this)
            {
                if (team.Active)
                    active.Add(team);
            }
            return active;
        }

        /// <summary>
        /// The team with that number, or null.
        /// </summary>
        public Team GetTeam(int teamNr)
        {
            return Find(t => t.TeamNr == teamNr);
        }

        public Team GetTeamA(int teamNr)
        {
            return GetTeam(teamNr);
        }

        /// <summary>
        /// The team with that index, or null.
        /// </summary>
        public Team GetTeambyTeamIndexA(int teamIndex)
        {
            return Find(t => t.TeamIndex == teamIndex);
        }

        /// <summary>
        /// The team after the given one in the list; the last team is followed by the first.
        /// </summary>
        public Team GetNextTeamA(Team team)
        {
            if (Count == 0)
                return null;
            return this[(IndexOf(team) + 1) % Count];
        }
    }
}
