using System;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using Xunit;

namespace sytevel.Tests.Xpo
{
    // Until 015's entity base classes compile, the XPO stand-in is shown with two small entities.
    public class XpoCustomer : XPLiteObject
    {
        public XpoCustomer(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            identity = Guid.NewGuid().ToString("N");
            base.AfterConstruction();
        }

        private string identity;
        [Key, Size(32)]
        public string Identity { get => identity; private set => SetPropertyValue(nameof(Identity), ref identity, value); }

        private string name;
        public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }

        [Association]
        public XPCollection<XpoOrder> Orders => GetCollection<XpoOrder>();
    }

    public class XpoOrder : XPLiteObject
    {
        public XpoOrder(Session session) : base(session) { }

        public override void AfterConstruction() => identity = Guid.NewGuid().ToString("N");

        private string identity;
        [Key]
        public string Identity { get => identity; private set => SetPropertyValue(nameof(Identity), ref identity, value); }

        private decimal amount;
        public decimal Amount { get => amount; set => SetPropertyValue(nameof(Amount), ref amount, value); }

        private XpoCustomer customer;
        [Association]
        public XpoCustomer Customer { get => customer; set => SetPropertyValue(nameof(Customer), ref customer, value); }
    }

    public class XpoStandInTests
    {
        [Fact]
        public void Units_of_work_share_the_store_of_their_data_layer()
        {
            var layer = new ThreadSafeDataLayer(new ReflectionDictionary(), new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema));
            string key;
            using (var uow = new UnitOfWork(layer))
            {
                var customer = new XpoCustomer(uow) { Name = "Alpha" };
                customer.Orders.Add(new XpoOrder(uow) { Amount = 10m });
                new XpoOrder(uow) { Amount = 20m, Customer = customer };
                Assert.Equal(2, customer.Orders.Count);
                uow.CommitChanges();
                key = customer.Identity;
            }

            using (var uow = new UnitOfWork(layer))
            {
                var customer = uow.GetObjectByKey<XpoCustomer>(key);
                Assert.Equal("Alpha", customer.Name);
                Assert.Equal(new[] { 10m, 20m }, customer.Orders.Select(o => o.Amount).OrderBy(a => a));
                var big = new XPCollection<XpoOrder>(uow, CriteriaOperator.Parse("Customer.Name = ? AND Amount > ?", "Alpha", 15m));
                Assert.Same(customer, big.Single().Customer);
                Assert.Equal(10m, new XPQuery<XpoOrder>(uow).Where(o => o.Customer.Name == "Alpha").Min(o => o.Amount));

                customer.Name = "Beta";
                Assert.True(uow.IsObjectToSave(customer));
                big.Single().Delete();
                uow.CommitChanges();
            }

            using (var uow = new UnitOfWork(layer))
            {
                var customer = uow.Query<XpoCustomer>().Single();
                Assert.Equal("Beta", customer.Name);
                Assert.Equal(10m, customer.Orders.Single().Amount);
                Assert.Single(new XPCollection<XpoOrder>(uow));
            }
        }
    }
}
