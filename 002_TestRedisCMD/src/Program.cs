/*
 * Clears the current Redis database through a pooled client, then runs three tasks that each
 * increment one key 10000 times in parallel, borrowing a client from the shared pool for each
 * increment, and prints timestamps around the run.
 */
using System;
using StackExchange.Redis;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Threading;

namespace TestRedisCMD
{
    class Program
    {
        static void Main(string[] args)
        {
            string key = "ptes";
            
          // The pool is built from the Host and Port settings; the Host and Port arguments here
          // are not used.
          var rpl =  RedisConnectionManager.Instance.GetRedisPool(null, 15, "", 6701, "");

          var client = rpl.BorrowInstance();

          // After the flush the key is missing, and Redis INCR treats a missing key as 0, so if
          // all 30000 increments succeed the highest value printed is 30000.
          client.client.FlushDb();
          rpl.ReturnInstance(client);


            Console.WriteLine(DateTime.Now);

           // WhenAll completes only after each Task.Run body finishes, including the sleep each
           // one does after its loop.
           Task ts =  Task.WhenAll(Task.Run(() => {
                Parallel.For(0 , 10000,(index) =>
                {
                    try
                    {
                        // If Incr throws, ReturnInstance is skipped for that client, and the
                        // exception is shown in a message box while the loop carries on.
                        var client1 = rpl.BorrowInstance();

                        var value = client1.client.Incr(key);
                        Console.WriteLine("index:"+index+ " value:"+value+"__________");
                        rpl.ReturnInstance(client1);
                        Thread.Sleep(1);
                    }
                    catch(Exception ec)
                    {
                        MessageBox.Show(ec.ToString());
                    }
                });
                Thread.Sleep(1000);
            }),
            Task.Run(() => {
                Parallel.For(0, 10000, (index) =>
                {
                    try
                    {
                        var client1 = rpl.BorrowInstance();

                        var value = client1.client.Incr(key);
                        Console.WriteLine("B————————index:" + index + " value:" + value  );
                        rpl.ReturnInstance(client1);
                        Thread.Sleep(1);
                    }
                    catch (Exception ec)
                    {
                        MessageBox.Show(ec.ToString());
                    }
                });
                Thread.Sleep(2000);
            }),
            Task.Run(() => {
                Parallel.For(0, 10000, (index) =>
                {
                    try
                    {
                        var client1 = rpl.BorrowInstance();

                        var value = client1.client.Incr(key);

                        Console.WriteLine("index:" + index + " value:" + value );

                        rpl.ReturnInstance(client1);
                        Thread.Sleep(1);
                    }
                    catch (Exception ec)
                    {
                        MessageBox.Show(ec.ToString());
                    }
                });
            Thread.Sleep(2000);
            })
            );

            // Main does not wait on this continuation, so the timestamp below usually prints
            // first, and the completion line appears later.
            ts.ContinueWith(ctw =>
            {
                Console.WriteLine("并行完成" + DateTime.Now);

            });


            Console.WriteLine(DateTime.Now);

            // Blocking here keeps the process alive so the loops and the continuation can finish
            // printing.
            Console.ReadLine();

        }
    }
}
