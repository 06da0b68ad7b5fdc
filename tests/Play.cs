using System;
using System.IO;
using WelnerixHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welnerix.Tests
{
    /// <summary>Starts the host on the demo scene, with the lines a test adds to it.</summary>
    public static class Play
    {
        public static Host Start(string extra = "")
        {
            return new Host(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "scene.txt")) + "\n" + extra);
        }
    }
}
