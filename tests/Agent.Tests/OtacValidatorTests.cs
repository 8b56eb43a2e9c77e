using System;
using System.Collections.Generic;
using Zenlelio.PA.App.Service;
using Zenlelio.PA.App.Service.Modules.Updater;
using Xunit;

namespace Agent.Tests
{
    public class OtacValidatorTests
    {
        private sealed class Certificates : ICertificateValidator
        {
            public bool Valid = true;
            public string Thumbprint = "ab12cd";
            public bool IsCertificateValid(string signedFile) => Valid;
            public string GetThumbprint(string signedFile) => Thumbprint;
        }

        private sealed class Signatures : IUpdateSignatureProvider
        {
            public Func<Dictionary<string, DateTime>> Get;
            public Dictionary<string, DateTime> GetOTACValidSignatures() => Get();
        }

        private sealed class Version : IVersionHelper
        {
            public string GetCurrentAgentVersion() => "3.2.0.0";
        }

        [Theory]
        [InlineData("AB12CD", 1, true)]   // listed (case-insensitive), not expired
        [InlineData("FFFFFF", 1, false)]  // unknown thumbprint
        [InlineData("AB12CD", -1, false)] // listed but expired
        public void PackageIsAcceptedOnlyForAListedUnexpiredThumbprint(string listed, int daysValid, bool expected)
        {
            var signatures = new Signatures { Get = () => new Dictionary<string, DateTime> { { listed.ToLower(), DateTime.Now.AddDays(daysValid) } } };
            var validator = new OTACValidator(new Version(), signatures, new Certificates());

            Assert.Equal(expected, validator.isValidSignature("package.7z"));
        }

        [Fact]
        public void PackageIsRefusedWhenItsSignatureIsInvalidOrTheListCannotBeFetched()
        {
            var signatures = new Signatures { Get = () => new Dictionary<string, DateTime> { { "AB12CD", DateTime.Now.AddDays(1) } } };
            Assert.False(new OTACValidator(new Version(), signatures, new Certificates { Valid = false }).isValidSignature("package.7z"));

            var offline = new Signatures { Get = () => throw new com.quararex.communications.client.ConnectionException("offline") };
            Assert.False(new OTACValidator(new Version(), offline, new Certificates()).isValidSignature("package.7z"));
        }
    }
}
