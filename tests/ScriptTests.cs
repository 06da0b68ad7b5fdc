/*
 * Checks how event scripts read and write local, internal and global values, run under view
 * conditions, wait across frames, repeat and use the scripting helpers, by starting the host on
 * scene text and reading its log output. Each test builds its scene from the Values constant or
 * from Obj snippets and starts it with Play.Start inside a using block. Host.Output and
 * host.Do("wait ...") return the lines logged so far or during that wait. Logs turns those lines
 * into plain messages, and Ev and Value then fetch the stored nodes to check what the scripts
 * wrote back.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using WelnerixHost;
using Xunit;

namespace Welnerix.Tests
{
    /// <summary>Event scripts, their Lua and the variables they see, run by the host on the demo scene.</summary>
    public class ScriptTests
    {
        /// <summary>
        /// Scripter holds one local of each type number, and each is checked through its own field:
        /// 0 s_value, 1 o_value, 2 f_value, 3 go_value, 4 v3_value, 5 v2_value, 6 b_value, 7
        /// audio_value. The string values contain apostrophes, while the script quotes its Lua
        /// strings with single quotes. OnStart logs three strings before it changes anything, then
        /// rewrites every value once.
        /// </summary>
        const string Values = @"
asset Beep AudioClip
@/Welnerix
  .WelnerixCommon.GlobalValues += EvNode{varname = ""gf"", type = 2, f_value = 2.5}
  .WelnerixCommon.GlobalValues += EvNode{varname = ""gs"", type = 0, s_value = ""it's""}
Scripter [WelnerixEvent]
  .position = (20, 0, 20)
  .WelnerixEvent.LocalValues += EvNode{varname = ""s"", type = 0, s_value = ""Don't""}
  .WelnerixEvent.LocalValues += EvNode{varname = ""f"", type = 2, f_value = 1.5}
  .WelnerixEvent.LocalValues += EvNode{varname = ""b"", type = 6}
  .WelnerixEvent.LocalValues += EvNode{varname = ""v2"", type = 5, v2_value = (1, 2)}
  .WelnerixEvent.LocalValues += EvNode{varname = ""v3"", type = 4}
  .WelnerixEvent.LocalValues += EvNode{varname = ""go"", type = 3}
  .WelnerixEvent.LocalValues += EvNode{varname = ""ev"", type = 1}
  .WelnerixEvent.LocalValues += EvNode{varname = ""ac"", type = 7, audio_value = $Beep}
  .WelnerixEvent.InternalValues += EvNode{varname = ""note"", type = 0, s_value = ""l'eau""}
  .WelnerixEvent.InternalValues += EvNode{varname = ""hp"", type = 2, f_value = 0.25}
  .WelnerixEvent.Events += UINode{Name = ""OnStart"", Instructions = ""this:Log(s..' '..note..' '..gs) f = f + 1 s = s..'!' b = not b v2.y = 5 v3 = this.transform.position go = this.gameObject ev = selected ac = nil note = note..'?' hp = hp * 2 gf = gf * 2 gs = gs..'.'""}
";

        /// <summary>
        /// Keeps only lines that start with "Log string:" and cuts off those 11 characters, so "Log
        /// string:it's" becomes "it's". Lines from logging a non-string, such as "Log
        /// GameObject:Helper", are dropped, so tests that need those read the raw output instead.
        /// </summary>
        static List<string> Logs(List<string> seen)
        {
            return seen.Where(s => s.StartsWith("Log string:")).Select(s => s.Substring(11)).ToList();
        }

        static WelnerixEvent Ev(string name) { return GameObject.Find(name).GetComponent<WelnerixEvent>(); }

        /// <summary>
        /// First throws if no node has that name, and with duplicate names the earliest node wins.
        /// </summary>
        static EvNode Value(List<EvNode> list, string name) { return list.First(v => v.varname == name); }

        /// <summary>A scene object whose events are given as (name, instructions) pairs, with extra member lines.</summary>
        static string Obj(string name, string members, params string[] events)
        {
            // Every object is placed at (20, 0, 20). The members text is appended as it stands, so
            // each of its lines must already be indented and end in a newline.
            string s = "\n" + name + " [WelnerixEvent]\n  .position = (20, 0, 20)\n" + members;
            // The events arrive in pairs, a name at the even index and its instructions right
            // after it, so an odd count fails on events[i + 1]. The instructions go between double
            // quotes without escaping, which is why the scripts here use only single-quoted Lua
            // strings.
            for (int i = 0; i < events.Length; i += 2)
                s += "  .WelnerixEvent.Events += UINode{Name = \"" + events[i] + "\", Instructions = \"" + events[i + 1] + "\"}\n";
            return s;
        }

        [Fact]
        public void EventSeesAndWritesBackValuesOfEveryType()
        {
            using (Host host = Play.Start(Values))
            {
                // The log holds the values as read before the script changed them: s, the internal
                // note and the global gs.
                Assert.Contains("Don't l'eau it's", Logs(host.Output()));
                WelnerixEvent e = Ev("Scripter");
                Assert.Equal("Don't!", Value(e.LocalValues, "s").s_value);
                // The value 1.5 plus 1 gives 2.5, and the string above gained its "!" the same
                // way.
                Assert.Equal(2.5f, Value(e.LocalValues, "f").f_value);
                Assert.True(Value(e.LocalValues, "b").b_value);
                // Only y was assigned, so x keeps its 1.
                Assert.Equal(new Vector2(1, 5), Value(e.LocalValues, "v2").v2_value);
                // This is this.transform.position, which is the (20, 0, 20) given on the position
                // line.
                Assert.Equal(new Vector3(20, 0, 20), Value(e.LocalValues, "v3").v3_value);
                Assert.Same(e.gameObject, Value(e.LocalValues, "go").go_value);
                // In this scene, selected is expected to be the Player's event.
                Assert.Same(Ev("Player"), Value(e.LocalValues, "ev").o_value);
                // Assigning nil in Lua clears the stored clip.
                Assert.Null(Value(e.LocalValues, "ac").audio_value);
                Assert.Equal("l'eau?", Value(e.InternalValues, "note").s_value);
                Assert.Equal(0.5f, Value(e.InternalValues, "hp").f_value);
                // The global 2.5 doubled gives 5, so writes from an object's script reach the
                // WelnerixCommon globals.
                Assert.Equal(5f, Value(WelnerixCommon.Instance.GlobalValues, "gf").f_value);
                Assert.Equal("it's.", Value(WelnerixCommon.Instance.GlobalValues, "gs").s_value);
            }
        }

        [Fact]
        public void CommaDecimalCultureGivesTheSameValues()
        {
            // Under pl-PL, numbers are written with a decimal comma. The finally block restores
            // the saved culture even when an assertion fails, so later tests run under the
            // original culture.
            CultureInfo was = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
            try
            {
                // The scene adds a global gh and a Talker whose quest dialog has its own local d.
                // The Talker's OnStart makes that quest the current dialog and evaluates an implif
                // condition mixing d with gh, so both the dialog local and the global must parse
                // to 0.5 and 0.75.
                using (Host host = Play.Start(Values + "@/Welnerix\n  .WelnerixCommon.GlobalValues += EvNode{varname = \"gh\", type = 2, f_value = 0.75}\n"
                    + Obj("Talker", "  .WelnerixEvent.Quests += WelnerixDialog{LocalValues = [EvNode{varname = \"d\", type = 2, f_value = 0.5}]}\n",
                        "OnStart", "this.pv.Curr_Dialog = this.Quests[0] this:Log('dialog '..tostring(this.pv:implif('d == 0.5 and gh == 0.75')))")))
                {
                    // These are the same 2.5, 0.5 and 5 that the invariant-culture test expects.
                    Assert.Equal(2.5f, Value(Ev("Scripter").LocalValues, "f").f_value);
                    Assert.Equal(0.5f, Value(Ev("Scripter").InternalValues, "hp").f_value);
                    Assert.Equal(5f, Value(WelnerixCommon.Instance.GlobalValues, "gf").f_value);
                    Assert.Contains("dialog true", Logs(host.Output()));
                }
            }
            finally { CultureInfo.CurrentCulture = was; }
        }

        [Fact]
        public void ConditionReadsThisOfItsOwnObject()
        {
            // {0} is replaced with true or false per door. Obj appends its own unconditioned
            // OnStart after these members, so each door has two OnStart events.
            string open = "  .WelnerixEvent.LocalValues += EvNode{varname = \"open\", type = 6, b_value = {0}}\n"
                + "  .WelnerixEvent.Events += UINode{Name = \"OnStart\", ViewConditions = \"if not this:GetBoolLocalValues('open') then return false end\", Instructions = \"this:Log(this.name..' open')\"}\n";
            using (Host host = Play.Start(Obj("DoorA", open.Replace("{0}", "true"), "OnStart", "this:Log(this.name..' shut')")
                + Obj("DoorB", open.Replace("{0}", "false"), "OnStart", "this:Log(this.name..' shut')")))
            {
                List<string> logs = Logs(host.Output());
                // The condition's this is the door that owns it, so DoorA sees its own open =
                // true.
                Assert.Contains("DoorA open", logs);
                // DoorB's conditioned event is skipped, while its unconditioned one still logs
                // "shut".
                Assert.Contains("DoorB shut", logs);
                Assert.DoesNotContain("DoorB open", logs);
            }
        }

        [Fact]
        public void WaitingScriptsKeepTheirOwnSlotsAndAllFinish()
        {
            // OnStart has finished by the Caller's second resume, so its slot (just below the Caller's) is reported free.
            // The demo's pistol is left out: its scripts at the start would take slots of the ten.
            using (Host host = Play.Start("@/Pistol\n  .active = false\n" + Obj("Waiter", "",
                "OnStart", "this:CallEvent('Caller', '')",
                "Caller", "coroutine.yield() coroutine.yield() this:CallEvent('W1', '') this:CallEvent('W2', '') coroutine.yield() this:Log('caller done')",
                "W1", "coroutine.yield() this:Log('w1 done')",
                "W2", "coroutine.yield() coroutine.yield() this:Log('w2 done')")))
            {
                // Every script is still waiting after boot. In the 0.3 s wait, W1 needs one more
                // resume, Caller one and W2 two, and the expected order is W1, Caller, W2.
                Assert.DoesNotContain(Logs(host.Output()), l => l.EndsWith("done"));
                Assert.Equal(new[] { "w1 done", "caller done", "w2 done" }, Logs(host.Do("wait 0.3")).Where(l => l.EndsWith("done")));
            }
        }

        [Fact]
        public void FinishedScriptsFreeTheirSlotsSoWaitingOnesStartedAtBootFinish()
        {
            // With the demo's own, more than ten scripts start in the first frame; only the board's and these six wait.
            using (Host host = Play.Start(string.Concat(Enumerable.Range(1, 6).Select(i => Obj("Waiter" + i, "", "OnStart", "coroutine.yield() this:Log(this.name..' done')")))))
            {
                // All six finish, so slots freed by the scripts that ended let the waiting ones
                // run on.
                Assert.Equal(6, Logs(host.Output()).Count(l => l.EndsWith(" done")));
            }
        }

        [Fact]
        public void AwakeEventRunsByItsCondition()
        {
            // Sleeper gets two OnAwake events. The first one's condition returns false for an
            // object named Sleeper, so only the second, added by Obj, may log.
            using (Host host = Play.Start(Obj("Sleeper", "  .WelnerixEvent.Events += UINode{Name = \"OnAwake\", ViewConditions = \"if this.name == 'Sleeper' then return false end\", Instructions = \"this:Log('woken')\"}\n",
                "OnAwake", "this:Log('slept on')")))
            {
                List<string> logs = Logs(host.Output());
                Assert.Contains("slept on", logs);
                Assert.DoesNotContain("woken", logs);
            }
        }

        [Fact]
        public void RepeatingEventRunsEveryPeriodAfterItsStart()
        {
            // n is given no f_value and counts from 0, as the final value of 3 after three ticks
            // shows. OnStart starts Tick once, with a first run at 0.5 s and then one every 0.5 s.
            using (Host host = Play.Start(Obj("Clock", "  .WelnerixEvent.LocalValues += EvNode{varname = \"n\", type = 2}\n"
                + "  .WelnerixEvent.Events += UINode{Name = \"Tick\", repeat = true, repeat_start = 0.5, repeat_period = 0.5, Instructions = \"n = n + 1 this:Log('tick '..n)\"}\n",
                "OnStart", "this:CallEvent('Tick', '')")))
            {
                // Nothing ticks within the first 0.4 s.
                Assert.DoesNotContain(Logs(host.Do("wait 0.4")), l => l.StartsWith("tick"));
                // By 1.6 s in all, ticks fall at 0.5, 1.0 and 1.5, which gives exactly three.
                Assert.Equal(new[] { "tick 1", "tick 2", "tick 3" }, Logs(host.Do("wait 1.2")).Where(l => l.StartsWith("tick")));
                Assert.Equal(3f, Value(Ev("Clock").LocalValues, "n").f_value);
            }
        }

        [Fact]
        public void VariableApiSetsGetsAndRemovesValues()
        {
            // A Temporary value (options 2) is seen by the next script, then dropped after it.
            using (Host host = Play.Start("@/Welnerix\n  .WelnerixCommon.GlobalValues += EvNode{varname = \"gb\", type = 6, b_value = true}\n"
                + Obj("Keeper", "  .WelnerixEvent.InternalValues += EvNode{varname = \"tmp\", type = 2, f_value = 1, options = 2}\n",
                "OnStart", "this:SetFloatInternalValues('keep', 7 + tmp) this:SetBoolInternalValues('flag', true) "
                + "this:SetWelnerixInternalValues('friend', selected) this:SetVector3InternalValues('spot', this.transform.position) this:RemoveInternalValues('flag') "
                + "this:Log(tostring(this:GetBoolInternalValues('flag'))..' '..this:GetWelnerixInternalValues('friend').FullName..' '..App:GetWelnerixForLua('selected').FullName..' '..tostring(App:GetBoolGlobalValues('gb')))")))
            {
                // flag was removed, so its getter gives false. friend was set to selected, whose
                // FullName is Hero, as is App's selected, and the global gb is true.
                Assert.Contains("false Hero Hero true", Logs(host.Output()));
                WelnerixEvent e = Ev("Keeper");
                // The expected 8 is 7 plus tmp's 1, read while tmp still existed.
                Assert.Equal(8f, Value(e.InternalValues, "keep").f_value);
                Assert.Equal(new Vector3(20, 0, 20), Value(e.InternalValues, "spot").v3_value);
                // flag is gone after RemoveInternalValues, and tmp is gone because it is
                // Temporary.
                Assert.DoesNotContain(e.InternalValues, v => v.varname == "flag" || v.varname == "tmp");
            }
        }

        [Fact]
        public void ClassValueChangeRunsOnChangeAndReturnsTheNewValue()
        {
            // Fighter has the template "stats" with class "hero", holding hp 50 and a title with
            // no type. The class has an OnChange_hp event that reads hp back.
            using (Host host = Play.Start(Obj("Fighter", "  .WelnerixEvent.classTemplates += WelnerixCTemplate{template_symbol = \"stats\", values = [WelnerixClasses{class_symbol = \"hero\", "
                + "LocalValues = [EvNode{varname = \"hp\", type = 2, f_value = 50}, EvNode{varname = \"title\"}], Events = [UINode{Name = \"OnChange_hp\", Instructions = \"this:Log('hp now '..this:GetClassValueAsFloat('hero', 'hp'))\"}]}]}\n",
                "OnStart", "this:SetClassValueAsString('hero', 'title', 'Sir') local hp = this:ChangeClassValueAsFloat('hero', 'hp', -10) "
                + "this:Log('got '..hp..' '..this:GetTValueAsString('stats', 'hero', 'title')..' '..tostring(this:ExistClass('hero'))..' '..tostring(this:ExistClassAttribute('hero', 'mp'))..' '..this:ChangeClassValueAsFloat('mage', 'hp', 1))")))
            {
                // The change of -10 runs OnChange_hp before the script's own log, and both see 40.
                // ChangeClassValueAsFloat returns the new value, "mp" is not an attribute, and
                // changing the absent class "mage" returns 0. Lua prints these floats with ".0".
                Assert.Equal(new[] { "hp now 40.0", "got 40.0 Sir true false 0.0" }, Logs(host.Output()).Where(l => l.StartsWith("hp") || l.StartsWith("got")));
            }
        }

        [Fact]
        public void SuppliesAreReadSetAndChanged()
        {
            using (Host host = Play.Start(Obj("Miner", "  .WelnerixEvent.Supplies += WelnerixIngredient{symbol = \"gold\", quantity = 10}\n",
                "OnStart", "this:ChangeResource('gold', 5) this:SetResource('wood', 3) this:Log('gold '..this:GetResource('gold')..' wood '..this:GetResource('wood'))")))
            {
                // Gold goes from 10 plus 5 to 15. The test expects wood, which is not among the
                // Supplies, to still read 0 after SetResource.
                Assert.Contains("gold 15.0 wood 0.0", Logs(host.Output()));
            }
        }

        [Fact]
        public void LuaHelpersCallFunctionsLogAndRunScripts()
        {
            // The TextAsset defines Double and is added to the global LuaFunctions. Call returns
            // an array, so r[0] is 42. Calling the absent Nope doesn't stop the script. DoScript
            // leaves a Lua global scripted = 4.
            using (Host host = Play.Start("asset Funcs TextAsset\n  .m_Text = \"function Double(x) return x * 2 end\"\n@/Welnerix\n  .WelnerixCommon.LuaFunctions += $Funcs\n"
                + Obj("Helper", "", "OnStart", "local r = this:Call('Double', 21) this:Call('Nope') this.pv:DoScript('scripted = Double(2)') "
                + "this:Log('r '..r[0]..' scripted '..scripted) this:Log(this.gameObject) this:CallEvent('Nothing', [[this:Log('extra')]])")))
            {
                List<string> seen = host.Output();
                Assert.Contains("Log string:r 42 scripted 4", seen);
                // Logging a GameObject gives a "Log GameObject:" line, which Logs would drop, so
                // the raw output is searched.
                Assert.Contains("Log GameObject:Helper", seen);
                // CallEvent with the absent event name Nothing still runs the script passed as its
                // second argument.
                Assert.Contains("Log string:extra", seen);
            }
        }

        [Fact]
        public void CallOnAMissingFunctionGivesAnEmptyArrayAndMyCoroutineNothing()
        {
            using (Host host = Play.Start(Obj("Asker", "", "OnStart", "this:Log('got '..this:Call('nosuch', 1).Length)")))
            {
                // The missing function gives an array of length 0 rather than an error.
                Assert.Contains("got 0", Logs(host.Output()));
                // Once OnStart is over, the object's MyCoroutine is expected to return null.
                Assert.Null(Ev("Asker").MyCoroutine());
            }
        }
    }
}
