// Stand-in for the Windows Phone device: PHONE_HOME (default ./phone) holds its pictures and Start screen; the argument is the uri to start at.
using System;
using System.IO;
using System.Reflection;

namespace WindowsPhone
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string home = Environment.GetEnvironmentVariable("PHONE_HOME") ?? "phone";
            new Phone(Path.GetFullPath(home), Console.In, Console.Out).Run(Assembly.Load("PictureCutter"), args.Length > 0 ? args[0] : null);
        }
    }
}
