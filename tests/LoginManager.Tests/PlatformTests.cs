/*
 * Checks how the login manager finds platform, tenant, service and role data for the signed-in
 * user, first from a local launcher file and then from the passport server. Each test signs in
 * through the shared fixture first. Expected addresses are built by TenantUrl from the server's
 * base URL.
 */
using System;
using System.IO;
using Xunit;

namespace LoginManagerTests
{
    [Collection("passport")]
    public class PlatformTests : PassportTests
    {
        // Under Mono this names a file of that literal name in the current folder.
        const string LauncherFile = "C:\\\\ProgramData\\\\TellenixSystemes\\\\3DEXPERIENCELauncher\\\\data.shared";

        public PlatformTests(PassportFixture fixture) : base(fixture) { }

        string TenantUrl(string tenant, string service)
        {
            return passport.BaseUrl + "/t/" + tenant + "/" + service;
        }

        [Fact]
        public void PlatformUrl_ComesFromTheLauncherFile_ThenFromTheServer()
        {
            passport.SignIn();
            try
            {
                // A file holding one url is used as is by both the local lookup and
                // getPlatFormURL.
                File.WriteAllText(LauncherFile, "{\"url\":\"https://r1.platform.example/dashboard\"}");
                Assert.Equal("https://r1.platform.example/dashboard", manager.getPlatFormURLLocal());
                Assert.Equal("https://r1.platform.example/dashboard", manager.getPlatFormURL());

                // With two URLs the local lookup gives empty, and getPlatFormURL falls back to the
                // server's dashboard address for the current tenant.
                File.WriteAllText(LauncherFile, "{\"a\":\"https://one.example\",\"b\":\"https://two.example\"}");
                Assert.Equal("", manager.getPlatFormURLLocal());
                Assert.Equal(TenantUrl(PassportFixture.Tenant, "dashboard"), manager.getPlatFormURL());

                // Text without JSON braces is treated the same way.
                File.WriteAllText(LauncherFile, "no braces https://r1.platform.example/dashboard");
                Assert.Equal("", manager.getPlatFormURLLocal());
                Assert.Equal(TenantUrl(PassportFixture.Tenant, "dashboard"), manager.getPlatFormURL());
            }
            finally
            {
                // Deleted in finally, so a failed assert does not leave the file behind for later
                // tests.
                File.Delete(LauncherFile);
            }
            // With no file at all, only the server's value remains.
            Assert.Equal(TenantUrl(PassportFixture.Tenant, "dashboard"), manager.getPlatFormURLfromServer());
        }

        [Fact]
        public void Tenants_AreTheUsersPlatforms_AndTheNameIsTheCurrentOnes()
        {
            passport.SignIn();

            // The default user is in both tenants, in this order; the list form joins them with
            // commas and no spaces.
            Assert.Equal(new[] { PassportFixture.Tenant, PassportFixture.OtherTenant }, manager.getTenantIdFromServer());
            Assert.Equal(PassportFixture.Tenant + "," + PassportFixture.OtherTenant, manager.getTenantIdListFromServer());
            Assert.Equal("Acme Design", manager.getTenantNameFromServer());

            // The second user is only in OtherTenant, and no tenant name comes back for them.
            passport.SignIn("bob", "bob-pass");
            Assert.Equal(PassportFixture.OtherTenant, manager.getTenantIdListFromServer());
            Assert.Equal("", manager.getTenantNameFromServer());
        }

        [Fact]
        public void ServiceAddresses_AreThoseOfTheCurrentOrGivenTenant()
        {
            passport.SignIn();

            var services = manager.getServiceInfoFromServer();
            // Keys are tenant ids, each mapping service names to URLs.
            Assert.Equal(new[] { PassportFixture.Tenant, PassportFixture.OtherTenant }, services.Keys);
            Assert.Equal(TenantUrl(PassportFixture.OtherTenant, "space"), services[PassportFixture.OtherTenant]["3DSPACE"]);
            Assert.Equal(TenantUrl(PassportFixture.Tenant, "search"), manager.getServiceURL("3DSEARCH"));
            Assert.Equal(TenantUrl(PassportFixture.Tenant, "compass"), manager.getMyAppsURL());
            Assert.Equal(TenantUrl(PassportFixture.Tenant, "space"), manager.getSpaceURL());
            Assert.Equal(TenantUrl(PassportFixture.Tenant, "swym"), manager.get3DSwymURL());
            // On this server the passport URL of any tenant is the same base URL.
            Assert.Equal(passport.BaseUrl, manager.getPassportURLForTenant(PassportFixture.OtherTenant));
            Assert.Equal(TenantUrl(PassportFixture.OtherTenant, "compass"), manager.getMyAppsURLForTenant(PassportFixture.OtherTenant));
            // An unknown service or an unknown tenant gives an empty string.
            Assert.Equal("", manager.getServiceURL("NoSuchService"));
            Assert.Equal("", manager.getMyAppsURLForTenant("R000"));
        }

        [Fact]
        public void PlatformCalls_WithoutASession_AreEmpty()
        {
            // Signing in and then out guarantees there is no session, whatever an earlier test
            // left.
            passport.SignIn();
            manager.logOutUser();

            // Without a session, calls that return collections give null and calls that return
            // strings give empty.
            Assert.Null(manager.getServiceInfoFromServer());
            Assert.Null(manager.getTenantIdFromServer());
            Assert.Equal("", manager.getTenantIdListFromServer());
            Assert.Equal("", manager.getServiceURL("3DSPACE"));
            Assert.Equal("", manager.getRoles(PassportFixture.Tenant));
            Assert.Equal("", manager.getUserAccess(PassportFixture.Tenant));
        }

        [Fact]
        public void RolesAndAccess_AreThoseHeldOnTheTenant()
        {
            passport.SignIn();

            Assert.Equal("IFW,CSV", manager.getRoles(PassportFixture.Tenant));
            // Tenant ids match regardless of case.
            Assert.Equal("XEN", manager.getRoles(PassportFixture.OtherTenant.ToLower()));
            // getUserAccess answers with the strings "true" or "false", while getRoles gives empty
            // for a tenant the user is not in.
            Assert.Equal("true", manager.getUserAccess(PassportFixture.OtherTenant));
            Assert.Equal("", manager.getRoles("R000"));
            Assert.Equal("false", manager.getUserAccess("R000"));
        }
    }
}
