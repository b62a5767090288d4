// 替身（stand-in）：ServiceStack.Redis 在这里的 NuGet 上没有，这是一个小的替代库，
// 只含本项目调用的成员，每个调用都交给 StackExchange.Redis 在真实的 Redis 上执行。
using System;
using System.Linq;
using StackExchange.Redis;

namespace ServiceStack.Redis
{
    public interface IRedisClient : IDisposable
    {
        long Incr(string key);
        void FlushDb();
    }

    public class RedisClient : IRedisClient
    {
        private readonly ConnectionMultiplexer connection;
        private readonly IDatabase database;

        public RedisClient(string host, int port, string password, long db)
        {
            var options = new ConfigurationOptions { Password = password, DefaultDatabase = (int)db, AllowAdmin = true };
            options.EndPoints.Add(host, port);
            connection = ConnectionMultiplexer.Connect(options);
            database = connection.GetDatabase((int)db);
        }

        public long Incr(string key)
        {
            return database.StringIncrement(key);
        }

        public void FlushDb()
        {
            connection.GetServer(connection.GetEndPoints().First()).FlushDatabase(database.Database);
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public class PooledRedisClientManager
    {
        private readonly long initialDb;
        private readonly string[] readWriteHosts;

        public PooledRedisClientManager(long initialDb, params string[] readWriteHosts)
        {
            this.initialDb = initialDb;
            this.readWriteHosts = readWriteHosts;
        }

        public IRedisClient GetClient()
        {
            var hostPort = readWriteHosts[0].Split(':');
            return new RedisClient(hostPort[0], int.Parse(hostPort[1]), null, initialDb);
        }
    }
}
