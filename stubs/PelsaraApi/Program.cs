// Stand-in for the app's server (the PELSARA API): starts PelsaraApiServer on 127.0.0.1.
// Listen address: --urls <url> (or --urls=<url>), else PELSARA_API_LISTEN, else http://127.0.0.1:5080.
// Data folder: PELSARA_API_DATA, else ./.apidata in the working folder.
using System;
using System.IO;

namespace PelsaraApi
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string url = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                {
                    url = args[i + 1];
                }
                else if (args[i].StartsWith("--urls="))
                {
                    url = args[i].Substring("--urls=".Length);
                }
            }

            url = url ?? Environment.GetEnvironmentVariable("PELSARA_API_LISTEN") ?? "http://127.0.0.1:5080";
            string dataDir = Environment.GetEnvironmentVariable("PELSARA_API_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), ".apidata");

            PelsaraApiServer.Build(url, dataDir).Run();
        }
    }
}
