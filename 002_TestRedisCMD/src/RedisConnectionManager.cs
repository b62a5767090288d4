/*
 * Hands out Redis access through three separate caches, all reached through the lazily created
 * Instance singleton. GetRedisClient keeps one ServiceStack PooledRedisClientManager per
 * type-and-database key, GetRedisPool keeps one RedisPool per that same key, and GetRedisDatabase
 * keeps one StackExchange ConnectionMultiplexer per type. Host and port always come from
 * AppConfigSetting, and no cache entry is ever removed.
 */
using StackExchange.Redis;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ServiceStack.Redis;

namespace TestRedisCMD
{
    public class RedisConnectionManager
    {
        static object _redisConnectLock = new object();

        static RedisConnectionManager _instance;

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each creating one.
        /// </summary>
        public static RedisConnectionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_redisConnectLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new RedisConnectionManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Keyed by type concatenated with the database number, e.g. "Old" and 0 give "Old0".
        /// </summary>
        private ConcurrentDictionary<string, PooledRedisClientManager> _clientManagerCache = new ConcurrentDictionary<string, PooledRedisClientManager>();

        public IRedisClient GetRedisClient(string type = "Old", long initialDb = 0)
        {    
            PooledRedisClientManager pool = _clientManagerCache.GetOrAdd(type+initialDb, CreateNewManager(type, initialDb));
            return pool.GetClient();
        }

        private PooledRedisClientManager CreateNewManager(string type, long initialDb = 0)
        {
            string Host = AppConfigSetting.Host;
            // int.Parse throws unless the configured port is a single number, so this path needs
            // one port rather than a |-separated list.
            int Port = int.Parse(AppConfigSetting.Port);
            return new PooledRedisClientManager(initialDb,
                new string[] { string.Format("{0}:{1}", Host, Port) });
        }

        object lockauth = new object();
        private ConcurrentDictionary<string, RedisPool> _redisPoolCache = new ConcurrentDictionary<string, RedisPool>();     

        public RedisPool GetRedisPool(string type = "Old", long initialDb = 0, string Host = "", int Port = 6701, string Permissions = "")
        {
            try
            {
                // Holding lockauth across the check and the insert makes concurrent callers for
                // the same key share one RedisPool.
                Monitor.Enter(lockauth);
                if (!_redisPoolCache.ContainsKey (type + initialDb))
                {                    
                    // Each new pool allows 200 lent clients and leases each for 60000 ms, one
                    // minute, before its slot may be reclaimed.
                    RedisConfig config = new RedisConfig()
                    {
                        readWriteHosts = AppConfigSetting.Host,
                        readWritePort = int.Parse(AppConfigSetting.Port),
                        MaxPoolSize = 200,
                        clientTimeOut = 60000,
                        initialDb = initialDb
                    };
                    _redisPoolCache[type + initialDb] = new RedisPool(config);
                }
                return _redisPoolCache[type + initialDb];
            }
            finally
            {
                Monitor.Exit(lockauth);
            }
        }

        private ConcurrentDictionary<string, ConnectionMultiplexer> _connectionMultiplexerCache = new ConcurrentDictionary<string, ConnectionMultiplexer>();
        /// <summary>
        /// One multiplexer serves every database of a type, so "Old" with databases 0 and 3 shares
        /// a connection and only the index differs.
        /// </summary>
        public IDatabase GetRedisDatabase(string type = "Old", int initialDb = 0, string Host = "", string Port = "")
        {
            var conn = GetRedisConnectionMultiplexer(type, Host, Port);
            return conn.GetDatabase(initialDb);
        }

        public ConnectionMultiplexer GetRedisConnectionMultiplexer(string type = "Old",
            string Host = "", string Port = "")
        {
            // The unlocked check keeps the cached path lock-free; the repeated check inside the
            // lock keeps it to one multiplexer per type.
            if (!_connectionMultiplexerCache.ContainsKey(type))
            {
                lock (type)
                {
                    if (!_connectionMultiplexerCache.ContainsKey(type))
                    {
                        //从配置文件中获取redis主机地址和端口，配置文件是可以配置多个，用|隔开
                        var Hoststr = AppConfigSetting.Host;
                        var Portstr = AppConfigSetting.Port;
                        var hosts = Hoststr.Split('|');                     
                        var ports = Portstr.Split('|');
                        List <string> endPoints = new List<string>();

                        // Equal counts pair by position ("a|b" with "1|2" gives a:1,b:2); many
                        // hosts with one port give each host that port ("a|b" with "6379" gives
                        // a:6379,b:6379); one host with many ports uses that host on each port;
                        // any other shape throws.
                        if (hosts.Length == ports.Length)
                        {
                            for (int i = 0; i < hosts.Length; i++)
                            {
                                endPoints.Add(string.Format("{0}:{1}", hosts[i], ports[i]));
                            }
                        }
                        else if (hosts.Length > 1 && ports.Length == 1)
                        {
                            for (int i = 0; i < hosts.Length; i++)
                            {
                                endPoints.Add(string.Format("{0}:{1}", hosts[i], ports[0]));
                            }
                        }
                        else if (hosts.Length == 1 && ports.Length > 1)
                        {
                            for (int i = 0; i < ports.Length; i++)
                            {                               
                                endPoints.Add(string.Format("{0}:{1}", hosts[0], ports[i]));
                            }
                        }
                        else
                        {
                            throw new System.Exception("The elasticsearch config pool setting is error.");
                        }
                        // Endpoints are joined with commas into one configuration string for the
                        // synchronous Connect.
                        _connectionMultiplexerCache[type] = ConnectionMultiplexer.Connect(string.Join(",", endPoints), null);
                    }
                }
            }
            return _connectionMultiplexerCache[type];
        }
    }
}
