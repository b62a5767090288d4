/*
 * Holds the settings a RedisPool reads when it opens clients: host and port, password, starting
 * database, the pool size limit and the client lease timeout in milliseconds.
 */
namespace TestRedisCMD
{
    public class RedisConfig
    {
        /// <summary>
        /// 可读可写的客户端使用
        /// </summary>
        public string readWriteHosts { get; set; }
        public int readWritePort { get; set; }
        /// <summary>
        ///只读的链接池使用
        /// </summary>
        public string readOnlyHosts { get; set; }

        public int MaxPoolSize { get; set; }

        public string Password { get; set; }
        public long initialDb { get; set; }

        public int? poolTimeOut { get; set; }
        public long clientTimeOut { get; set; }
    }
}
