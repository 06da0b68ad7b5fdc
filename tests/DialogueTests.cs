using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using WelnerixHost;
using Xunit;

namespace Welnerix.Tests
{
    /// <summary>Dialogues on the demo scene: Anna's talk, and small dialogues a test adds, started by Anna's OnStart script.</summary>
    public class DialogueTests
    {
        const string Shared = "asset vman/040 AudioClip\n  .m_Length = 1\nasset audio/rain AudioClip\n  .m_Length = 2\n@/Welnerix\n  .WelnerixCommon.Clicked = []\n";
        /// <summary>A person with an animator and its own text object, shortcut "bob".</summary>
        const string Bob = "Bob [WelnerixEvent, Animator, CapsuleCollider]\n  .WelnerixEvent.TextObject = @/Bob/Line\n  Line [Text]\n"
            + "@/Welnerix\n  .WelnerixCommon.ShortcutsInDialogs += EvNode{varname = \"bob\", o_value = @Bob}\n";

        static WelnerixCommon Pv { get { return WelnerixCommon.Instance; } }
        static string Subtitle { get { return SceneLoader.Path(Pv.TextObject) + ": "; } }
        static string Choice(int n) { return SceneLoader.Path(Pv.AlternativeObjects[n]); }

        /// <summary>The demo scene plus extra lines, with Anna's OnStart event running lua.</summary>
        static Host Start(string lua, string extra = "")
        {
            return Play.Start(Shared + extra + "@Anna\n  .WelnerixEvent.Events += UINode{Name = \"OnStart\", Instructions = \"" + lua + "\"}\n");
        }

        /// <summary>A dialogue of the given nodes, as scene lines.</summary>
        static string Dialog(string name, params string[] nodes)
        {
            return "@/Welnerix\n  .WelnerixCommon.Dialogs += WelnerixDialog{dialog_name = \"" + name + "\", elements = [" + string.Join(", ", nodes) + "]}\n";
        }

        /// <summary>Node id with its members and the nodes its exits 0, 1, ... lead to.</summary>
        static string Node(int id, string members, params int[] exits)
        {
            return "DialogElement{element_id = " + id + ", " + members + ", l_inout = ["
                + string.Join(", ", exits.Select((n, i) => "NodeInOut{node_out = " + i + ", node_in = " + n + "}")) + "]}";
        }

        static string Say(int id, string text, params int[] exits) { return Node(id, "conversationtxt = \"" + text + "\"", exits); }

        // this:Dialog and a [dialog:name] line both start a dialogue.
        [Fact]
        public void ScriptAndDialogLineStartDialogues()
        {
            using (Host host = Start("this:Dialog('hop')", Dialog("hop", Say(0, "[dialog:anna]"))))
            {
                Assert.Contains(Subtitle + "Hello, traveller.", host.Do("wait 0.5"));
                Assert.Equal("anna", Pv.Curr_Dialog.dialog_name);
                Assert.Equal(1, Pv.talkingDialog);
            }
        }

        // Anna's talk: lines in turn with their voices, the [wait, the camera cut, no [[ comment, then the choice.
        [Fact]
        public void SpeechShowsLinesInTurnWithVoiceAndGoesOn()
        {
            using (Host host = Start("this:Dialog('anna')"))
            {
                List<string> seen = host.Do("wait 1");
                Assert.Contains(Subtitle + "Hello, traveller.", seen);
                Assert.Equal("vwoman/180", Pv.audioSource.clip.name);
                Assert.True(Pv.CameraObject.gameObject.activeSelf);
                Assert.False(Pv.GameCamera.gameObject.activeSelf);
                Assert.Contains(Subtitle, host.Do("wait 1"));
                Assert.Contains(Subtitle + "The well is dry; the village is thirsty.", host.Do("wait 1"));
                Assert.True(Pv.audioSource.isPlaying);
                Assert.Equal("vwoman/440", Pv.audioSource.clip.name);
                seen = host.Do("wait 4.5");
                Assert.Contains("shown: " + Choice(0), seen);
                Assert.DoesNotContain(seen, s => s.Contains("[["));
            }
        }

        // PlayText speaks a line in the object's voice, with no dialogue running.
        [Fact]
        public void PlayTextSpeaksInTheObjectsVoice()
        {
            using (Host host = Start("this:PlayText('Maybe later, then.')"))
            {
                Assert.Contains(Subtitle + "Maybe later, then.", host.Do("wait 0.5"));
                Assert.Equal("vwoman/190", Pv.audioSource.clip.name);
                List<string> seen = host.Do("wait 2");
                Assert.Contains("hidden: " + SceneLoader.Path(Pv.TextObject), seen);
                Assert.DoesNotContain(seen, s => s.StartsWith("Exception"));
                Assert.Equal(0, Pv.talking);
            }
        }

        // [audio:clip] plays under the lines, [anim sets the speaker's animator, [camera cuts to the speaker,
        // [showtext:off] hides the lines and a speaker's own text object shows its lines.
        [Fact]
        public void AudioAnimCameraAndShowtextCommands()
        {
            string text = @"[audio:rain]\n[anim:bob,Wave,true]\n[camera:bob]\n[bob]Nil.\n[audio:end]\n[showtext:off]\n[vman]One.\n[showtext:on]\n[vman]Two.";
            using (Host host = Start("this:Dialog('t')", Bob + Dialog("t", Say(0, text))))
            {
                Assert.Contains("/Bob/Line: Nil.", host.Do("wait 0.2"));
                Assert.Equal("audio/rain", Pv.audioSource.clip.name);
                Assert.True(GameObject.Find("Bob").GetComponent<Animator>().GetBool("Wave"));
                Assert.True(Pv.CameraObject.gameObject.activeSelf);
                Assert.DoesNotContain(Subtitle + "One.", host.Do("wait 2.5"));
                Assert.Contains(Subtitle + "Two.", host.Do("wait 1"));
            }
        }

        // When the dialogue ends, the last speaker's own text object is emptied and hidden.
        [Fact]
        public void SpeakersOwnTextIsClearedAtTheEnd()
        {
            using (Host host = Start("this:Dialog('t')", Bob + Dialog("t", Say(0, "[bob]One."))))
            {
                Assert.Contains("/Bob/Line: One.", host.Do("wait 0.2"));
                host.Do("wait 2");
                GameObject line = SceneLoader.Objects["/Bob/Line"];
                Assert.False(line.activeSelf);
                Assert.Equal(string.Empty, line.GetComponent<UnityEngine.UI.Text>().text);
            }
        }

        // A [dialog:x] to a dialogue that opens with a choice keeps the dialogue on until that one ends.
        [Fact]
        public void DialogLineToAChoiceKeepsTheDialogueOn()
        {
            string choice = Node(0, "podrodzaj = 2, alternatives = [\"One\"], conditions = [\"\"]", 1);
            using (Host host = Start("this:Dialog('hop')", Dialog("hop", Say(0, "[dialog:c]")) + Dialog("c", choice, Say(1, "[vman]One."))))
            {
                host.Do("wait 0.5");
                Assert.Equal(1, Pv.talkingDialog);
                host.Do("press " + Choice(0));
                Assert.Equal(1, Pv.talkingDialog);
                host.Do("wait 1.5");
                Assert.Equal(0, Pv.talkingDialog);
            }
        }

        // A [dialog:x] line that starts its own dialogue again shows its opening choice once more.
        [Fact]
        public void DialogLineToItsOwnDialogueStartsItOnce()
        {
            string choice = Node(0, "podrodzaj = 2, alternatives = [\"Again.\", \"Stop.\"], conditions = [\"\", \"\"]", 1, 2);
            using (Host host = Start("this:Dialog('again')", Dialog("again", choice, Say(1, "[dialog:again]"), Say(2, "[vman]Bye."))))
            {
                host.Do("wait 0.5");
                host.Do("press " + Choice(0));
                Assert.True(Pv.AlternativeObjects[1].activeSelf);
                host.Do("press " + Choice(1));
                host.Do("wait 1.5");
                Assert.Equal(0, Pv.talkingDialog);
            }
        }

        // Only alternatives whose condition passes or is empty get a button; a press hides them and follows its exit.
        [Fact]
        public void ChoiceShowsPassingAlternativesAndFollowsThePressedOne()
        {
            string choice = Node(0, "podrodzaj = 2, alternatives = [\"Nil\", \"Hidden\", \"One\"], conditions = [\"\", \"false\", \"1 == 1\"]", 1, 1, 2);
            using (Host host = Start("this:Dialog('t')", Dialog("t", choice, Say(1, "[vman]Nil."), Say(2, "[vman]One."))))
            {
                List<string> seen = host.Do("wait 0.1");
                Assert.Contains(Choice(0) + "/Text: Nil", seen);
                Assert.Contains(Choice(1) + "/Text: One", seen);
                Assert.False(Pv.AlternativeObjects[2].activeSelf);
                seen = host.Do("press " + Choice(1));
                Assert.Contains("hidden: " + Choice(0), seen);
                Assert.Contains(Subtitle + "One.", seen);
            }
        }

        // The first true condition wins; an empty condition is true; with none true the dialogue ends.
        [Theory]
        [InlineData("\"false\", \"1 == 1\", \"\"", "One.")]
        [InlineData("\"false\", \"\", \"1 == 1\"", "One.")]
        [InlineData("\"false\", \"false\", \"false\"", null)]
        public void ConditionNodeFollowsItsFirstTrueCondition(string conditions, string line)
        {
            string cond = Node(0, "podrodzaj = 3, indexFn = 1, alternatives = [\"a\", \"b\", \"c\"], conditions = [" + conditions + "]", 1, 2, 3);
            using (Host host = Start("this:Dialog('t')", Dialog("t", cond, Say(1, "[vman]Nil."), Say(2, "[vman]One."), Say(3, "[vman]Two."))))
            {
                List<string> seen = host.Do("wait 0.1");
                if (line != null) Assert.Contains(Subtitle + line, seen);
                else Assert.Equal(0, Pv.talkingDialog);
            }
        }

        // A node of no known kind ends the dialogue instead of being walked again forever.
        [Fact]
        public void NodeOfUnknownKindEndsTheDialogue()
        {
            using (Host host = Start("this:Dialog('t')", Dialog("t", Node(0, "podrodzaj = 4"))))
            {
                host.Do("wait 0.1");
                Assert.Equal(0, Pv.talkingDialog);
            }
        }

        // A script node as the last node: the script sets dialogue values, then the dialogue ends.
        [Fact]
        public void ScriptNodeSetsDialogueValuesAndCanEndTheDialogue()
        {
            string script = Node(0, "podrodzaj = 1, u_node = UINode{Instructions = \"gold = gold + 1 CurrDialog:SetLocalValueAsString('mood', 'glad')\"}");
            using (Host host = Start("this:Dialog('t')", Dialog("t", script).Replace("elements", "LocalValues = [EvNode{varname = \"gold\", type = 2, f_value = 5}], elements")))
            {
                host.Do("wait 0.1");
                Assert.Equal(6f, Pv.Curr_Dialog.GetFloatLocalValues("gold"));
                Assert.Equal("glad", Pv.Curr_Dialog.GetStringLocalValues("mood"));
                Assert.Equal(0, Pv.talkingDialog);
            }
        }

        // Anna's talk, with the choice, script and condition nodes and the translated line of the demo:
        // after the last line talkingDialog is 0, the dialogue camera off, the game camera on, and world clicks work.
        [Fact]
        public void AnnasDialogueEndsAndGivesClicksBack()
        {
            using (Host host = Start("this:Dialog('anna')"))
            {
                Assert.Contains(Choice(1) + "/Text: Not now.", host.Do("wait 8"));
                Assert.Contains(Subtitle + "Where is the bucket?", host.Do("press " + Choice(0)));
                Assert.Equal(1f, Pv.Curr_Dialog.GetFloatLocalValues("help"));
                Assert.Contains(Subtitle + "Danke!", host.Do("wait 2.5"));
                Assert.Equal(1, Pv.talkingDialog);
                host.Do("wait 1");
                Assert.Equal(0, Pv.talkingDialog);
                Assert.False(Pv.CameraObject.gameObject.activeSelf);
                Assert.True(Pv.GameCamera.gameObject.activeSelf);
                host.Do("click Anna");
                Assert.Contains(GameObject.Find("Anna"), Pv.Clicked);
            }
        }

        // dChangeLang picks the file (its last line may lack a newline), a line found there is
        // translated, a line not found stays as it is.
        [Fact]
        public void ChosenLanguageFileTranslatesLines()
        {
            string file = "asset French TextAsset\n  .m_Text = \"\\\"Thank you!\\\";\\\"Merci!\\\"\"\n@/Welnerix\n  .WelnerixCommon.LanguageFile += FileNode{textfile = $French}\n";
            using (Host host = Start("this.pv:dChangeLang(1) this:Dialog('t')", file + Dialog("t", Say(0, @"[anna]Thank you!\n[vman]One."))))
            {
                Assert.Contains(Subtitle + "Merci!", host.Do("wait 0.3"));
                Assert.Contains(Subtitle + "One.", host.Do("wait 0.6"));
                Assert.Equal(1, Pv.ChoiceLanguage);
            }
        }

        // [mute], [showtext], [autocamera] and [audio] without an argument take their defaults.
        [Fact]
        public void CommandsWithoutArgumentTakeTheirDefaults()
        {
            using (Host host = Start("this:Dialog('t')", Dialog("t", Say(0, @"[mute]\n[showtext]\n[autocamera]\n[audio]\n[vman]One."))))
            {
                Assert.Contains(Subtitle + "One.", host.Do("wait 0.3"));
                Assert.True(Pv.mute);
                Assert.False(Pv.audioSource.isPlaying);
                Assert.Equal(1, Pv.autocamera);
                host.Do("wait 1");
                Assert.False(Pv.mute);
            }
        }

        // A line whose previous entry has no speaker shows in the speaker's own text object.
        [Fact]
        public void SpeakerLineAfterLineWithoutSpeaker()
        {
            using (Host host = Start("this:Dialog('t')", Bob + Dialog("t", Say(0, @"[vman]Nil.\n[bob]One."))))
            {
                Assert.Contains("/Bob/Line: One.", host.Do("wait 1.2"));
                host.Do("wait 1.2");
                Assert.Equal(0, Pv.talkingDialog);
            }
        }

        // An explicit built-in voice is kept, and the following lines go on in it.
        [Fact]
        public void BuiltInVoiceIsKept()
        {
            using (Host host = Start("this:Dialog('t')", "asset vwoman/050 AudioClip\n  .m_Length = 1\n" + Dialog("t", Say(0, @"[vman]Nil.\n[vwoman]One.\nTwo."))))
            {
                host.Do("wait 0.5");
                Assert.Equal("vman/040", Pv.audioSource.clip.name);
                host.Do("wait 1");
                Assert.Equal("vwoman/050", Pv.audioSource.clip.name);
                host.Do("wait 1");
                Assert.Equal("vwoman/050", Pv.audioSource.clip.name);
            }
        }

        // Waits are read the same under a comma-decimal culture.
        [Fact]
        public void WaitsUnderCommaDecimalCulture()
        {
            CultureInfo was = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (Host host = Start("this:Dialog('t')", Dialog("t", Say(0, @"[wait:1.5]\n[vman]Nil.\n[audio:rain]\n[vman]One.\n[vman]Two.\n[audio:end]\n[vman]Nil."))))
                {
                    Assert.DoesNotContain(Subtitle + "Nil.", host.Do("wait 1.4"));
                    Assert.Contains(Subtitle + "Nil.", host.Do("wait 0.3"));
                    Assert.Contains(Subtitle + "One.", host.Do("wait 1.1"));
                    Assert.Contains(Subtitle + "Two.", host.Do("wait 0.45"));
                }
            }
            finally { CultureInfo.CurrentCulture = was; }
        }

        // An [anim float is read the same under a comma-decimal culture.
        [Fact]
        public void AnimFloatUnderCommaDecimalCulture()
        {
            CultureInfo was = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (Host host = Start("this:Dialog('t')", Bob + Dialog("t", Say(0, "[anim:bob,Speed,0.5]"))))
                {
                    host.Do("wait 0.2");
                    Assert.Equal(0.5f, GameObject.Find("Bob").GetComponent<Animator>().GetFloat("Speed"));
                }
            }
            finally { CultureInfo.CurrentCulture = was; }
        }
    }
}
