// The start: loads the scene and plays it, one device action a line from standard input.
using System;
using System.IO;

namespace WelnerixHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string scene = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "scene.txt");
            using (Host host = new Host(File.ReadAllText(scene)))
            {
                foreach (string s in host.Output()) Console.WriteLine(s);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                    Console.WriteLine("> " + line);
                    foreach (string s in host.Do(line)) Console.WriteLine("  " + s);
                }
            }
        }
    }
}
