/*
 * Reads every Organization row over the MySQL connection string named AppDb_V5. For rows whose
 * StockListing is 12 and whose QueryRule is non-blank and lacks a leading double quote, it
 * prepends a double quote and writes the rule back. Each row is updated in its own transaction.
 */
using System;
using System.Linq;
using System.Text;
using System.Configuration;
using MySql.Data.MySqlClient;
using Dapper;
using System.Windows.Forms;
using System.Text.RegularExpressions;//包含Regex正则表达式

namespace StockListingRelatedCode {
public partial class MainForm : Form {

    public MainForm() {
        InitializeComponent();
    }

    //更正某些单位的查询规则：添加双引号
    private void button_Query_Click(object sender, EventArgs e) {
        using (var mySql = new MySqlConnection(ConfigurationManager.ConnectionStrings["AppDb_V5"].ConnectionString))
        {
            mySql.Open();

            // Dapper maps columns to Organization properties by name; the whole table is loaded
            // and then filtered in memory.
            var list = mySql.Query<Organization>("select * from Organization");
            var listedOrganizations = list.Where(x => x.StockListing == 12);//询查规则只查询上市单位
            foreach (var item in listedOrganizations) {
                //判断首个字母是不是双引号",以此退出，不会漏掉&、、、散查询
                if (string.IsNullOrWhiteSpace(item.QueryRule)) { continue; }
                // The blank check runs first so First() never sees an empty string, and
                // already-quoted rules are skipped, so a second click changes nothing: abc becomes
                // "abc, then is skipped next time.
                if (item.QueryRule.First() == '"') { continue; }
                //对规则添加双引号
                item.QueryRule = '"' + item.QueryRule;
                //执行事务更新
                var strSql = new StringBuilder();
                strSql.Append("update Organization set QueryRule=@a where OrganizationID=@b;");
                try {
                    // One transaction per row means a failed update rolls back only that row, and
                    // the loop moves on to the next.
                    var transaction = mySql.BeginTransaction();
                    try {
                        //进行数据的修改
                        mySql.Execute(strSql.ToString(), new { a = item.QueryRule, b = item.OrganizationID }, transaction);
                        transaction.Commit();
                    }
                    catch (Exception ex) {
                        transaction.Rollback();
                        MessageBox.Show("数据库错误--事务回滚！" + ex.ToString());
                    }
                }
                catch (Exception ex) {
                    // Catches failures from BeginTransaction itself; the loop then continues with
                    // the next row.
                    MessageBox.Show("数据库错误！" + ex.ToString());
                }
            }
            mySql.Close();
        }
    }
}
}
