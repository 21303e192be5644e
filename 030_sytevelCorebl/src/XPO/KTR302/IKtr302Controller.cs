/*
 * Declares the lookups a KTR302 controller offers: a delivery address block, delivery institution
 * and recipient e-mail for an institution number, insurance and paymaster numbers, a verification
 * by Bundesland, Abrechnungscode and KV_Bezirk, and a run of an index script.
 */
using sytevel.Core.bl.XPO.KTR302.Model.Enumerations;
using sytevel.Core.bl.XPO.KTR302.COM;
using DevExpress.Xpo.DB;

namespace sytevel.Core.bl.XPO.KTR302
{
    public interface IKtr302Controller
    {
        string GetDeliveryAddressBlock(string institutionNo, bool throwOnError = true);
        bool CheckInstitutionNo(string institutionNo, string paymasterInstitutionNo);

        string GetDeliveryInstitutionNo(string institutionNo, Bundesland bundesland, Abrechnungscode abrechnungscode, KV_Bezirk kvbezirk);
        bool GetInsuranceByInstitutionNo(string institutionNo, out string paymasterkInstitutionNo, out string insuranceName);

        bool VerifyKTR302(Bundesland bundesland, Abrechnungscode abrechnungscode, KV_Bezirk kvbezirk);


        IDeliveryInstitution GetDeliveryInstitution(string institutionNo);
        string GetRecipientEMail(string institutionNo);

        void RunIndexScript();
    }
}
