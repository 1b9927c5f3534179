/*
 * Exercises the plug-in's Connect and Disconnect on a TestCompany, whose ConnectRequest builds a
 * connect request that pairs of setting name and value, such as ("SAPPassword", "bad"), change.
 * Each test checks either the success path or the exact message that a failed Connect throws.
 */
using System;
using Xunit;

namespace BSPSAPB1.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void ConnectOpensTheConfiguredCompanyAndDisconnectClosesIt()
        {
            using var company = new TestCompany();
            var request = company.ConnectRequest();

            var response = company.Plugin.Connect(request);

            // Connect hands back the very request object it was given, not a new one.
            Assert.Same(request, response);
            Assert.True(company.Company.Connected);
            company.Plugin.Disconnect();
            Assert.False(company.Company.Connected);
        }

        // A wrong SAP password fails with the DI API's message, unless the secondary user logs in.
        [Fact]
        public void AWrongSapPasswordFailsUnlessTheSecondaryUserLogsIn()
        {
            using var company = new TestCompany("INSERT INTO OUSR (USERID, USER_CODE, PASSWORD) VALUES (2, 'picker', 'pk');");

            // Assert.Throws matches the exact type, so the failure must be a plain Exception
            // carrying the DI API's text.
            var error = Assert.Throws<Exception>(() => company.Plugin.Connect(company.ConnectRequest(("SAPPassword", "bad"))));
            Assert.Equal("User 'manager' could not log in to company 'TESTCO': wrong user name or password.", error.Message);

            // The primary password is still wrong, but the secondary credentials match the OUSR
            // row inserted above, so the login succeeds.
            var request = company.ConnectRequest(("SAPPassword", "bad"), ("SAPUSERNAMESEC", "picker"), ("SAPPASSWORDSEC", "pk"));
            Assert.Same(request, company.Plugin.Connect(request));
        }

        [Fact]
        public void MissingSapDatabaseSettingGivesItsError()
        {
            using var company = new TestCompany();

            var error = Assert.Throws<Exception>(() => company.Plugin.Connect(company.ConnectRequest(("SAPDATABASE", ""))));

            Assert.Equal("SAP integration setting SAP Database is empty.", error.Message);
        }

        [Fact]
        public void ACompanyThatDoesNotExistFailsWithTheDiApiError()
        {
            using var company = new TestCompany();

            var error = Assert.Throws<Exception>(() => company.Plugin.Connect(company.ConnectRequest(("SAPDATABASE", "NOSUCHCO"))));

            Assert.Contains("NOSUCHCO", error.Message);
            // A failed open must leave the company disconnected.
            Assert.False(company.Company.Connected);
        }
    }
}
