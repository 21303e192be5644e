/*
 * Reads a menu layout made of named sections. GetProgramSections and GetStartupSection yield
 * section names, and those names key the lookups for caption, view, entry list and each entry's
 * caption, image and class name.
 */
using System.Collections.Generic;

namespace sytevel.Common.Core.CloudService.Interfaces
{
    public interface IDirectionCenter
    {
        string GetStartupSection();

        List<string> GetProgramSections();

        string GetSectionCaption(string sectionName);
        int GetSectionView(string sectionName);

        List<string> GetSectionEntries(string sectionName);

        string GetSectionEntryCaption(string sectionName, string entryName);

        int GetSectionEntryImage(string sectionName, string entryName);

        string GetSectionEntryClassName(string sectionName, string entryName);
    }
}
