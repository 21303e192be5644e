/*
 * Collects the groups a directory principal belongs to, optionally following membership up through
 * nested groups, and returns them all in one DisposableList.
 */
using sytevel.Common.Core.Collections;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;

namespace sytevel.Common.Core.Extensions
{
    public static class ActiveDirectoryExtensions
    {
        public static DisposableList<Principal> GetGroups(this Principal principal, bool recursive)
        {
            return GetGroupsCore(principal, recursive, new HashSet<string>());
        }

        /// <summary>
        /// path holds only the SIDs of groups on the current recursion chain, added before
        /// descending and removed afterwards. For example, if G1 is in G2 and G2 is in G1, the list
        /// is G1, G2, G1, and the walk stops because G1 is still in path. Groups without a SID are
        /// always descended into.
        /// </summary>
        private static DisposableList<Principal> GetGroupsCore(Principal principal, bool recursive, HashSet<string> path)
        {
            DisposableList<Principal> groups = new DisposableList<Principal>();

            try
            {
                using (PrincipalSearchResult<Principal> searchResults = principal.GetGroups())
                {
                    foreach (Principal p in searchResults)
                    {
                        groups.Add(p);

                        string sid = p.Sid != null ? p.Sid.Value : null;
                        if (recursive && (sid == null || path.Add(sid)))
                        {
                            DisposableList<Principal> childGroups = GetGroupsCore(p, true, path);
                            groups.AddRange(childGroups);
                            if (sid != null)
                            {
                                path.Remove(sid);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            return groups;
        }
    }
}
