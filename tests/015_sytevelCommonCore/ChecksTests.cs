using System;
using System.Security.Cryptography.X509Certificates;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Extensions;
using X509NameType = sytevel.Common.Core.Extensions.X509NameType;
using Xunit;

namespace sytevel.Tests.CommonCore
{
    public class ChecksTests
    {
        // Self-signed certificate "CN=Praxis Muster, O=Muster GmbH, L=Berlin", valid for 100 years.
        private const string CERTIFICATE = "MIICXDCCAcWgAwIBAgIUM9xFZZ3pYRenw+YEFyqzv6J0vwwwDQYJKoZIhvcNAQELBQAwPzEWMBQGA1UEAwwNUHJheGlzIE11c3RlcjEUMBIGA1UECgwLTXVzdGVyIEdtYkgxDzANBgNVBAcMBkJlcmxpbjAgFw0yNjEyMTMyMTQ0MDdaGA8yMTI2MTExOTIxNDQwN1owPzEWMBQGA1UEAwwNUHJheGlzIE11c3RlcjEUMBIGA1UECgwLTXVzdGVyIEdtYkgxDzANBgNVBAcMBkJlcmxpbjCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAxrMQaz37AxwjWmBb2CTD8qo6qP8yV/tAXpcrtGGwAfIle/gZX86nelxuC3nJPxddG4sEBgslG+BXtzw0Wbp3lAQERdreS/9DD0SQdyXHA/QbTPZzUpa7kYTgMOXnL+4kQ/TrvrkI+29FVnTAEjBnjBjaXqNOgq+g8sBQyzcc1tMCAwEAAaNTMFEwHQYDVR0OBBYEFEp4XU+JG4XiguaS5BS22Mk6DrWSMB8GA1UdIwQYMBaAFEp4XU+JG4XiguaS5BS22Mk6DrWSMA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEAiBXsJLFz8VomARUYdzp0nwtIpoKsHa6k+wed/hP/M6R48pzQvUaWVjGeor+46IVRDdpAJ4yyL8Sw1OILzt4Aj6ETl7W0kuwh02IBBPgHyeFCSfDsOawa34wLY/oii0Ef2145SQvXNQ/NhlsZOC/YMeiuaaXnlExtu6k2jxp5Kyc=";

        [Fact]
        public void German_ids_are_checked_by_their_check_digits()
        {
            Assert.True("123456780".IsValidInstitutionNo());
            Assert.False("123456789".IsValidInstitutionNo(false));
            Assert.True("01234".IsValidRegistrationNo());
            Assert.True("A123456780".IsValidKVNR());
            Assert.False("A123456781".IsValidKVNR());
        }

        [Theory]
        [InlineData("123456789", typeof(InvalidOperationException))]
        [InlineData("12345678", typeof(ArgumentOutOfRangeException))]
        [InlineData("12345678x", typeof(ArgumentException))]
        public void Invalid_institution_number_throws_when_asked(string ik, Type exceptionType)
        {
            Assert.False(ik.IsValidInstitutionNo(false));
            Assert.Throws(exceptionType, () => ik.IsValidInstitutionNo(true));
        }

        [Theory]
        [InlineData("1234")]
        [InlineData("12a45")]
        public void Malformed_registration_number_is_rejected(string registration)
        {
            Assert.False(registration.IsValidRegistrationNo());
            Assert.Throws<ArgumentException>(() => registration.IsValidRegistrationNo(true));
        }

        [Theory]
        [InlineData("a123456780")]
        [InlineData("A12345678")]
        [InlineData("A12345678X")]
        public void Malformed_insurance_number_is_rejected(string kvnr)
        {
            Assert.False(kvnr.IsValidKVNR());
            Assert.ThrowsAny<ArgumentException>(() => kvnr.IsValidKVNR(true));
        }

        [Fact]
        public void Certificate_names_and_validity_are_read()
        {
            var certificate = new X509Certificate2(Convert.FromBase64String(CERTIFICATE));

            Assert.Equal("Muster GmbH", certificate.GetDistinguishedNameInfo(X509NameType.Organisation));
            Assert.Equal("Berlin", certificate.GetDistinguishedNameInfo(X509NameType.Locality));
            Assert.Equal("Praxis Muster", certificate.GetCommonName().Trim());
            Assert.True(certificate.IsValid());
        }

        [Fact]
        public void Secure_strings_compare_by_their_text()
        {
            var secret = "geheim".ToSecureString();

            Assert.True(secret.Compare("geheim"));
            Assert.False(secret.Compare("Geheim"));
            Assert.True(secret.Compare("geheim".ToSecureString()));
        }
    }
}
