/*
 * Builds a readable diagnosis text from a prescription's ICD codes. Each code is stripped of
 * punctuation, and trailing pairs that end in a suffix letter are cut off. The rest is looked up
 * as ClassificationICD.UserKey: a match gives the catalogue text followed by the original code in
 * parentheses, and no match gives the original code alone. The parts are joined with spaces, and
 * at the end commas, "=" and brackets are removed.
 */
using DevExpress.Xpo;

using System;
using System.Linq;

using sytevel.Service.SYREVAN.Abstractions;

using sytevel.Common.Extensions;
using sytevel.Common.Logging;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Core.Xpo.Service;

using sytevel.Core.bl.XPO.TZalravia.PF;

namespace sytevel.Service.SYREVAN.Extensions
{
    public static class ISupportICDExtensions
    {
        /// <summary>
        /// Only the last character is tested against this set, but each match removes the last two
        /// characters.
        /// </summary>
        private const string ICD_NEXT_TO_LAST_AND_LAST_CHAR = "RLBVGAZ";

        public static string GetDiagnoseByICD10(this ISupportICD verordnung)
        {
            String result = String.Empty;
            foreach (String tmpICD in verordnung.GetICDCodes())
            {
                // For example, "M54.5G" becomes "M545G". Because "G" is in the set, the last two
                // characters are cut, leaving "M54", and the loop stops at "4".
                String icdNormalized = tmpICD
                    .ReplaceAll(new String[] { ".", "-", "!", "*", "[", "]" },
                        new String[] { String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty },
                        StringComparison.OrdinalIgnoreCase);
                // Repeats while the code still ends in one of these characters, so several
                // trailing pairs can be removed; the loop stops once fewer than two characters
                // remain.
                while (icdNormalized.Length >= 2 && ICD_NEXT_TO_LAST_AND_LAST_CHAR.Contains(icdNormalized.Right(1), StringComparison.OrdinalIgnoreCase))
                {
                    icdNormalized = icdNormalized.Substring(0, icdNormalized.Length - 2);
                }
                if (!String.IsNullOrEmpty(icdNormalized))
                {
                    // A separate unit of work is opened for each code looked up.
                    using (XPUnitOfWork uow = new XPUnitOfWork(verordnung.GetDataLayer()))
                    {
                        ClassificationICD icd = uow.Query<ClassificationICD>().FirstOrDefault(i => i.UserKey == icdNormalized);
                        if (icd != null)
                        {
                            if (!String.IsNullOrEmpty(result))
                            {
                                result += " ";
                            }
                            String body = icd.Body;
                            // For a body such as "Rückenschmerzen (M54)", the index is 16.
                            // Substring(0, 15) then drops both the "(M54)" part and the space in
                            // front of it.
                            Int32 index = body.IndexOf("(" + icd.UserKey + ")");
                            if (index > 0)
                            {
                                body = body.Substring(0, index - 1);
                            }
                            result += body + "(" + tmpICD + ")";
                            // Skips the fallback below, which appends the bare code when no
                            // catalogue entry was found.
                            continue;
                        }
                    }
                }
                if (!String.IsNullOrEmpty(result))
                {
                    result += " ";
                }
                result += tmpICD;
            }
            if (!String.IsNullOrEmpty(result))
            {
                // The cleanup runs over the whole joined text, so it also removes brackets from
                // the original codes and commas from the catalogue texts.
                result = result.ReplaceAll(new String[] { ",", "=", "[", "]" },
                    new String[] { String.Empty, String.Empty, String.Empty, String.Empty }, StringComparison.OrdinalIgnoreCase);
            }
            return result;
        }
    }
}
