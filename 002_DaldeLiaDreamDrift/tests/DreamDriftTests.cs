/*
 * Tests the Dream Drift screen saver from end to end: how enabled scenes rotate over stepped time,
 * closing on a key or a large mouse move, that each scene draws a changing picture, that Bubble
 * Tank's seaweed sways, and how the settings dialog and file reader behave. xUnit creates a new
 * instance per test. Its constructor redirects the settings folder to a temporary directory for
 * this run and clears it, and Dispose clears it after the test. Bitmaps are compared by sampling
 * every third pixel on both axes, counting distinct colours and differing positions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Every test shares one settings folder and WinForms' state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaldeLia.DreamDrift.Tests
{
    public class DreamDriftTests : IDisposable
    {
        // Mono takes LocalApplicationData from XDG_DATA_HOME, so the user's own settings stay
        // untouched.
        static readonly string Home = Path.Combine(Path.GetTempPath(), "dreamdrift-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Scene names in AllModules order; later tests rely on this order, including Sky Herd at
        /// index 1.
        /// </summary>
        static readonly List<string> All = SaverForm.Names(SaverForm.AllModules());

        /// <summary>
        /// The assertion checks that the settings folder really lies under Home before Dispose
        /// deletes anything, so a test never starts with a settings file left by another.
        /// </summary>
        public DreamDriftTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
            Assert.StartsWith(Home, SaverSettings.Dir());
            Dispose();
        }

        public void Dispose()
        {
            if (Directory.Exists(Home)) Directory.Delete(Home, true);
        }

        static string SettingsFile { get { return Path.Combine(SaverSettings.Dir(), "settings.txt"); } }

        /// <summary>
        /// The folder has to be created first because the constructor removed it.
        /// </summary>
        static void WriteSettings(params string[] lines)
        {
            Directory.CreateDirectory(SaverSettings.Dir());
            File.WriteAllLines(SettingsFile, lines);
        }

        /// <summary>
        /// Renders one frame of the scene's current state; the caller owns and disposes the bitmap.
        /// </summary>
        static Bitmap Frame(DriftModule scene, int w, int h)
        {
            Bitmap bmp = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bmp)) scene.Draw(g);
            return bmp;
        }

        /// <summary>
        /// On 320 by 240 this reads 107 by 80, or 8560, samples; a frame with one fill colour
        /// counts as one.
        /// </summary>
        static int Colours(Bitmap bmp)
        {
            HashSet<int> seen = new HashSet<int>();
            for (int y = 0; y < bmp.Height; y += 3)
                for (int x = 0; x < bmp.Width; x += 3) seen.Add(bmp.GetPixel(x, y).ToArgb());
            return seen.Count;
        }

        /// <summary>
        /// Reads positions from the first bitmap, so both must share its size.
        /// </summary>
        static int Differences(Bitmap a, Bitmap b)
        {
            int n = 0;
            for (int y = 0; y < a.Height; y += 3)
                for (int x = 0; x < a.Width; x += 3)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y)) n++;
            return n;
        }

        [Fact]
        public void SaverPlaysTheEnabledScenesInTurnAndPaintsThem()
        {
            WriteSettings("Starfall", "Midnight Rain");
            using (SaverForm saver = new SaverForm())
            {
                Assert.Equal("Starfall", saver.Current.Name);
                // The first scene survives 59 seconds of steps and a further 1.5 seconds switches
                // it, so the change lies after 59 and by 60.5 seconds.
                for (int i = 0; i < 59; i++) saver.Step(1f);
                Assert.Equal("Starfall", saver.Current.Name);
                saver.Step(1.5f);
                Assert.Equal("Midnight Rain", saver.Current.Name);
                // A further 60 seconds runs past the second and last enabled scene back to the
                // first.
                for (int i = 0; i < 60; i++) saver.Step(1f);
                Assert.Equal("Starfall", saver.Current.Name);

                using (Bitmap bmp = new Bitmap(saver.ClientSize.Width, saver.ClientSize.Height))
                {
                    saver.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                    Assert.True(Colours(bmp) > 10);
                }
            }
        }

        /// <summary>
        /// Exposes the protected input handlers so the test can feed events directly.
        /// </summary>
        class ProbeSaver : SaverForm
        {
            public void MoveTo(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0)); }
            public void Key() { OnKeyDown(new KeyEventArgs(Keys.A)); }
        }

        [Fact]
        public void SaverClosesOnAKeyOrAMoveOfMoreThanAFewPixels()
        {
            using (ProbeSaver saver = new ProbeSaver())
            {
                saver.Show();
                // Moves of 6 pixels on each axis keep the form open; the move to (100,120), 20
                // pixels below the first point, closes and disposes it.
                saver.MoveTo(100, 100);
                saver.MoveTo(106, 94);
                Assert.False(saver.IsDisposed);
                saver.MoveTo(100, 120);
                Assert.True(saver.IsDisposed);
            }
            using (ProbeSaver saver = new ProbeSaver())
            {
                saver.Show();
                saver.Key();
                Assert.True(saver.IsDisposed);
            }
        }

        [Theory]
        [InlineData("Midnight Rain")]
        [InlineData("Sky Herd")]
        [InlineData("Starfall")]
        [InlineData("Bubble Tank")]
        public void EachSceneDrawsAMovingPicture(string name)
        {
            DriftModule scene = SaverForm.AllModules().Single(m => m.Name == name);
            // Seed 7 makes the random layout repeat on every run.
            scene.Init(320, 240, new Random(7));
            float time = 0f;
            // One third of a second of frames before the first picture, then three more seconds
            // before the second.
            for (int i = 0; i < 10; i++) scene.Update(1f / 30f, time += 1f / 30f);
            using (Bitmap first = Frame(scene, 320, 240))
            {
                for (int i = 0; i < 90; i++) scene.Update(1f / 30f, time += 1f / 30f);
                using (Bitmap later = Frame(scene, 320, 240))
                {
                    Assert.True(Colours(first) > 10);
                    // Over 20 of the 8560 samples must change between the two frames.
                    Assert.True(Differences(first, later) > 20);
                }
            }
        }

        [Fact]
        public void BubbleTankSeaweedSwaysWithTime()
        {
            BubbleTankModule tank = new BubbleTankModule();
            tank.Init(320, 240, new Random(7));
            // The private weeds array is read by reflection, and its elements must expose a public
            // field named phase.
            Array weeds = (Array)typeof(BubbleTankModule).GetField("weeds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tank);
            FieldInfo phase = weeds.GetValue(0).GetType().GetField("phase");
            // The element is fetched again after Update, so the check works whether weeds holds
            // structs, returned as boxed copies, or objects.
            float before = (float)phase.GetValue(weeds.GetValue(0));
            // Half a second of update must change the first weed's phase.
            tank.Update(0.5f, 0.5f);
            Assert.NotEqual(before, (float)phase.GetValue(weeds.GetValue(0)));
        }

        static Button ButtonOf(Form form, string text)
        {
            return form.Controls.OfType<Button>().Single(b => b.Text == text);
        }

        [Fact]
        public void DialogOkSavesTheTicksAndCancelSavesNothing()
        {
            using (SettingsForm dialog = new SettingsForm())
            {
                dialog.Show();
                CheckedListBox list = dialog.Controls.OfType<CheckedListBox>().Single();
                Assert.Equal(All, list.Items.Cast<string>());
                // Without a settings file every listed scene starts ticked.
                Assert.Equal(All, list.CheckedItems.Cast<string>());
                list.SetItemChecked(1, false);
                // Cancel must leave the untick unsaved, so no settings file appears.
                ButtonOf(dialog, "Cancel").PerformClick();
            }
            Assert.False(File.Exists(SettingsFile));

            using (SettingsForm dialog = new SettingsForm())
            {
                dialog.Show();
                // Unticking index 1 removes Sky Herd, matching the expected list below.
                dialog.Controls.OfType<CheckedListBox>().Single().SetItemChecked(1, false);
                ButtonOf(dialog, "OK").PerformClick();
            }
            List<string> expected = All.Where(n => n != "Sky Herd").ToList();
            Assert.Equal(expected, SaverSettings.EnabledModules(All));

            using (SettingsForm dialog = new SettingsForm())
            {
                // The dialog is never shown, so these ticks must already come from the saved file
                // when it is constructed.
                Assert.Equal(expected, dialog.Controls.OfType<CheckedListBox>().Single().CheckedItems.Cast<string>());
            }
        }

        [Fact]
        public void SettingsKeepOnlyKnownNamesAndFallBackToAll()
        {
            Assert.Equal(All, SaverSettings.EnabledModules(All));

            // Padding is trimmed, the blank line and the unknown name are dropped, and file order
            // wins over AllModules order.
            WriteSettings("  Bubble Tank ", "", "Dream Walk", "Midnight Rain");
            Assert.Equal(new List<string> { "Bubble Tank", "Midnight Rain" }, SaverSettings.EnabledModules(All));

            // Lower-case names don't match, and with no known name left every scene is enabled
            // again.
            WriteSettings("Dream Walk", "", "midnight rain");
            Assert.Equal(All, SaverSettings.EnabledModules(All));
        }
    }
}
