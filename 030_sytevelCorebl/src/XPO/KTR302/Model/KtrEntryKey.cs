/*
 * Composite key of five string columns, BLAND, KVBEZIRK, ABRCODE, MEDIUM and IK, with widths 2, 4,
 * 2, 1 and 9.
 */
using DevExpress.Xpo;

namespace sytevel.Core.bl.XPO.KTR302.Model
{
    public struct KtrEntryKey
    {
        [Size(2), Persistent("BLAND")]
        public string Bundesland;

        [Size(4), Persistent("KVBEZIRK")]
        public string KV_Bezirk;

        [Size(2), Persistent("ABRCODE")]
        public string Abrechnungscode;

        [Size(1), Persistent("MEDIUM")]
        public string Medium;

        [Size(9), Persistent("IK")]
        public string IK;
    }
}
