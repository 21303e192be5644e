/*
 * Builds file-type strings from the member names of six extension enums, each name used as an
 * extension exactly as written. GetFileTypesString produces a file dialog filter of description
 * and pattern parts separated by pipes: first a combined entry over all enums with duplicates
 * removed through MergeList, then one entry per enum. GetAllowedFileTypes produces a plain list of
 * dotted extensions, which UploadTask searches for whole-token matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sytevel.Common.Dateitransfer.Model.FileTypes
{
    public static class FileTypeHelper
    {
        /// <summary>
        /// With hypothetical members the result reads Alle gültigen Dateitypen|*.PDF;*.PNG|Sonstige
        /// Dokumente(*.PDF)|*.PDF and so on. This gives fourteen pipe-separated parts as long as no
        /// enum is empty.
        /// </summary>
        public static string GetFileTypesString()
        {
            string fileTypes = string.Empty;
            try
            {
                fileTypes = GetAllFileTypesSring();
                fileTypes += "|";
                fileTypes += GetFileTypeStringFromEnum("Sonstige Dokumente", typeof(Miscellaneous));
                fileTypes += "|";
                fileTypes += GetFileTypeStringFromEnum("Open Office Dateien", typeof(OpenOffice));
                fileTypes += "|";
                fileTypes += GetFileTypeStringFromEnum("Microsoft Office Dateien", typeof(MicrosoftOffice));
                fileTypes += "|";
                fileTypes += GetFileTypeStringFromEnum("Bilddateien", typeof(Image));
                fileTypes += "|";
                fileTypes += GetFileTypeStringFromEnum("Audiodateien", typeof(Audio));
                fileTypes += "|";
                fileTypes += GetFileTypeStringFromEnum("Videodateien", typeof(Video));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileTypes;
        }

        /// <summary>
        /// Duplicates across enums are not removed here, and the order follows the calls below. The
        /// result has no leading semicolon but ends with one, for example .PDF;.PNG;.PDF;.
        /// </summary>
        public static string GetAllowedFileTypes()
        {
            string fileTypes = string.Empty;
            try
            {
                fileTypes = GetAllowedFileTypesFromEnum(typeof(Miscellaneous));
                fileTypes += GetAllowedFileTypesFromEnum(typeof(OpenOffice));
                fileTypes += GetAllowedFileTypesFromEnum(typeof(MicrosoftOffice));
                fileTypes += GetAllowedFileTypesFromEnum(typeof(Image));
                fileTypes += GetAllowedFileTypesFromEnum(typeof(Audio));
                fileTypes += GetAllowedFileTypesFromEnum(typeof(Video));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileTypes;
        }




        /// <summary>
        /// erstellt einen FilebrowserString-Teil mit allen aufgelisteten Dateityen aller angegebenen Typen
        /// Beispiel: *.PNG;*.JPEG;*.JPG;*.TXT;*.MP3;*.MP4;*.MPG;*.MPEG;*.DOC;*.DOCX;*.XLS;*.XLSX;*.GIF;*.WMA;*.WMV;*.PDF;*.ODT;*.ODS;*.BMP;*.RTF
        /// </summary>
        private static string GetAllFileTypesSring()
        {
            string fileTypes = string.Empty;
            try
            {
                fileTypes = fileTypes + "Alle gültigen Dateitypen" + "|";
                List<string> liste1 = new List<string>();
                List<string> liste2 = new List<string>();
                liste2 = Enum.GetNames(typeof(Miscellaneous)).ToList();
                // MergeList adds into and returns its first argument, so liste3 through liste are
                // all the same list object that started as liste1; only liste2 is replaced on each
                // step.
                List<string> liste3 = MergeList<string>(liste1, liste2);
                liste2 = Enum.GetNames(typeof(OpenOffice)).ToList();
                List<string> liste4 = MergeList<string>(liste3, liste2);
                liste2 = Enum.GetNames(typeof(MicrosoftOffice)).ToList();
                List<string> liste5 = MergeList<string>(liste4, liste2);
                liste2 = Enum.GetNames(typeof(Image)).ToList();
                List<string> liste6 = MergeList<string>(liste5, liste2);
                liste2 = Enum.GetNames(typeof(Audio)).ToList();
                List<string> liste7 = MergeList<string>(liste6, liste2);
                liste2 = Enum.GetNames(typeof(Video)).ToList();
                List<string> liste = MergeList<string>(liste7, liste2);
                foreach (string endung in liste)
                {
                    fileTypes = fileTypes + "*." + endung + ";";
                }
                // Drops the last semicolon; if every enum were empty, this would instead remove
                // the pipe after the header text.
                fileTypes = fileTypes.Substring(0, fileTypes.Length - 1);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileTypes;
        }


        /// <summary>
        /// performs a Union Distinct, so that list2 is "merged" into List1, dropping all Duplicates
        /// </summary>
        private static List<T> MergeList<T>(List<T> list1, List<T> list2)
        {
            try
            {
                // Each item of list2 is appended unless an equal item is already present, keeping
                // first-seen order. Duplicates already inside list1 stay. Equality is the default
                // for T, so for strings PDF and Pdf would both be kept.
                foreach(T item in list2)
                {
                    if(!list1.Contains(item))
                    {
                        list1.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return list1;
        }

        /// <summary>
        /// erstellt einen Teil mit allen aufgelisteten Dateityen des übergebenen Typen
        /// Beispiel: .PNG;.BMP;.JPEG;.JPG;.GIF;
        /// </summary>
        private static string GetAllowedFileTypesFromEnum(Type enumType)
        {
            string fileTypes = string.Empty;
            try
            {
                string[] typeNames = Enum.GetNames(enumType);
                foreach (string typeName in typeNames)
                {
                    // A semicolon follows every entry, including the last, so a caller can match
                    // ;.ext; as a whole token; for example, PNG and GIF give .PNG;.GIF;.
                    fileTypes = fileTypes + "." + typeName + ";";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileTypes;
        }

        /// <summary>
        /// erstellt einen FilebrowserString-Teil mit allen aufgelisteten Dateityen des übergebenen Typen
        /// Beispiel: Bilddateien(*.PNG;*.BMP;*.JPEG;*.JPG;*.GIF)|*.PNG;*.BMP;*.JPEG;*.JPG;*.GIF
        /// </summary>
        private static string GetFileTypeStringFromEnum(string typeName, Type enumType)
        {
            string fileTypes = string.Empty;
            try
            {
                string[] typeNames = Enum.GetNames(enumType);
                // Trace for Bilddateien with members PNG and GIF: Bilddateien(*.PNG;*.GIF; loses
                // its last semicolon and gets )| appended. Then *.PNG;*.GIF; is added and trimmed,
                // giving Bilddateien(*.PNG;*.GIF)|*.PNG;*.GIF.
                fileTypes = typeName + "(";
                foreach (string name in typeNames)
                {
                    fileTypes = fileTypes + "*." + name + ";";
                }
                // For an enum with no members, the two trims remove the opening parenthesis and
                // the pipe, leaving the description followed by a closing parenthesis.
                fileTypes = fileTypes.Substring(0, fileTypes.Length - 1);
                fileTypes = fileTypes + ")" + "|";
                foreach (string name in typeNames)
                {
                    fileTypes = fileTypes + "*." + name + ";";
                }
                fileTypes = fileTypes.Substring(0, fileTypes.Length - 1);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileTypes;
        }




    }
}
