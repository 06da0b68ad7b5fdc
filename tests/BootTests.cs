using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Welnerix.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootRunsAwakeAndStartEvents()
        {
            using (var host = Play.Start())
            {
                List<string> seen = host.Boot;
                Assert.Contains("Log string:hero ready", seen);
                Assert.NotNull(WelnerixCommon.Instance.welnerixDB);
                Assert.NotSame(Resources.Load("WelnerixDB"), WelnerixCommon.Instance.welnerixDB);
            }
        }
    }
}
