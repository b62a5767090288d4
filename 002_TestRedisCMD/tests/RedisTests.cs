/*
 * Integration tests against the Redis servers that the app's settings give for each type letter,
 * all reached through the shared RedisConnectionManager.Instance. Each test uses its own type and
 * database (A/15, B/1-2, C/3, D/4, E/5, F/6) so that flushing in one test does not erase another
 * test's keys. One test runs the built program as a child process and parses its console output.
 * The others drive RedisPool borrowing, expiry, renewal and return, and read results back through
 * a StackExchange.Redis database handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TestRedisCMD.Tests
{
    public class RedisTests
    {
        static RedisConnectionManager manager = RedisConnectionManager.Instance;

        [Fact]
        public void ProgramIncrementsToThirtyThousandWithoutRepeats()
        {
            // The program is started under mono with output decoded as UTF-8 and LANG set, so that
            // Chinese marker lines such as "并行完成" arrive intact.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestRedisCMD.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            start.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (var process = Process.Start(start))
            {
                var values = new List<long>();
                string line;
                // Reads until the completion line; each line containing "value:" yields one
                // counter value, with trailing underscores stripped before parsing.
                while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("并行完成"))
                {
                    var at = line.IndexOf("value:");
                    if (at >= 0)
                        values.Add(long.Parse(line.Substring(at + 6).TrimEnd('_')));
                }
                // A null line means the process ended without ever printing the completion line.
                Assert.NotNull(line);
                // Closing standard input before waiting gives the program end of input, so it can
                // finish within the 10-second limit.
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(10000));
                // 30000 distinct values, 30000 in total and a maximum of 30000 mean every
                // increment from 1 to 30000 was seen exactly once; the key "ptes" in database 15
                // must hold that final count.
                Assert.Equal(30000, values.Distinct().Count());
                Assert.Equal(30000, values.Count);
                Assert.Equal(30000, values.Max());
                Assert.Equal(30000, (long)manager.GetRedisDatabase("A", 15).StringGet("ptes"));
            }
        }

        [Fact]
        public void GetRedisPoolKeepsOnePoolPerTypeAndDbFromTheSettings()
        {
            // The later call with only type and db must return this same pool, so pools are keyed
            // by type and db; the write checked at 159 shows the client uses the configured
            // servers, not "nowhere".
            var pool = manager.GetRedisPool("B", 1, "nowhere", 1);
            Assert.Same(pool, manager.GetRedisPool("B", 1));
            Assert.NotSame(pool, manager.GetRedisPool("B", 2));
            var info = pool.BorrowInstance();
            info.client.FlushDb();
            Assert.Equal(1, info.client.Incr("b"));
            pool.ReturnInstance(info);
            Assert.Equal(1, (long)manager.GetRedisDatabase("B", 1).StringGet("b"));
        }

        [Fact]
        public void BorrowInstanceReclaimsExpiredClientsWithoutDisposingThem()
        {
            var pool = manager.GetRedisPool("F", 6);
            var held = pool.BorrowInstance();
            held.client.FlushDb();
            // Backdating delayTime marks this client as overdue. The next borrow is expected to
            // reclaim it without disposing it, so "held" still answers (Incr gives 1), and a fresh
            // borrow continues at 2.
            held.delayTime = DateTime.Now.AddSeconds(-1); // 借用超时，仍在用
            var other = pool.BorrowInstance();
            Assert.Equal(1, held.client.Incr("f"));
            pool.ReturnInstance(held);
            pool.ReturnInstance(other);
            Assert.Equal(2, pool.BorrowInstance().client.Incr("f"));

            // 池满时，等到借出的客户端超时再借出新的
            var full = new RedisPool(new RedisConfig { readWriteHosts = "127.0.0.1", readWritePort = 6701, MaxPoolSize = 1, clientTimeOut = 500, initialDb = 6 });
            full.BorrowInstance();
            RedisClientInfo next = null;
            var borrower = new Thread(() =>
            {
                // 关掉 "Redis pool is full." 提示框
                var closer = new System.Windows.Forms.Timer { Interval = 100 };
                closer.Tick += (s, e) => { foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.Close(); };
                closer.Start();
                next = full.BorrowInstance();
            }) { IsBackground = true };
            borrower.Start();
            Assert.True(borrower.Join(10000));
            // The result is 3 because key "f" in database 6 was already raised to 2 above.
            Assert.Equal(3, next.client.Incr("f"));
        }

        [Fact]
        public void RenewRedisClientMovesOnlyBorrowedClients()
        {
            var pool = manager.GetRedisPool("C", 3);
            var info = pool.BorrowInstance();
            var before = DateTime.Now;
            // For a borrowed client, renewing moves delayTime about 60000 ms ahead and returns it;
            // once returned, the same hashId gives DateTime.MinValue.
            var delay = pool.RenewRedisClient(info.hashId);
            Assert.Equal(info.delayTime, delay);
            Assert.InRange(delay, before.AddMilliseconds(60000), DateTime.Now.AddMilliseconds(60000));
            pool.ReturnInstance(info);
            Assert.Equal(DateTime.MinValue, pool.RenewRedisClient(info.hashId));
        }

        [Fact]
        public void GetRedisClientIncrementsOnItsDb()
        {
            using (var client = manager.GetRedisClient("D", 4))
            {
                client.FlushDb();
                Assert.Equal(1, client.Incr("d"));
                Assert.Equal(2, client.Incr("d"));
            }
            // The value is read through StackExchange.Redis after the using block has disposed the
            // client, which shows both increments were stored in database 4.
            Assert.Equal(2, (long)manager.GetRedisDatabase("D", 4).StringGet("d"));
        }

        [Fact]
        public void GetRedisDatabaseConnectsToTheSettingsServers()
        {
            var db = manager.GetRedisDatabase("E", 5);
            db.StringSet("e", "值");
            Assert.Equal("值", (string)db.StringGet("e"));
            Assert.Equal(5, db.Database);
            // Type "E" must resolve to exactly the one configured endpoint.
            Assert.Equal(new[] { "127.0.0.1:6701" }, manager.GetRedisConnectionMultiplexer("E").GetEndPoints().Select(e => e.ToString()));
        }
    }
}
