// 替身（stand-in）：ServiceStack.Redis 在这里的 NuGet 上没有，这是一个小的替代库，只含本项目调用的成员。
// 每个 RedisClient 用一条阻塞的 TCP 连接，以 RESP 协议把命令发给真实的 Redis。
// （StackExchange.Redis 的同步调用在 Mono 上要等线程池完成套接字回调，Program 的并行任务占满线程池时会卡住。）
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace ServiceStack.Redis
{
    public interface IRedisClient : IDisposable
    {
        long Incr(string key);
        void FlushDb();
    }

    public class RedisClient : IRedisClient
    {
        private readonly TcpClient socket;
        private readonly BufferedStream stream;

        public RedisClient(string host, int port, string password, long db)
        {
            socket = new TcpClient(host, port);
            stream = new BufferedStream(socket.GetStream());
            if (!string.IsNullOrEmpty(password))
                Send("AUTH", password);
            Send("SELECT", db.ToString());
        }

        public long Incr(string key)
        {
            return long.Parse(Send("INCR", key));
        }

        public void FlushDb()
        {
            Send("FLUSHDB");
        }

        public void Dispose()
        {
            socket.Close();
        }

        // 发出一条命令，读回一行答复（+OK、:数字）；错误答复抛出异常
        private string Send(params string[] args)
        {
            var request = new StringBuilder("*" + args.Length + "\r\n");
            foreach (var arg in args)
                request.Append("$" + Encoding.UTF8.GetByteCount(arg) + "\r\n" + arg + "\r\n");
            var bytes = Encoding.UTF8.GetBytes(request.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();

            var reply = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                    throw new IOException("Redis closed the connection");
                reply.Append((char)b);
            }
            if (reply[0] == '-')
                throw new InvalidOperationException(reply.ToString(1, reply.Length - 2));
            return reply.ToString(1, reply.Length - 2);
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
            // Every call opens a new connection to the first host only, and a host without ":port"
            // throws here. The real PooledRedisClientManager hands out pooled clients and defaults
            // the port.
            var hostPort = readWriteHosts[0].Split(':');
            return new RedisClient(hostPort[0], int.Parse(hostPort[1]), null, initialDb);
        }
    }
}
