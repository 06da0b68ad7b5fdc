/*
 * Builds small scenes as text, starts them through the host and checks movement, ragdolls, aiming,
 * HUDs, cameras, spawning and the script helpers by reading positions, components and the logged
 * output. Start prefixes every scene with lines that empty the Player's Detectors list, then
 * appends the caller's text. On, Director, Doll and the Pump and Trinket constants are joined by
 * plain string concatenation, so each piece must end where the next one can begin. Go and Pos look
 * objects up by path in SceneLoader.Objects, so they read whatever scene the latest Start loaded.
 * Each test disposes its host through using.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelnerixHost;
using Xunit;

namespace Welnerix.Tests
{
    /// <summary>Movement, ragdoll, look, HUD, camera and helper jobs, run by event scripts and input lines.</summary>
    public class HelperTests
    {
        /// <summary>The demo scene, with the player's trigger sphere left out so that rays from the camera pass it.</summary>
        static Host Start(string extra) { return Play.Start("@/Player\n  .WelnerixEvent.Detectors = []\n" + extra); }
        /// <summary>
        /// Paths are written as in the scene text, either bare for a root object ("Walker") or with
        /// a leading slash for a child ("/Route/A").
        /// </summary>
        static GameObject Go(string path) { return SceneLoader.Objects[path]; }
        static Vector3 Pos(string path) { return Go(path).transform.position; }
        /// <summary>
        /// Both arguments are copies because Vector3 is a struct, so zeroing y here leaves the
        /// caller's vectors alone; for example (3, 5, 4) and (0, -2, 0) give a flat distance of 5.
        /// </summary>
        static float Flat(Vector3 a, Vector3 b) { a.y = b.y = 0; return (a - b).magnitude; }
        /// <summary>
        /// Only checks that each line is present somewhere in seen; order, duplicates and extra
        /// lines are not checked.
        /// </summary>
        static void Saw(List<string> seen, params string[] lines) { foreach (string l in lines) Assert.Contains(l, seen); }

        /// <summary>An event of the object above; `at` makes it run once, `at` seconds after the first CallEvent.</summary>
        static string On(string ev, string lua, string at = null)
        {
            // With at = "0.5" this yields "repeat = true, repeat_start = 0.5, repeat_period = 100,
            // ". The period of 100 outlasts every wait in these tests, so the event runs once. Two
            // tests Replace that exact text to make it repeat, so the wording must not change.
            string repeat = at == null ? "" : "repeat = true, repeat_start = " + at + ", repeat_period = 100, ";
            // The Lua goes between escaped double quotes without further escaping, so scripts
            // passed here use single quotes for their own strings. The leading newline and
            // two-space indent attach the event to the object written just before.
            return "\n  .WelnerixEvent.Events += UINode{Name = \"" + ev + "\", " + repeat + "Instructions = \"" + lua + "\"}\n";
        }

        /// <summary>A script object whose OnStart runs lua, with the named scene objects as Lua locals.</summary>
        static string Director(string lua, params string[] locals)
        {
            // The header line has no indent, so the Director is created as a root object.
            string s = "Director [WelnerixEvent]\n";
            // The Lua local is the last path segment in lower case: "/Shelf/Jar" becomes "jar" and
            // "CutCam" becomes "cutcam". With no slash, LastIndexOf returns -1, so Substring(0)
            // keeps the whole name.
            foreach (string l in locals) s += "  .WelnerixEvent.LocalValues += EvNode{varname = \"" + l.Substring(l.LastIndexOf('/') + 1).ToLower() + "\", type = 3, go_value = @" + l + "}\n";
            return s + On("OnStart", lua);
        }

        /// <summary>A body whose bones rest on its capsule, with the feet and toes the stand-up reads and its agent on a child.</summary>
        static string Doll(int y, string events)
        {
            // The $$ raw string interpolates only {{...}}. The bone heights are built as text, so
            // "{{y + 1}}.25" gives 1.25 for y = 0 and 3.25 for y = 2: each bone sits y + 1.25 or y
            // + 1.75 up, with the two 0.5 boxes stacked. The blank line before the closing quotes
            // makes the text end in a newline.
            return $$"""
                Doll [WelnerixEvent, CapsuleCollider, Animator]
                  .position = (-6, {{y}}, 6)
                  .CapsuleCollider.center = (0, 0.5, 0)
                  .CapsuleCollider.height = 1
                {{events}}
                  Legs [NavMeshAgent]
                  Hips [Rigidbody, BoxCollider]
                    .position = (-6, {{y + 1}}.25, 6)
                    .BoxCollider.size = (0.5, 0.5, 0.5)
                  Head [Rigidbody, BoxCollider]
                    .position = (-6, {{y + 1}}.75, 6)
                    .BoxCollider.size = (0.5, 0.5, 0.5)
                  LeftFoot
                  RightFoot
                  LeftToes
                  RightToes

                """;
        }

        /// <summary>
        /// The blank line before the closing quotes makes the constant end in a newline, so text
        /// added after it starts on its own line.
        /// </summary>
        const string Pump = """
            Pump [WelnerixEvent, CapsuleCollider]
              .layer = 8
              .position = (-6, 0, 6)

            """;

        /// <summary>
        /// Declared with the prefab keyword; the spawn test expects IsPrefab to report true for it.
        /// </summary>
        const string Trinket = """
            prefab Trinket [WelnerixEvent]

            """;

        /// <summary>
        /// Walker (stopping distance 1) and Dog (CloseTo at 2, stopping distance 1.5) must end
        /// inside those distances from the Pump. Halted starts about 10.2 flat units away (dx 2, dz
        /// 10) and stops after 0.5 s, so the 7 to 10 range shows it moved but did not arrive.
        /// </summary>
        [Fact]
        public void GoToAndCloseToWalkThereAndStopMoveHalts()
        {
            using Host host = Start(Pump + """
            Walker [WelnerixEvent, CapsuleCollider, ThirdPersonCharacter, NavMeshAgent]
              .position = (-6, 0, -4)
              .NavMeshAgent.stoppingDistance = 1
            """ + On("OnStart", "this:GoTo(this.pv:Find('Pump'))") + """
            Dog [WelnerixEvent, NavMeshAgent]
              .position = (4, 0, 6)
              .NavMeshAgent.stoppingDistance = 1.5
            """ + On("OnStart", "this:CloseTo(this.pv:Find('Pump'), 2)") + """
            Halted [WelnerixEvent, CapsuleCollider, ThirdPersonCharacter, NavMeshAgent]
              .position = (-8, 0, -4)
            """ + On("OnStart", "this:GoTo(this.pv:Find('Pump')) this:CallEvent('Halt')") + On("Halt", "this:StopMove()", "0.5"));
            // The raw-string pieces above end without a newline, which is why each On call starts
            // with one.
            host.Do("wait 4");
            Assert.InRange(Flat(Pos("Walker"), Pos("Pump")), 0.9f, 1.5f);
            Assert.InRange(Flat(Pos("Dog"), Pos("Pump")), 1.4f, 2f);
            Assert.InRange(Flat(Pos("Halted"), Pos("Pump")), 7f, 10f);
            // Each agent's target must be cleared, both after arriving and after StopMove.
            Assert.All(new[] { "Walker", "Dog", "Halted" }, n => Assert.Null(Go(n).GetComponent<WelnerixEvent>().target));
        }

        /// <summary>
        /// The Sentry starts at (5, 0, 3), about 4.2 flat units from A (8, 0, 0) and from B (8, 0,
        /// 6), so it begins the patrol near neither point.
        /// </summary>
        [Fact]
        public void OnPathPatrolsThePath()
        {
            using Host host = Start("""
            Route [WelnerixPath]
              .WelnerixPath.pathelements += @/Route/A
              .WelnerixPath.pathelements += @/Route/B
              A
                .position = (8, 0, 0)
              B
                .position = (8, 0, 6)
            Sentry [WelnerixEvent, CapsuleCollider, ThirdPersonCharacter, NavMeshAgent]
              .position = (5, 0, 3)
              .WelnerixEvent.path = @Route
            """ + On("OnStart", "this:SetState('on path')"));
            // A point is recorded when the Sentry comes within 0.3 flat units of it, and repeated
            // frames at the same point count once. The first three visits must alternate starting
            // with A; any later visits are ignored by Take(3).
            List<string> visits = new List<string>();
            for (int i = 0; i < 300; i++)
            {
                host.Frame();
                string at = Flat(Pos("Sentry"), Pos("/Route/A")) < 0.3f ? "A" : Flat(Pos("Sentry"), Pos("/Route/B")) < 0.3f ? "B" : null;
                if (at != null && (visits.Count == 0 || visits.Last() != at)) visits.Add(at);
            }
            Assert.Equal(new[] { "A", "B", "A" }, visits.Take(3));
        }

        /// <summary>
        /// Idler has no target while the Horizontal axis is held at 1, so its x staying at -4 shows
        /// the 2D character ignores the keys.
        /// </summary>
        [Fact]
        public void Character2DWalksToItsTargetIgnoresKeysAndKeepsItsTextAbove()
        {
            using Host host = Start("""
            @/Welnerix/WelnerixGUI
              RunnerLabel [Text]
            Post [WelnerixEvent]
              .position = (4, 0, 0)
            Idler [WelnerixEvent, PlatformerCharacter2D]
              .position = (-4, 0, -4)
            Runner [WelnerixEvent, PlatformerCharacter2D, BoxCollider2D]
              .position = (-4, 0, 0)
              .BoxCollider2D.size = (1, 2)
              .WelnerixEvent.TextObject = @/Welnerix/WelnerixGUI/RunnerLabel
            """ + On("OnStart", "this:GoTo(this.pv:Find('Post'))"));
            host.Do("axis Horizontal 1");
            host.Do("wait 2");
            Assert.Equal(-4f, Pos("Idler").x);
            Assert.Null(Go("Runner").GetComponent<WelnerixEvent>().target);
            Assert.InRange(Pos("Post").x - Pos("Runner").x, 0.5f, 1.5f);
            // The runner's 1 by 2 collider spans from its position to one unit right and two up.
            // The label's y must equal the midpoint of those two points' screen heights to two
            // decimals.
            float bottom = Camera.main.WorldToScreenPoint(Pos("Runner")).y, top = Camera.main.WorldToScreenPoint(Pos("Runner") + new Vector3(1, 2, 0)).y;
            Assert.Equal((bottom + top) / 2, Pos("/Welnerix/WelnerixGUI/RunnerLabel").y, 2);
        }

        /// <summary>
        /// The machine starts as "calm". GetStateMachine on the unknown name "none" must give an
        /// empty string, so the log line reads "Angry//".
        /// </summary>
        [Fact]
        public void SetStateMachineRunsOnState()
        {
            using Host host = Start("""
            Mood [WelnerixEvent]
              .WelnerixEvent.SM_States += EvNode{varname = "mood", s_value = "calm"}
            """ + On("OnStart", "this:SetStateMachine('mood', 'Angry') this:Log(this:GetStateMachine('mood')..'/'..this:GetStateMachine('none')..'/')")
                + On("OnStateAngry", "this:Log('grr')"));
            List<string> seen = host.Output();
            // The range puts the "grr" line before the "Angry//" line. It also fails when either
            // is missing, because IndexOf returns -1: a missing "grr" is below 0, and a missing
            // "Angry//" makes the upper bound -2.
            Assert.InRange(seen.IndexOf("Log string:grr"), 0, seen.IndexOf("Log string:Angry//") - 1);
        }

        /// <summary>
        /// After 0.8 s the bones must lie stacked on the ground: Hips centred at 0.25 (half its 0.5
        /// box) and Head at 0.75 on top of it. The animator, capsule and child agent stay off while
        /// the ragdoll is active, and all return by 1.6 s.
        /// </summary>
        [Fact]
        public void RagdollFallsAndStandsUp()
        {
            using Host host = Start(Doll(0, On("OnStart", "this:SetRagdoll(true) this:AnalysisRagdoll(1)")));
            GameObject doll = Go("Doll");
            Animator animator = doll.GetComponent<Animator>();
            host.Do("wait 0.8");
            Assert.Equal(0.25f, Pos("/Doll/Hips").y, 3);
            Assert.Equal(0.75f, Pos("/Doll/Head").y, 3);
            Assert.False(animator.enabled || doll.GetComponent<CapsuleCollider>().enabled || Go("/Doll/Legs").GetComponent<NavMeshAgent>().enabled);
            host.Do("wait 0.8");
            Assert.Equal(0, doll.GetComponent<WelnerixEvent>().ragdolltype);
            Assert.True(animator.enabled && doll.GetComponent<CapsuleCollider>().enabled && Go("/Doll/Legs").GetComponent<NavMeshAgent>().enabled);
            // The hips' forward is level, not up: the face-down stand-up.
            Assert.Equal(2, animator.GetInteger("StandUp"));
            // Three more seconds must bring the StandUp parameter back to 0.
            host.Do("wait 3");
            Assert.Equal(0, animator.GetInteger("StandUp"));
        }

        /// <summary>
        /// The platform box is centred at y 1 with height 2, so its top is at y 2, where Doll(2,
        /// ...) puts the root. Trip repeats every 2 s from 0.5 s, so the doll falls at 0.5 s and
        /// again at 2.5 s.
        /// </summary>
        [Fact]
        public void RagdollAtSceneRootFallsAgainAndKeepsItsGround()
        {
            using Host host = Start("""
            Platform [BoxCollider]
              .position = (-6, 1, 6)
              .BoxCollider.size = (4, 2, 4)

            """ + Doll(2, On("OnStart", "this:CallEvent('Trip')") + On("Trip", "this:SetRagdoll(true) this:AnalysisRagdoll(1)", "0.5").Replace("repeat_period = 100", "repeat_period = 2")));
            // At 2.3 s the first fall is over: the root must be back at y 2 with its animator on.
            host.Do("wait 2.3");
            Assert.Equal(2f, Pos("Doll").y);
            Assert.True(Go("Doll").GetComponent<Animator>().enabled);
            // By 2.7 s the second Trip, at 2.5 s, must have turned the animator off again.
            host.Do("wait 0.4");
            Assert.False(Go("Doll").GetComponent<Animator>().enabled);
        }

        /// <summary>
        /// The demo's Ground object is switched off before the doll falls.
        /// </summary>
        [Fact]
        public void RagdollOverNoGroundStandsUpWhereItLies()
        {
            using Host host = Start("@/Ground\n  .active = false\n" + Doll(0, On("OnStart", "this:SetRagdoll(true) this:AnalysisRagdoll(1)")));
            // After 1.6 s the root must be at y 0, within 0.5 flat units of its start, and its
            // rotation must not contain NaN.
            host.Do("wait 1.6");
            Assert.Equal(0f, Pos("Doll").y);
            Assert.InRange(Flat(Pos("Doll"), new Vector3(-6, 0, 6)), 0f, 0.5f);
            Assert.False(float.IsNaN(Go("Doll").transform.rotation.w));
        }

        /// <summary>
        /// Clicking the Pump sets the click target, and "aim on" fires the Player's OnTPPShootMode,
        /// which logs LookAtTarget three times: with the click target, with the screen-centre
        /// setting on, and after LookAt(Pump) with the front setting on.
        /// </summary>
        [Fact]
        public void LookAtAndLookAtTargetOfClickCentreOrFront()
        {
            using Host host = Start(Pump + """
            @/Player
              .WelnerixEvent.setting_TargetByClick = true
              .WelnerixEvent.setting_TargetInTheMiddleOfTheScreen = false
            """ + On("OnTPPShootMode", "local f = function(v) this:Log(string.format('%.1f %.1f %.1f', v.x, v.y, v.z)) end "
                + "f(this:LookAtTarget()) this.setting_TargetInTheMiddleOfTheScreen = true f(this:LookAtTarget()) "
                + "this:LookAt(this.pv:Find('Pump')) this.setting_TargetAtTheFront = true f(this:LookAtTarget())"));
            host.Do("click Pump");
            List<string> seen = host.Do("aim on");
            // The two later logs are read at fixed offsets, so the three Log lines must come out
            // one after another. The second must have y 0.0 and may have any x and z; the third
            // must be exactly -3.5 0.0 3.5.
            int clicked = seen.IndexOf("Log string:-6.0 1.4 6.0");
            Assert.Matches(@"^Log string:\S+ 0\.0 \S+$", seen[clicked + 1]);
            Assert.Equal("Log string:-3.5 0.0 3.5", seen[clicked + 2]);
        }

        /// <summary>
        /// The Pay event runs once at 1 s: the Fountain loses one gold, the Lua global selected
        /// gains one and its hp becomes 80.
        /// </summary>
        [Fact]
        public void HudShowsSupplyAndClassValueOfPlayerOrOwner()
        {
            using Host host = Start("""
            @/Player
              .WelnerixEvent.classTemplates += WelnerixCTemplate{template_symbol = "stats", values = [WelnerixClasses{class_symbol = "body", LocalValues = [EvNode{varname = "hp", type = 2, f_value = 70}, EvNode{varname = "maxhp", type = 2, f_value = 200}]}]}
            Fountain [WelnerixEvent]
              .WelnerixEvent.Supplies += WelnerixIngredient{symbol = "gold", quantity = 50}
            """ + On("OnStart", "this:CallEvent('Pay')")
                + On("Pay", "this:ChangeResource('gold', -1) selected:ChangeResource('gold', 1) selected:SetClassValueAsFloat('body', 'hp', 80)", "1") + """
            GoldHud [WelnerixHud]
              .WelnerixHud.resource_symbol = "gold"
              Value [Text]
            FountainHud [WelnerixHud]
              .WelnerixHud.resource_symbol = "gold"
              .WelnerixHud.Owner = @Fountain
              Value [Text]
            HealthHud [WelnerixHud]
              .WelnerixHud.type = 1
              .WelnerixHud.class_symbol = "body"
              .WelnerixHud.class_varname = "hp"
              .WelnerixHud.max_class_symbol = "body"
              .WelnerixHud.max_class_varname = "maxhp"
              Value [Text]
              Bar [Slider]
            """);
            // GoldHud has no Owner and starts at 10, a value this scene text does not set.
            // HealthHud shows the Player's hp of 70, so a HUD without an Owner reads the Player.
            Saw(host.Output(), "/GoldHud/Value: 10", "/FountainHud/Value: 50", "/HealthHud/Value: 70");
            // After 1.2 s each HUD must have followed the Pay event: gold 10 to 11, the Fountain
            // 50 to 49, and hp 70 to 80.
            Saw(host.Do("wait 1.2"), "/GoldHud/Value: 11", "/FountainHud/Value: 49", "/HealthHud/Value: 80");
            Slider bar = Go("/HealthHud/Bar").GetComponent<Slider>();
            // HealthHud (type 1) must also drive its slider, with value taken from hp and maxValue
            // from maxhp.
            Assert.Equal(new[] { 80f, 200f }, new[] { bar.value, bar.maxValue });
        }

        /// <summary>
        /// Items is replaced with the Blaster alone and the demo Pistol is switched off, so the
        /// selected weapon is the Blaster with 12 rounds, using the "shells" supply the Player
        /// holds 40 of.
        /// </summary>
        [Fact]
        public void AmmoHudShowsSupplyNameAndItsOwnPicture()
        {
            using Host host = Start("""
            asset WelnerixDB WelnerixDB
              .supply += WelnerixSupply{symbol = "shells", name = "Shells", picture = $GoldIcon}
            Blaster [WelnerixEvent, WelnerixWeapon]
              .WelnerixEvent.Keywords = "weapon"
              .WelnerixEvent.currWeapon = @Blaster
              .WelnerixWeapon.AmmoSymbol = "shells"
              .WelnerixWeapon.currentRounds = 12
            @/Player
              .WelnerixEvent.Supplies += WelnerixIngredient{symbol = "shells", quantity = 40}
              .WelnerixEvent.Items = [EvNode{o_value = @Blaster, select = true}]
            @/Pistol
              .active = false
            AmmoHud [WelnerixHud]
              .WelnerixHud.type = 2
              .WelnerixHud.cw_name = true
              Total [Text]
              VTitle [Text]
              VCount_curr [Text]
              VImage [Image]
            """);
            // VTitle must show the supply's name "Shells" from the WelnerixDB entry, not its
            // symbol.
            Saw(host.Output(), "/AmmoHud/Total: 40", "/AmmoHud/VTitle: Shells", "/AmmoHud/VCount_curr: 12");
            host.Do("wait 0.1");
            // Assert.Same compares references, so the sprite must be the GoldIcon asset itself,
            // which is the picture set on the supply.
            Assert.Same(SceneLoader.Assets["GoldIcon"], Go("/AmmoHud/VImage").GetComponent<Image>().sprite);
        }

        /// <summary>
        /// The closing quotes of the raw string strip its last newline, so "\n" separates it from
        /// the Director header.
        /// </summary>
        [Fact]
        public void CameraSettingsAndMsgBoxUntilCancel()
        {
            using Host host = Start("""
            @/Welnerix
              .WelnerixCommon.MenuForAction = @/Welnerix/WelnerixGUI/ActionMenu
              .WelnerixCommon.ShowCursor = false
            @/Welnerix/WelnerixGUI
              ActionMenu
            Oak
            CutCam [Camera, WelnerixCameraSettings]
              .active = false
              .WelnerixCameraSettings.OffThisObj += @Oak
            """ + "\n" + Director("this.pv:ActiveObj(cutcam, true) this.pv:MsgBox('The bridge is out') this:CallEvent('Back')", "CutCam")
                + On("Back", "this.pv:ActiveObj(cutcam, false)", "1"));
            // At 0.2 s the cut camera is on: Oak (in OffThisObj) and the action menu must be
            // hidden, and the cursor visible even though ShowCursor is false.
            host.Do("wait 0.2");
            ModalPanel panel = ModalPanel.Instance();
            Assert.Equal("The bridge is out", panel.question.text);
            Assert.True(WelnerixCommon.Instance.CheckActiveWindows(""));
            Assert.False(Go("Oak").activeSelf || Go("/Welnerix/WelnerixGUI/ActionMenu").activeSelf);
            Assert.True(Cursor.visible);
            // Pressing the panel's Cancel button must hide the panel, show the action menu again
            // and clear the active-window check.
            List<string> seen = host.Do("press " + SceneLoader.Path(panel.cancelButton.gameObject));
            Saw(seen, "hidden: " + SceneLoader.Path(panel.modalPanelObject), "shown: /Welnerix/WelnerixGUI/ActionMenu");
            Assert.False(WelnerixCommon.Instance.CheckActiveWindows(""));
            host.Do("wait 0.1");
            // The cursor must be locked again by 0.1 s after the panel closes.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            // Back turns the cut camera off at 1 s, which must bring Oak back.
            host.Do("wait 1");
            Assert.True(Go("Oak").activeSelf);
        }

        /// <summary>
        /// The Blaster is both the selected item and the "hand" equipment, and both it and the
        /// Player log on mode change. "aim on" must reach both, show the crosshair and lock the
        /// cursor; "aim off" must undo all three.
        /// </summary>
        [Fact]
        public void RightButtonSwitchesAimMode()
        {
            using Host host = Start("""
            Blaster [WelnerixEvent]
              .WelnerixEvent.Keywords = "shoot"
            """ + On("OnTPPShootMode", "this:Log('blaster up')") + On("OnTPPMode", "this:Log('blaster down')") + """
            @/Player
              .WelnerixEvent.Items += EvNode{o_value = @Blaster, select = true}
              .WelnerixEvent.EquipmentSlots += EvNode{varname = "hand", o_value = @Blaster}
            """ + On("OnTPPShootMode", "this:Log('aim')") + On("OnTPPMode", "this:Log('no aim')") + """
            @/Main Camera
              .WelnerixCamera.crosshair = @/Main Camera/Crosshair
              Crosshair
                .active = false
            """);
            GameObject crosshair = Go("/Main Camera/Crosshair");
            Saw(host.Do("aim on"), "Log string:aim", "Log string:blaster up");
            Assert.True(crosshair.activeSelf && WelnerixCommon.Instance.IsAimMode());
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Saw(host.Do("aim off"), "Log string:no aim", "Log string:blaster down");
            Assert.False(crosshair.activeSelf || WelnerixCommon.Instance.IsAimMode());
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
        }

        /// <summary>
        /// The Dummy is a 0.1 box at a fixed point, with a class template "dummy".
        /// </summary>
        [Fact]
        public void AutoTargetProbesTheScreenCentre()
        {
            using Host host = Start("""
            @/Welnerix
              .WelnerixCommon.setting_AutoTarget = true
            Dummy [WelnerixEvent, BoxCollider]
              .position = (0, 2.26424, -1.80848)
              .BoxCollider.size = (0.1, 0.1, 0.1)
              .WelnerixEvent.classTemplates += WelnerixCTemplate{template_symbol = "dummy"}
            """ + "\n" + Director("this.pv:SetCameraType(2)"));
            host.Do("wait 0.2");
            // After switching to camera type 2, shootTarget must lie 0.07 above the Dummy's
            // centre, to three decimals.
            Assert.Equal(0f, (WelnerixCommon.Instance.shootTarget - Pos("Dummy") - new Vector3(0, 0.07f, 0)).magnitude, 3);
        }

        /// <summary>
        /// Trinket is a prefab and is cloned, while Jar is a scene object and is moved. Spot faces
        /// yaw 90, and the last argument of Spawn and SpawnToObjectR is a facing direction.
        /// </summary>
        [Fact]
        public void SpawnClonesPrefabsAndMovesSceneObjects()
        {
            using Host host = Start(Trinket + """
            Spot
              .position = (5, 0, -3)
              .rotation = (0, 90, 0)
            Shelf
              Jar [WelnerixEvent]
            """ + "\n" + Director("this:Log(tostring(this.pv:IsPrefab(trinket))..' '..tostring(this.pv:IsPrefab(jar))) "
                + "this.pv:Spawn(trinket, this.pv:GetVector3(2, 0, -2), this.pv:GetVector3(1, 0, 0)) this.pv:SpawnToObject(trinket, spot) "
                + "this.pv:SpawnToObjectR(trinket, spot, this.pv:GetVector3(0, 0, -1)) this.pv:Spawn(jar, this.pv:GetVector3(0, 1, 7), this.pv:GetVector3(0, 0, 1))", "Trinket", "Spot", "/Shelf/Jar"));
            List<string> seen = host.Output();
            Assert.Contains("Log string:true false", seen);
            Assert.DoesNotContain(seen, l => l.Contains("LateUpdate"));
            // The test takes the clones in the order FindObjectsOfType returns them, which it
            // expects to match the order they were spawned.
            WelnerixEvent[] coins = Object.FindObjectsOfType<WelnerixEvent>().Where(e => e.name == "Trinket(Clone)").ToArray();
            // Facing (1, 0, 0) gives yaw 90. SpawnToObject copies Spot's yaw of 90. SpawnToObjectR
            // facing (0, 0, -1) gives yaw 180.
            Assert.Equal(new[] { new Vector3(2, 0, -2), new Vector3(5, 0, -3), new Vector3(5, 0, -3) }, coins.Select(c => c.transform.position));
            Assert.Equal(new[] { 90f, 90f, 180f }, coins.Select(c => Mathf.Round(c.transform.eulerAngles.y)));
            Assert.Equal(Go("Trinket"), coins[2].myprefab);
            // The second Spawn call moves the scene Jar itself to (0, 1, 7) instead of making a
            // clone.
            Assert.Equal(new Vector3(0, 1, 7), Pos("/Shelf/Jar"));
        }

        /// <summary>
        /// The Strongbox box is centred at y 1 with height 2, so its top is at y 2. The launch
        /// spawn must land at (4.00, 2.90, 9.00). The strongbox shortcut lets the dialog text name
        /// the box as a camera target.
        /// </summary>
        [Fact]
        public void CameraCutAndLaunchPlaceAboveABox()
        {
            using Host host = Start(Trinket + """
            @/Welnerix
              .WelnerixCommon.CameraObject = @/Rig/DialogCam
              .WelnerixCommon.ShortcutsInDialogs += EvNode{varname = "strongbox", o_value = @Strongbox}
            Rig
              DialogCam [Camera]
                .active = false
            Strongbox [WelnerixEvent, BoxCollider]
              .position = (4, 1, 8)
              .BoxCollider.size = (1, 2, 1)
            """ + "\n" + Director("local c = this.pv:SpawnForLaunch(trinket, strongbox, this.pv:GetVector3(0, 0.5, 0)).transform.position "
                + "this:Log(string.format('%.2f %.2f %.2f', c.x, c.y, c.z)) this:PlayText('\\\\n[camera:strongbox]')", "Trinket", "Strongbox"));
            // The spawn position is logged with two decimals so that it can be compared as text.
            Assert.Contains("Log string:4.00 2.90 9.00", host.Output());
            host.Do("wait 0.2");
            // After the camera tag in PlayText, the dialog camera must stand at y 2.4.
            Assert.Equal(2.4f, Pos("/Rig/DialogCam").y, 3);
        }

        /// <summary>
        /// A bare name ("Note") must resolve to the Note under WelnerixHUDPOIUI, while a full path
        /// addresses the Signboard's Note. Later runs once at 0.5 s.
        /// </summary>
        [Fact]
        public void TextHudWritesClearsAndFades()
        {
            using Host host = Start("""
            Signboard
              Note [Text]
            @/Welnerix/WelnerixHUDPOIUI
              Note [Text]
            """ + "\n" + Director("this.pv:TextHUD('Note', '/quit to leave') this.pv:TextHUD('/Signboard/Note', 'Inn') this:CallEvent('Later')")
                + On("Later", "this.pv:TextHUD('Note', '') this.pv:TextHUDFadeOut('/Signboard/Note', 'Saved', 1)", "0.5"));
            Saw(host.Output(), "/Welnerix/WelnerixHUDPOIUI/Note: /quit to leave", "/Signboard/Note: Inn");
            Saw(host.Do("wait 0.6"), "/Welnerix/WelnerixHUDPOIUI/Note: ", "/Signboard/Note: Saved");
            Text sign = Go("/Signboard/Note").GetComponent<Text>();
            // At 1.2 s, 0.7 s into the 1 s fade, alpha must still be 1. By 1.7 s it must be
            // between 0.85 and 0.99. Within the next 2 s the text must be cleared and alpha back
            // to 1.
            host.Do("wait 0.6");
            Assert.Equal(1f, sign.color.a);
            host.Do("wait 0.5");
            Assert.InRange(sign.color.a, 0.85f, 0.99f);
            Assert.Contains("/Signboard/Note: ", host.Do("wait 2"));
            Assert.Equal(1f, sign.color.a);
        }

        /// <summary>
        /// The script sets the Pump as the closest interactive object and runs its click action,
        /// plays the beep clip, then switches to mobile mode. Keys repeats every 0.1 s from 0.1 s
        /// and checks the Submit and Jump buttons.
        /// </summary>
        [Fact]
        public void CommonHelpersFromScripts()
        {
            using Host host = Start(Pump + On("OnClick", "this:Log('pump clicked')") + """
            @/Welnerix
              .WelnerixCommon.lockaxis += "Jump"
            @/Welnerix/WelnerixGUI
              Canvas Mobile Button
                .active = false
            asset beep AudioClip
              .m_Length = 0.5
            """ + "\n" + Director("selected:SetGOInternalValues('ClosestInterativeObject', pump) this.pv:RunObjectClickAction() this.pv:PlayAudio(beep) "
                + "this.pv.MenuForObject:SetActive(true) this.pv:OffMenuForObject() this.pv.ismobile = true this.pv:SetMobile() "
                + "this:Log('mobile '..tostring(this.pv:IsMobileMode())) this:CallEvent('Keys')", "Pump")
                + "  .WelnerixEvent.LocalValues += EvNode{varname = \"beep\", type = 7, audio_value = $beep}"
                + On("Keys", "if this.pv:InputGetButton('Submit') then this:Log('submit') end if this.pv:InputGetButton('Jump') then this:Log('jump') this.pv:TimeScale(0.5) end", "0.1")
                    .Replace("repeat_period = 100", "repeat_period = 0.1"));
            Saw(host.Output(), "Log string:pump clicked", "Log string:mobile true");
            Assert.True(Go("/Welnerix/WelnerixGUI/Canvas Mobile Button").activeSelf && WelnerixCommon.Instance.MenuForObject.activeSelf);
            // PlayAudio with a clip must create a /Welnerix/forAudio object that is playing.
            Assert.True(GameObject.Find("/Welnerix/forAudio").GetComponent<AudioSource>().isPlaying);
            // With the clip 0.5 s long, 0.6 s must be enough for forAudio to be removed and for
            // the object menu to be hidden.
            host.Do("wait 0.6");
            Assert.Null(GameObject.Find("/Welnerix/forAudio"));
            Assert.False(WelnerixCommon.Instance.MenuForObject.activeSelf);
            // With Return and Space held, only Jump must be reported. Its branch also sets the
            // time scale to 0.5.
            host.Do("hold Return");
            host.Do("hold Space");
            List<string> keys = host.Do("wait 0.2");
            Assert.Contains("Log string:jump", keys);
            Assert.DoesNotContain("Log string:submit", keys);
            host.Do("release Space");
            float t = Time.time;
            host.Do("wait 1");
            // At a time scale of 0.5, one second of host waiting must advance Time.time by about
            // 0.5, checked to one decimal.
            Assert.Equal(0.5f, Time.time - t, 1);
        }

        /// <summary>
        /// The Sparkle template sits far below the scene. ShowInteractiveObject must put a particle
        /// system at the Keg's position, since the Keg is tagged ItemWelnerix.
        /// </summary>
        [Fact]
        public void ImHereEffectsAreRemovedWhole()
        {
            using Host host = Start("""
            @/Welnerix
              .WelnerixCommon.ImHere = @Sparkle
            Sparkle [ParticleSystem]
              .position = (0, -50, 0)
            Keg [WelnerixEvent]
              .tag = ItemWelnerix
              .position = (-3, 0, -3)
            """ + "\n" + Director("this.pv:ShowInteractiveObject(1)"));
            host.Do("wait 0.2");
            Assert.Contains(new Vector3(-3, 0, -3), Object.FindObjectsOfType<ParticleSystem>().Select(p => p.transform.position));
            host.Do("wait 1");
            // One second later no "Sparkle(Clone)" object may remain.
            Assert.Null(GameObject.Find("Sparkle(Clone)"));
        }

        /// <summary>
        /// AnimSetIntegerOnce must read back 7 at once and fall back to the earlier 3 by 0.4 s. The
        /// logged "1" comes from ItemTypeAnimation, which this scene does not set.
        /// </summary>
        [Fact]
        public void AnimSoundDeathAndColliderHelpers()
        {
            using Host host = Start("""
            asset beep AudioClip
              .m_Length = 0.5
            Dancer [WelnerixEvent, Animator, CapsuleCollider, SphereCollider]
              .SphereCollider.isTrigger = true
              .Animator.layerNames += "FreeHands"
            """ + On("OnStart", "this:Anim('Speed', '0.5') this:Anim('Crouch', 'true') this:Anim('Pose', '3') this:AnimSetIntegerOnce('Pose', 7) "
                + "this:AnimSetLayerWeight('FreeHands', 0) this:Log(this:AnimGetFloat('Speed')..' '..tostring(this:AnimGetBool('Crouch'))..' '..this:AnimGetInteger('Pose')..' '"
                + "..this:AnimGetLayerWeight('FreeHands')..' '..this.ItemTypeAnimation) this:PlayAudio('beep') this:TriggerOff() this:Death()"));
            Assert.Contains("Log string:0.5 true 7 0.0 1", host.Output());
            GameObject dancer = Go("Dancer");
            Assert.True(dancer.GetComponent<AudioSource>().isPlaying);
            // TriggerOff must turn off the trigger sphere, and Death must turn off the capsule and
            // retag the object "TriggerWelnerix".
            Assert.False(dancer.GetComponent<SphereCollider>().enabled || dancer.GetComponent<CapsuleCollider>().enabled);
            Assert.Equal("TriggerWelnerix", dancer.tag);
            host.Do("wait 0.4");
            Assert.Equal(3, dancer.GetComponent<Animator>().GetInteger("Pose"));
        }
    }
}
