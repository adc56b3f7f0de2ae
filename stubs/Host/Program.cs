// Stand-in phone host: starts the app and reads commands from standard input.
using System;
using System.IO;

namespace CaldaNo.Host
{
    static class Program
    {
        static int Main(string[] args)
        {
            string server = Environment.GetEnvironmentVariable("CALDANO_SERVER") ?? "http://127.0.0.1:5080";
            string storage = Environment.GetEnvironmentVariable("CALDANO_STORAGE") ?? "phone-storage";
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--server") server = args[i + 1];
                else if (args[i] == "--storage") storage = args[i + 1];
            }
            var phone = new Phone(storage, server);
            Console.WriteLine("Stand-in phone, storage " + phone.StoragePath + ", server " + Helpers.Configuration.baseURL);
            Console.WriteLine("Commands: tap N|TEXT, type N TEXT, pick N OPTION, toggle N, back, gps LAT LON ALT ACCURACY,");
            Console.WriteLine("          photo PATH, scan TEXT, sleep, resume, show, quit");
            phone.Start();
            phone.WaitIdle();
            Console.Write(phone.Screen());
            string line;
            while (!phone.HasQuit && (line = Console.In.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                Console.Write(phone.Do(line));
            }
            return 0;
        }
    }
}
