/*
 * Checks which profiles a user's access flags select and how a user ID becomes a prefix.
 */
using System.Linq;
using FVMacros;
using Xunit;

namespace FVFilesMacro.Tests
{
    public class RuleTests
    {
        [Theory]
        [InlineData("*", "invoices,reports")]
        [InlineData("xRy", "reports")]
        [InlineData("x", "")]
        public void ProfilesFollowTheAccessFlags(string flags, string profiles)
        {
            _ = Utilities.configFile;
            Assert.Equal(profiles, string.Join(",", FTPProfile.GetFTPProfiles(flags).Select(p => p.targetFolder)));
        }

        [Theory]
        [InlineData(FTPProfile.IDPrependEnum.yes, false, "a_b_c_example_com", "_")]
        [InlineData(FTPProfile.IDPrependEnum.idOnly, true, "a_b_c", "/")]
        [InlineData(FTPProfile.IDPrependEnum.no, false, "", "_")]
        public void UserIDPrefix(FTPProfile.IDPrependEnum prePend, bool asFolder, string prefix, string separator)
        {
            var profile = new FTPProfile { prePendID = prePend, userIDAsFolder = asFolder };
            Assert.Equal((prefix, separator), (profile.GetUserIDPrefix(@"a.b\c@example.com"), profile.userIDSeparator));
        }
    }
}
