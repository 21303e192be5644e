/*
 * Plain data holders that map one item key to a list of insurance item keys, gathered in a
 * container object.
 */
namespace sytevel.Components.Preislistendienst.bl.CSVImport.Model
{
    using System.Collections.Generic;

    public class InsuranceItemKeyMapping
    {
        public string Itemkey { get; set; }

        public List<string> InsuranceItemkeys { get; set; }
    }

    public class InsuranceItemKeyMappingFile
    {
        public List<InsuranceItemKeyMapping> Mappings { get; set; }

        public InsuranceItemKeyMappingFile()
        {
            // The list starts empty rather than null.
            Mappings = new List<InsuranceItemKeyMapping>();
        }
    }
}
