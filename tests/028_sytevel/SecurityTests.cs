using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Claims;
using System.IdentityModel.Policy;
using System.IdentityModel.Tokens;
using System.Security.Principal;
using sytevel.Service.Core.Security;
using Xunit;

namespace sytevel.Tests.ServiceCore
{
    public class SecurityTests
    {
        /// <summary>
        /// The evaluation context WCF hands to an authorization policy, with the identities of the call.
        /// </summary>
        private class Identities : EvaluationContext
        {
            private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

            public Identities(params IIdentity[] identities)
            {
                properties["Identities"] = new List<IIdentity>(identities);
            }

            public override ReadOnlyCollection<ClaimSet> ClaimSets => new ReadOnlyCollection<ClaimSet>(new ClaimSet[0]);
            public override int Generation => 0;
            public override IDictionary<string, object> Properties => properties;
            public override void AddClaimSet(IAuthorizationPolicy policy, ClaimSet claimSet) { }
            public override void RecordExpirationTime(DateTime expirationTime) { }
        }

        [Theory]
        [InlineData("CN=12345, O=Praxis", @"DOMAIN\54321001", typeof(SecurityTokenValidationException))]   // registration of the login differs
        [InlineData("CN=12345, O=Praxis", "other", typeof(SecurityTokenValidationException))]              // login without registration differs
        [InlineData("O=Praxis", "12345001", typeof(InvalidOperationException))]                            // certificate without common name
        public void Policy_refuses_a_certificate_that_is_not_the_users(string subject, string userName, Type refusal)
        {
            object state = null;
            var context = new Identities(new GenericIdentity(subject, "X509"), new GenericIdentity(userName, "UserNamePasswordValidator"));

            Assert.Throws(refusal, () => new CertificateAndUserNameAuthorizationPolicy().Evaluate(context, ref state));
        }
    }
}
