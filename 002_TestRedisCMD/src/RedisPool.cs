/*
 * Keeps a bounded pool of ServiceStack RedisClient connections and tracks which are lent out. Idle
 * clients sit on a stack; lent ones are recorded by GUID in activedClients with a deadline.
 * BorrowInstance reuses an idle client, creates one while fewer than MaxPoolSize are lent, or
 * waits on an AutoResetEvent that ReturnInstance signals. A client whose deadline passes loses its
 * slot and is disposed when returned.
 */
using ServiceStack.Redis;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace TestRedisCMD
{
    public class RedisPool
    {
        private RedisConfig config;
        private AutoResetEvent resetEvent;
        private ConcurrentStack<RedisClientInfo> objectPool { get; set; }
        /// <summary>
        /// Presence here is what lets ReturnInstance put a client back on the stack.
        /// </summary>
        private ConcurrentDictionary<string, RedisClientInfo> activedClients = new ConcurrentDictionary<string, RedisClientInfo>();
        private Int32 clientNullCount = 0;
        /// <summary>
        /// Static, so it counts clients created by every pool, and disposal never lowers it.
        /// </summary>
        public static Int32 count = 0;
        object locker = new object();
        object locker2 = new object();
        object lockauth = new object();

        public RedisPool(RedisConfig redisConfig)
        {
            config = redisConfig;
            CreateResetEvent();
            CreateObjectPool();
        }

        public RedisClientInfo BorrowInstance()
        {
            RedisClientInfo client = null;
            try
            {
                // Borrowers are served one at a time, including while one waits for a free client.
                Monitor.Enter(lockauth);
                clientNullCount = 0;

                while (true)
                {
                    if (activedClients.Count > 0)
                    {
                        // Expired leases are dropped from the lent set, freeing their slot against
                        // MaxPoolSize without closing the client.
                        var expiredItems = activedClients.Where(f => f.Value.delayTime <= DateTime.Now).Select(f => f.Key);
                        foreach (var item in expiredItems)
                        {
                            //超时的客户端只收回名额，借用者可能还在用，归还时再释放
                            RedisClientInfo outinfo;
                            activedClients.TryRemove(item, out outinfo);

                        }
                    }
                    //拿到空闲节点  
                    if (objectPool.Count == 0)
                    {
                        // At the limit the thread waits for a return or the timeout (one minute
                        // for clientTimeOut 60000), then the loop rechecks expired leases.
                        if (activedClients.Count >= config.MaxPoolSize)
                        {
                            MessageBox.Show("Redis pool is full.");
                            //等到有客户端归还，或已借出的客户端超时后再清理
                            this.resetEvent.WaitOne(config.clientTimeOut > 0 ? TimeSpan.FromMilliseconds(config.clientTimeOut) : TimeSpan.FromMinutes(10));
                        }
                        else
                        {
                            // CreateInstance returns null on failure, and that null is pushed too.
                            PushObject(CreateInstance());
                        }
                    }
                    bool isSuccess = objectPool.TryPop(out client);
                    if (!isSuccess) continue;
                    if (client != null)
                        break;
                    else
                    {
                        clientNullCount++;
                        // After three null pops the loop stops with client null; the dereference
                        // below throws and the catch returns null.
                        if (clientNullCount > 2)
                        {
                            MessageBox.Show("RedisPool中BorrowInstance 方法中的RedisClientInfo 未将对象引用设置到对象的实例");
                            break;
                        }
                    }
                }

                client.lastActiveTime = DateTime.Now;
                // Deadline is now plus clientTimeOut ms, or ten minutes when clientTimeOut is zero
                // or less.
                if (config.clientTimeOut > 0)
                    client.delayTime = client.lastActiveTime.AddMilliseconds(config.clientTimeOut);
                else
                    client.delayTime = client.lastActiveTime.AddMinutes(10);

                activedClients[client.hashId] = client;
                return client;
            }
            catch (Exception emp)
            {
                return null;
            }
            finally
            {
                Monitor.Exit(lockauth);
            }
        }

        public void ReturnInstance(RedisClientInfo instance)
        {
            RedisClientInfo outinfo;
            //已超时被收回的客户端不再放回池中
            if (!activedClients.TryRemove(instance.hashId, out outinfo) || objectPool.Count >= config.MaxPoolSize)
            {
                DestroyInstance(instance);
            }
            else
            {
                PushObject(instance);
                // AutoResetEvent releases at most one waiting borrower per return.
                resetEvent.Set();
            }
        }

        /// <summary>
        /// Returns the new deadline, or DateTime.MinValue when hashId is not lent; with
        /// clientTimeOut zero or less the deadline becomes DateTime.MaxValue, so that lease never
        /// expires.
        /// </summary>
        public DateTime RenewRedisClient(string hashId)
        {
            try
            {
                RedisClientInfo outinfo;
                if (activedClients.TryGetValue(hashId, out outinfo))
                {
                    outinfo.lastActiveTime = DateTime.Now;
                    if (config.clientTimeOut > 0)
                        outinfo.delayTime = outinfo.lastActiveTime.AddMilliseconds(config.clientTimeOut);
                    else
                        outinfo.delayTime = DateTime.MaxValue;
                    activedClients[hashId] = outinfo;
                    return outinfo.delayTime;
                }
            }
            catch
            {
            }
            return DateTime.MinValue;
        }

        #region private service
        private void CreateResetEvent()
        {
            if (resetEvent == null)
            {
                this.resetEvent = new AutoResetEvent(false);
            }
        }

        private void CreateObjectPool()
        {
            if (this.objectPool == null)
            {
                this.objectPool = new ConcurrentStack<RedisClientInfo>();
            }

        }

        private void PushObject(RedisClientInfo instance)
        {
            this.objectPool.Push(instance);
        }

        private RedisClientInfo CreateInstance()
        {
            try
            {
                RedisClientInfo clientInfo = new RedisClientInfo();
                clientInfo.client = new RedisClient(config.readWriteHosts, config.readWritePort, config.Password, config.initialDb);
                clientInfo.lastActiveTime = DateTime.Now;
                clientInfo.hashId = Guid.NewGuid().ToString();
                count++;
                return clientInfo;
            }
            catch (Exception ex)
            {
                MessageBox.Show("redis创建链接错误：" + ex.ToString());
                return null;
            }
        }

        private void DestroyInstance(RedisClientInfo instance)
        {
            instance.client.Dispose();
        }

        #endregion  
    }

    public class RedisClientInfo
    {
        /// <summary>
        /// GUID string set in CreateInstance; the key into activedClients.
        /// </summary>
        public string hashId { get; set; }
        public RedisClient client { get; set; }
        public DateTime delayTime { get; set; }
        public DateTime lastActiveTime { get; set; }
    }
}
