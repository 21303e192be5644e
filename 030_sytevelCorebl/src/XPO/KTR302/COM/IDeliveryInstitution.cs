/*
 * Read-only view of an institution number, four name lines, street, ZIP and city, implemented by
 * DeliveryInstitution with public setters.
 */
namespace sytevel.Core.bl.XPO.KTR302.COM
{
    public interface IDeliveryInstitution
    {
        string InstitutionNo { get; }
        string Name_1 { get; }
        string Name_2 { get; }
        string Name_3 { get; }
        string Name_4 { get; }
        string Street { get; }
        string ZIP { get; }
        string City { get; }
    }
}
