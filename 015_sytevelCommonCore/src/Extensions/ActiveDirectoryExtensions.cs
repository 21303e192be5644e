using sytevel.Common.Core.Collections;
using System.DirectoryServices.AccountManagement;

namespace sytevel.Common.Core.Extensions
{
    public static class ActiveDirectoryExtensions
    {
        /// <summary>
        /// Collects the groups of the principal. With recursive set, it also collects each group's
        /// own groups, depth first. A group reached by two paths appears twice, because nothing
        /// removes duplicates. The caller owns the returned list and must dispose it.
        /// </summary>
        public static DisposableList<Principal> GetGroups(this Principal principal, bool recursive)
        {
            DisposableList<Principal> groups = new DisposableList<Principal>();

            try
            {
                using (PrincipalSearchResult<Principal> searchResults = principal.GetGroups())
                {
                    foreach (Principal p in searchResults)
                    {
                        groups.Add(p);

                        if (recursive)
                        {
                            // The child list's items are moved into this list and the child list
                            // itself is not disposed here.
                            DisposableList<Principal> childGroups = p.GetGroups(true);
                            groups.AddRange(childGroups);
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
