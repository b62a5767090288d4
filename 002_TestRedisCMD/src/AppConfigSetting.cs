/*
 * Exposes the Host and Port entries of the application's appSettings as static string properties,
 * and reads the configuration again on every get.
 */
using System.Windows.Forms;

namespace TestRedisCMD
{
    public class AppConfigSetting
    {
        static string host = "";
        public static string Host
        {
            get
            {
                // If the key is absent, the indexer returns null and ToString throws. A message
                // box is then shown, and the last value read successfully is returned, which
                // starts out empty.
                try
                {
                   host = System.Configuration.ConfigurationManager.AppSettings["Host"].ToString();
                }
                catch 
                {
                    MessageBox.Show("请配置Host！");
                }

                return host;

            }

        }

        static string port = "";

        public static string Port
        {
            get
            {
                try
                {
                   port = System.Configuration.ConfigurationManager.AppSettings["Port"].ToString();
                }
                catch
                {
                    MessageBox.Show("请配置port！");
                }
                return port;
            
            }
        }
    }
}
