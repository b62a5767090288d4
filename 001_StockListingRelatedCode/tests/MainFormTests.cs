/*
 * Tests run against a live MySQL database named by the "AppDb_V5" connection string. The first
 * test expects a click on button_Query to put one leading double quote on the QueryRule of rows
 * with StockListing 12, and only where the rule is not blank and does not already start with one.
 * It also expects a second click to change nothing. The second test checks how Util.DecodeRule
 * splits a rule.
 */
using System.Configuration;
using System.Linq;
using System.Windows.Forms;
using Dapper;
using MySql.Data.MySqlClient;
using Xunit;

namespace StockListingRelatedCode.Tests {
    public class MainFormTests {
        [Fact]
        public void ButtonQueryQuotesOnlyListedRulesOnce() {
            using (var db = new MySqlConnection(ConfigurationManager.ConnectionStrings["AppDb_V5"].ConnectionString)) {
                // Removes rows left by earlier runs; only IDs starting with "T-" are touched, so
                // other organizations stay as they are.
                db.Execute("delete from Organization where OrganizationID like 'T-%'");
                // Dapper runs the insert once for each element of the anonymous-object array.
                db.Execute("insert into Organization (OrganizationID, StockListing, QueryRule) values (@Id, @Listing, @Rule)", new[] {
                    new { Id = "T-NEED", Listing = 12, Rule = "甲)-(乙" },
                    new { Id = "T-DONE", Listing = 12, Rule = "\"已加" },
                    new { Id = "T-BLANK", Listing = 12, Rule = "  " },
                    new { Id = "T-OTHER", Listing = 3, Rule = "未上市" },
                });
                using (var form = new MainForm()) {
                    form.Show();
                    var button = (Button)form.Controls["button_Query"];
                    // The second pass checks that clicking again is idempotent: "T-NEED" must
                    // still carry exactly one leading quote, not two.
                    for (var click = 0; click < 2; click++) {
                        button.PerformClick();
                        var rules = db.Query("select OrganizationID, QueryRule from Organization where OrganizationID like 'T-%'")
                            .ToDictionary(r => (string)r.OrganizationID, r => (string)r.QueryRule);
                        Assert.Equal("\"甲)-(乙", rules["T-NEED"]);
                        Assert.Equal("\"已加", rules["T-DONE"]);
                        Assert.Equal("  ", rules["T-BLANK"]);
                        Assert.Equal("未上市", rules["T-OTHER"]);
                    }
                }
            }
        }

        [Fact]
        public void DecodeRuleSplitsOnSeparator() {
            // Only the three-character ")-(" separator splits a rule; the second case shows that a
            // lone "-" leaves the rule whole.
            Assert.Equal(new[] { "甲", "乙" }, Util.DecodeRule("甲)-(乙"));
            Assert.Equal(new[] { "甲-乙" }, Util.DecodeRule("甲-乙"));
        }
    }
}
