/*
 * Checks the shipped settings file and how a bad one is handled; the second test swaps in a
 * temporary file and restores the shipped one afterwards, so the static settings stay as other
 * tests expect.
 */
using System.IO;
using FVMacros;
using Xunit;

namespace FVFilesMacro.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ShippedSettingsSetHostsProfilesAndAttribute()
        {
            _ = Utilities.configFile;
            FTPHost host = FTPHost.ftpHosts["local"];
            // These match the FtpServer fixture in SendFileTests.
            Assert.Equal(("127.0.0.1", 2121, "fvftp"), (host.URI, host.port, host.credential.UserName));
            FTPProfile invoices = FTPProfile.FTPprofiles["invoices"], reports = FTPProfile.FTPprofiles["reports"];
            Assert.Equal(("I", "invoices", FTPProfile.IDPrependEnum.idOnly, false), (invoices.accessFlag, invoices.targetFolder, invoices.prePendID, invoices.userIDAsFolder));
            Assert.Equal(("R", "reports", FTPProfile.IDPrependEnum.yes, true), (reports.accessFlag, reports.targetFolder, reports.prePendID, reports.userIDAsFolder));
            // The profile holds the same host object, not a copy.
            Assert.Same(host, reports.targetHost);
            Assert.Equal(new[] { "IVHost1", "IVHost2" }, SendFile.s_hostNames);
            Assert.Equal("ftpAccess", SendFile.IAMAttribute);
        }

        [Theory]
        [InlineData("pw=x", "defined a PW property without having defined a FTPHost Object")]
        [InlineData("ftphost=h\nport=2l", "the value 2l is an invalid integer")]
        [InlineData("ftphost=h\nftphost=h", "FTPHost h has already been defined")]
        [InlineData("ftphost=h\nftpprofile=p\ntargethost=other", "FTPHost other has not been defined")]
        public void BadSettingsAreLoggedAndStopTheReading(string settings, string message)
        {
            string shipped = Utilities.configFile, file = Path.GetTempFileName();
            // A valid profile line after the bad one shows, by its absence, that reading stopped
            // at the error.
            File.WriteAllText(file, settings + "\nftpprofile=after");
            try
            {
                string log = Macro.NewLogLines(() => Macro.ReadSettings(file));
                Assert.Contains(message, log);
                Assert.Contains("During reading the configuration file, exception", log);
                Assert.False(FTPProfile.FTPprofiles.ContainsKey("after"));
            }
            finally
            {
                // Rereading the shipped file clears the lists first, putting back the state other
                // tests rely on.
                Macro.ReadSettings(shipped);
                File.Delete(file);
            }
        }
    }
}
