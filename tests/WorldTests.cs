using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Welnerix.Tests
{
    /// <summary>
    /// xUnit tests that drive a scene through Play.Start, feed it input lines with host.Do and
    /// check the log lines each step returns; each test disposes its host through a using block.
    /// </summary>
    public class WorldTests
    {
        [Fact]
        public void ClickOnPersonRunsOnClickAndShowsItsMenu()
        {
            using (var host = Play.Start())
            {
                List<string> seen = host.Do("click Anna");
                Assert.Contains("Log string:hello from Anna", seen);
                Assert.Contains("shown: /Welnerix/WelnerixGUI/Canvas Object Action/MenuForObject", seen);
                // After the click, Anna is first in both the Clicked and Selected lists of the
                // WelnerixCommon instance, and her WelnerixEvent records her as LastClickedObject.
                WelnerixCommon pv = WelnerixCommon.Instance;
                Assert.Equal("Anna", pv.Clicked[0].name);
                Assert.Equal("Anna", pv.Selected[0].GetComponent<WelnerixEvent>().GetWelnerixInternalValues("LastClickedObject").name);
            }
        }

        /// <summary>
        /// A scene snippet for Bob: his components, dotted property settings and one menu entry
        /// whose instructions log 'Bob waves'; later tests pass it to Play.Start.
        /// </summary>
        const string Bob = @"
Bob [WelnerixEvent, CapsuleCollider]
  .tag = PersonWelnerix
  .layer = 8
  .position = (-3, 0, 3)
  .WelnerixEvent.Menu += UINode{Name = ""Wave"", Instructions = ""this:Log('Bob waves')""}";

        [Fact]
        public void MenuButtonRunsItsEntryOnceHoweverOftenTheMenuWasFilled()
        {
            using (var host = Play.Start(Bob))
            {
                host.Do("click Bob");
                host.Do("click Bob");
                // Bob is clicked twice first, so Assert.Single checks that Button0 gives exactly
                // one matching log line.
                List<string> seen = host.Do("press Canvas Object Action/MenuForObject/Button0");
                Assert.Single(seen, "Log string:Bob waves");
            }
        }

        [Fact]
        public void DoubleClickAndLongPressRunTheirEvents()
        {
            using (var host = Play.Start(Bob + @"
  .WelnerixEvent.Events += UINode{Name = ""OnClick"", Instructions = ""this:Log('Bob click')""}
  .WelnerixEvent.Events += UINode{Name = ""OnDoubleClick"", Instructions = ""this:Log('Bob double')""}
  .WelnerixEvent.Events += UINode{Name = ""OnLongClick"", Instructions = ""this:Log('Bob long')""}"))
            {
                List<string> seen = new List<string>();
                // The second quick click logs only the double event; after the one-second gap,
                // holding Fire1 for 1.2 seconds logs a click and then the long event.
                foreach (string line in new[] { "click Bob", "click Bob", "wait 1", "hold Fire1", "wait 1.2", "release Fire1" })
                    seen.AddRange(host.Do(line));
                // Filtering on the Bob prefix keeps only these events' logs for the ordered
                // comparison.
                Assert.Equal(new[] { "Log string:Bob click", "Log string:Bob double", "Log string:Bob click", "Log string:Bob long" }, seen.FindAll(s => s.StartsWith("Log string:Bob")));
            }
        }

        [Fact]
        public void ClickOnGroundWalksThePlayerThere()
        {
            using (var host = Play.Start())
            {
                host.Do("click 0 0 6");
                // The WelnerixCommon transform jumps to the clicked point at once, while the
                // player only has to be within 1.5 units after four seconds.
                Assert.True((WelnerixCommon.Instance.transform.position - new Vector3(0, 0, 6)).magnitude < 0.01f);
                host.Do("wait 4");
                Vector3 at = GameObject.Find("Player").transform.position;
                Assert.True((at - new Vector3(0, 0, 6)).magnitude <= 1.5f, "player at " + at);
            }
        }

        [Fact]
        public void AxesMoveThePlayerRelativeToTheCamera()
        {
            using (var host = Play.Start())
            {
                host.Do("axis Horizontal 1");
                host.Do("wait 1");
                Vector3 at = GameObject.Find("Player").transform.position;
                // One second of full Horizontal input must move the player more than 2 units along
                // x with almost no z drift.
                Assert.True(at.x > 2f && Mathf.Abs(at.z) < 0.1f, "player at " + at);
            }
        }

        [Fact]
        public void AnAxisLetGoAtZeroFollowsItsKeysAgainAndAPointBehindTheCameraIsNotClicked()
        {
            using (var host = Play.Start())
            {
                host.Do("axis Horizontal 1");
                // Setting the axis back to 0 lets the D key drive Horizontal again, as the check
                // below shows.
                host.Do("axis Horizontal 0");
                host.Do("hold D");
                host.Do("wait 1");
                host.Do("release D");
                Vector3 at = GameObject.Find("Player").transform.position;
                Assert.True(at.x > 2f, "player at " + at);
                Assert.Contains("0 30 0 is not in front of the camera", host.Do("click 0 30 0"));
                host.Do("wait 1");
                // The rejected click must not move the player, so the position stays exactly the
                // same after waiting.
                Assert.Equal(at, GameObject.Find("Player").transform.position);
            }
        }
    }
}
