/*
 * Drives SoundHelperForm on its own STA thread running Application.Run. The test thread reaches
 * the form only through Invoke and polls until the form's thread has applied each change. Two
 * tests check that the constructor's path and later appends reach the saved .snt, with folders
 * dropped from appended names. The third starts Program.Main through reflection and feeds
 * ClientThread a message, then checks that it lands in the open window.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using SoundEditor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoundEditor.Tests
{
    public class SoundHelperFormTests
    {
        private static string[] ReadSounds(string asFile)
        {
            XmlDocument lpDoc = new XmlDocument();
            lpDoc.Load(asFile);
            return lpDoc.SelectNodes("/SoundEntity/Main/Sound").Cast<XmlElement>().Select(e => e.GetAttribute("File")).ToArray();
        }

        private static string[] ListedSounds(SoundHelperForm apForm)
        {
            // Read on the form's thread, since the list box belongs to it.
            return (string[])apForm.Invoke(new Func<string[]>(() => apForm.Controls.OfType<ListBox>().First().Items.Cast<string>().ToArray()));
        }

        // Shows the form on its own thread, as Program.Main runs it, and returns once it is up.
        private static SoundHelperForm RunForm(Func<SoundHelperForm> apCreate, out Thread apThread)
        {
            SoundHelperForm lpForm = null;
            ManualResetEvent lpShown = new ManualResetEvent(false);
            Exception lpError = null;
            apThread = new Thread(() =>
            {
                try
                {
                    lpForm = apCreate();
                    lpForm.Shown += (s, e) => lpShown.Set();
                    Application.Run(lpForm);
                }
                catch (Exception ex)
                {
                    // A form that cannot open, as with no X display, fails the test with its reason.
                    lpError = ex;
                    lpShown.Set();
                }
            });
            // WinForms needs a single-threaded apartment for its window thread.
            apThread.SetApartmentState(ApartmentState.STA);
            apThread.Start();
            // Waits at most 20 seconds for Shown or a failure; the error check then reports why a
            // form did not open.
            Assert.True(lpShown.WaitOne(20000));
            Assert.Null(lpError);
            return lpForm;
        }

        private static void WaitFor(Func<bool> apCondition)
        {
            // Polls every 50 ms for up to 200 tries, about 10 seconds, then asserts the condition
            // once more so a timeout fails the test.
            for (int i = 0; i < 200 && !apCondition(); i++) Thread.Sleep(50);
            Assert.True(apCondition());
        }

        private static void ClickSave(SoundHelperForm apForm)
        {
            apForm.Invoke(new Action(() => apForm.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick()));
        }

        [Fact]
        public void PathAndAppendedSoundsAreSaved()
        {
            string lsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".snt");
            Thread lpThread;
            // The temp file does not exist yet, so the form starts empty and lists first.ogg from
            // the path.
            SoundHelperForm lpForm = RunForm(() => new SoundHelperForm(new[] { lsFile }, Path.Combine("voices", "first.ogg")), out lpThread);
            // Appended from another thread, as the pipe does.
            lpForm.AppendMainSound(Path.Combine(Path.GetTempPath(), "second.ogg"));
            WaitFor(() => ListedSounds(lpForm).Length == 2);
            ClickSave(lpForm);
            // Closing ends Application.Run, letting Join return before the file is read.
            lpForm.Invoke(new Action(lpForm.Close));
            lpThread.Join();

            Assert.Equal(new[] { "first.ogg", "second.ogg" }, ReadSounds(lsFile));
            File.Delete(lsFile);
        }

        [Fact]
        public void OpenedEntityListsItsSoundsAndSavesBack()
        {
            string lsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".snt");
            File.WriteAllText(lsFile, "<SoundEntity><Main><Sound File=\"a.ogg\" /><Sound File=\"b.ogg\" /></Main></SoundEntity>");
            Thread lpThread;
            SoundHelperForm lpForm = RunForm(() => new SoundHelperForm(new[] { lsFile }, ""), out lpThread);
            // No wait is needed here: the opened entity is loaded inside the constructor, before
            // Shown.
            Assert.Equal(new[] { "a.ogg", "b.ogg" }, ListedSounds(lpForm));
            lpForm.AppendMainSound("c.ogg");
            WaitFor(() => ListedSounds(lpForm).Length == 3);
            ClickSave(lpForm);
            lpForm.Invoke(new Action(lpForm.Close));
            lpThread.Join();

            Assert.Equal(new[] { "a.ogg", "b.ogg", "c.ogg" }, ReadSounds(lsFile));
            File.Delete(lsFile);
        }

        [Fact]
        public void FileSentThroughPipeReachesRunningCopy()
        {
            Type lpProgram = typeof(SoundHelperForm).Assembly.GetType("SoundEditor.Program");
            BindingFlags lnFlags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            FieldInfo lpFormField = lpProgram.GetField("mpForm", lnFlags);
            Exception lpError = null;
            Thread lpMain = new Thread(() =>
            {
                // The test expects first.ogg, given after -append, to be listed first.
                try { lpProgram.GetMethod("Main", lnFlags).Invoke(null, new object[] { new[] { "-append", "first.ogg" } }); }
                catch (Exception ex) { lpError = ex; }
            });
            lpMain.SetApartmentState(ApartmentState.STA);
            lpMain.Start();
            // Stops early if Main throws; otherwise waits until mpForm is set and visible.
            WaitFor(() => lpError != null || lpFormField.GetValue(null) is SoundHelperForm && ((SoundHelperForm)lpFormField.GetValue(null)).Visible);
            Assert.Null(lpError);
            SoundHelperForm lpForm = (SoundHelperForm)lpFormField.GetValue(null);

            // A blank line before the file is dropped; only the file is listed.
            lpProgram.GetMethod("ClientThread", lnFlags).Invoke(null, new object[] { "   \n" + Path.Combine("sounds", "sent.ogg") });
            WaitFor(() => ListedSounds(lpForm).Length == 2);
            Assert.Equal(new[] { "first.ogg", "sent.ogg" }, ListedSounds(lpForm));

            lpForm.Invoke(new Action(lpForm.Close));
            lpMain.Join();
            // Called only after the window has closed and Main has returned.
            lpProgram.GetMethod("CloseChannel", lnFlags).Invoke(null, null);
        }
    }
}
