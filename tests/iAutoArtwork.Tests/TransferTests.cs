using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace iAutoArtwork.Tests {
    /// <summary>
    /// Putting artwork into iTunes and taking it out: transfer, delete, automatic search, copy and
    /// paste, Delete All Artwork. Those behind the licence begin behind it by setting the purchase
    /// type in the test.
    /// </summary>
    public class TransferTests {
        public TransferTests() {
            TestEnv.Ensure();
        }

        private static void transfer(MainWindow w) {
            Ui.Click(w.Form, "button_transfer_Click");
            Ui.WaitFor(() => w.Tracks.Enabled);
        }

        private static Size sizeOf(string file) {
            using (Image image = Image.FromFile(file)) {
                return image.Size;
            }
        }

        [Fact]
        public void TransferPutsTheSelectedImageOnTheTrackAndUpdatesItsThumbnail() {
            using (MainWindow w = new MainWindow().BySong()) {
                globals._purchaseType = globals.purchaseType.full;
                Ui.Get<CheckBox>(w.Form, "checkBox_enableDisplayOptions").Checked = true;
                w.WaitForTracks();
                w.SelectTrack("Low Water");
                w.SelectImage("images.google.com");
                Assert.True(Ui.Get<Button>(w.Form, "button_transfer").Enabled);

                transfer(w);

                Assert.Equal(new Size(400, 400), sizeOf(TestEnv.Artwork("t2").Single()));
                Assert.Single(TestEnv.Artwork("t1"));
                Assert.Equal("iTunes Track Artwork #1", w.Rows(w.Images, 1)[0]);
                Assert.Contains("Status: Transfering Art-> Low Water [DONE]", w.StatusText);
                NodeInfo row = (NodeInfo)w.Tracks.SelectedItems[0].Tag;
                Assert.NotEqual(Color.White.ToArgb(), row._large_image.GetPixel(48, 48).ToArgb());
                Assert.NotEqual(Color.White.ToArgb(), ((Bitmap)w.Tracks.SmallImageList.Images[row._imageListIndex]).GetPixel(24, 24).ToArgb());
            }
        }

        [Fact]
        public void AlbumTransferStopsAtTheNextAlbumAndRemovesOldArtWhenThatPreferenceIsOn() {
            using (MainWindow w = new MainWindow()) {
                globals._purchaseType = globals.purchaseType.full;
                globals._prefsSet_DeleteArtIfContains(true);
                w.SelectTrack("Harbour Lights");
                w.SelectImage("images.google.com");

                transfer(w);

                Assert.Equal(new Size(400, 400), sizeOf(TestEnv.Artwork("t1").Single()));
                Assert.Equal(new Size(400, 400), sizeOf(TestEnv.Artwork("t2").Single()));
                Assert.Empty(TestEnv.Artwork("t3"));
                // The old artwork's row is gone and the new artwork heads the list.
                Assert.Equal(new[] { "iTunes Track Artwork #1", "MITETOR Smart Search" }, w.Rows(w.Images, 1).Take(2));
                Assert.Contains("Status: Transfering Art-> Morning Tide [DONE]", w.StatusText);
                Assert.Contains("Status: Transfering Art-> Low Water [DONE]", w.StatusText);
            }
        }

        [Fact]
        public void ATrackThatRefusesTheFileShowsTheFailure() {
            using (MainWindow w = new MainWindow().BySong())
            using (Dialogs dialogs = new Dialogs((form, text) => null)) {
                globals._purchaseType = globals.purchaseType.full;
                globals._prefsSet_ShowErrorDialog(true);
                Directory.CreateDirectory(Path.Combine(TestEnv.Work, "artwork"));
                File.WriteAllText(Path.Combine(TestEnv.Work, "artwork", "t5"), "not a folder");
                w.SelectTrack("Open Road Theme");

                transfer(w);

                Assert.Contains("The track 'Open Road Theme' failed to accept the image.", dialogs.All);
                Assert.Contains("Status: Transfering Art-> Open Road Theme [FAILED]", w.StatusText);

                // The same failure on a track selected within iTunes names that track.
                File.WriteAllText(Path.Combine(TestEnv.Work, "artwork", "t2"), "not a folder");
                Ui.Get<CheckBox>(w.Form, "_useItunesForSelections").Checked = true;
                w.WaitForTracks();
                w.SelectTrack("Low Water");
                transfer(w);
                Assert.Contains("The track 'Low Water' failed to accept the image.", dialogs.All);
            }
        }

        [Fact]
        public void ARefusedLicenceTransfersNothingAndSaysWhy() {
            using (MainWindow w = new MainWindow().BySong())
            using (Dialogs dialogs = new Dialogs((form, text) => null)) {
                w.SelectTrack("Low Water");
                transfer(w);
                Assert.Empty(TestEnv.Artwork("t2"));
                Assert.Contains("Status: Demo Expired.", w.StatusText);

                Ui.Click(w.Form, "button_autoSearch_Click");
                Ui.WaitFor(() => Ui.Get<System.Threading.Thread>(w.Form, "_autoSearch") == null, 60);
                Assert.Empty(TestEnv.Artwork("t2"));
                Assert.Empty(TestEnv.Artwork("t3"));
            }
        }

        [Fact]
        public void DeleteRemovesTheTracksOrTheAlbumsArtworkFromITunes() {
            using (MainWindow w = new MainWindow().BySong()) {
                w.SelectTrack("Morning Tide");
                w.SelectImage("iTunes Track Artwork #1");
                Assert.True(Ui.Get<Button>(w.Form, "button_DeleteImage").Visible);
                Ui.Click(w.Form, "button_DeleteImage_Click");
                Ui.WaitFor(() => w.Tracks.Enabled);
                Assert.Empty(TestEnv.Artwork("t1"));
                Assert.DoesNotContain("iTunes Track Artwork #1", w.Rows(w.Images, 1));
            }
            // Of a track's three artworks, the selected one is deleted, and the last then answers
            // to number 2, as in iTunes.
            using (MainWindow w = new MainWindow(() => {
                File.Copy(Path.Combine(TestEnv.Work, "web", "Static Bloom Paper Moon.png"), Path.Combine(TestEnv.Work, "artwork", "t1", "2.png"));
                File.Copy(Path.Combine(TestEnv.Work, "web", "Copper Kings Night Shift.png"), Path.Combine(TestEnv.Work, "artwork", "t1", "3.png"));
            }).BySong()) {
                w.SelectTrack("Morning Tide");
                foreach (string left in new[] { "1.png 3.png", "1.png" }) {
                    w.SelectImage("iTunes Track Artwork #2");
                    Ui.Click(w.Form, "button_DeleteImage_Click");
                    Ui.WaitFor(() => w.Tracks.Enabled);
                    Assert.Equal(left, string.Join(" ", TestEnv.Artwork("t1").Select(Path.GetFileName).OrderBy(f => f)));
                }
            }
            using (MainWindow w = new MainWindow()) {
                TestEnv.Copy(Path.Combine(TestEnv.Work, "artwork", "t1"), Path.Combine(TestEnv.Work, "artwork", "t2"));
                TestEnv.Copy(Path.Combine(TestEnv.Work, "artwork", "t1"), Path.Combine(TestEnv.Work, "artwork", "t3"));
                w.SelectTrack("Harbour Lights");
                w.SelectImage("iTunes Track Artwork #1");
                Ui.Click(w.Form, "button_DeleteImage_Click");
                Ui.WaitFor(() => w.Tracks.Enabled);
                Assert.Empty(TestEnv.Artwork("t1"));
                Assert.Empty(TestEnv.Artwork("t2"));
                Assert.Single(TestEnv.Artwork("t3"));
            }
        }

        [Fact]
        public void AutomaticSearchTransfersTheTopResultToEachRowWithoutArtwork() {
            using (MainWindow w = new MainWindow()) {
                globals._purchaseType = globals.purchaseType.full;
                Ui.Click(w.Form, "button_autoSearch_Click");
                Assert.Equal("Stop Automatic Search", Ui.Get<Button>(w.Form, "button_autoSearch").Text);
                Ui.WaitFor(() => Ui.Get<System.Threading.Thread>(w.Form, "_autoSearch") == null, 120);

                // Harbour Lights already has artwork, so it is skipped; Empty Rooms finds nothing
                // and Lost Album is not linked.
                Assert.Single(TestEnv.Artwork("t1"));
                Assert.Empty(TestEnv.Artwork("t2"));
                foreach (string id in new[] { "t3", "t4", "t5", "t6", "t7" }) {
                    Assert.Equal(new Size(160, 160), sizeOf(TestEnv.Artwork(id).Single()));
                }
                Assert.Empty(TestEnv.Artwork("t9"));
                Assert.Empty(TestEnv.Artwork("t8"));
                Assert.Equal("Start Automatic Search", Ui.Get<Button>(w.Form, "button_autoSearch").Text);
                Assert.True(w.Tracks.Enabled);
            }
        }

        [Fact]
        public void StopAbortsTheAutomaticSearch() {
            using (MainWindow w = new MainWindow()) {
                globals._purchaseType = globals.purchaseType.full;
                globals._prefsSet_SearchTracksThatContainArtwork(true);
                Ui.Click(w.Form, "button_autoSearch_Click");
                Ui.WaitFor(() => TestEnv.Artwork("t2").Length > 0, 60);
                Ui.Click(w.Form, "button_autoSearch_Click");

                Assert.Null(Ui.Get<System.Threading.Thread>(w.Form, "_autoSearch"));
                Assert.Equal("Start Automatic Search", Ui.Get<Button>(w.Form, "button_autoSearch").Text);
                Assert.True(w.Tracks.Enabled);
                Ui.Pump(1000);
                Assert.Empty(TestEnv.Artwork("t7"));
            }
        }

        [Fact]
        public void CopiedArtworkIsPastedOntoAnotherTrack() {
            using (MainWindow w = new MainWindow().BySong()) {
                globals._purchaseType = globals.purchaseType.full;
                ToolBar toolBar = w.Form.toolBar;
                w.SelectTrack("Morning Tide");
                w.SelectImage("iTunes Track Artwork #1");
                Assert.True(toolBar.Buttons[0].Enabled);
                Ui.Call(w.Form, "toolBar_ButtonClick", toolBar, new ToolBarButtonClickEventArgs(toolBar.Buttons[0]));
                Assert.True(toolBar.Buttons[1].Enabled);

                w.SelectTrack("Iron Heart");
                Ui.Call(w.Form, "toolBar_ButtonClick", toolBar, new ToolBarButtonClickEventArgs(toolBar.Buttons[1]));
                Ui.WaitFor(() => w.Tracks.Enabled);

                Assert.Equal(new Size(120, 120), sizeOf(TestEnv.Artwork("t4").Single()));
            }
        }

        [Fact]
        public void DeleteAllArtworkEmptiesEveryTrackOfTheSelectedSource() {
            using (MainWindow w = new MainWindow().BySong())
            using (Dialogs dialogs = Dialogs.Answer(DialogResult.Yes)) {
                foreach (string id in new[] { "t2", "t3", "t5" }) {
                    TestEnv.Copy(Path.Combine(TestEnv.Work, "artwork", "t1"), Path.Combine(TestEnv.Work, "artwork", id));
                }
                File.Copy(TestEnv.Artwork("t5")[0], Path.Combine(TestEnv.Work, "artwork", "t5", "2.png"));
                w.SelectSource("Road Trip");

                Ui.Click(w.Form, "menuItem_DeleteAllArt_Click");

                Assert.Contains("Are you sure you want to delete all of the artwork?", dialogs.All);
                Assert.Empty(TestEnv.Artwork("t5"));
                Assert.Empty(TestEnv.Artwork("t1"));
                Assert.Empty(TestEnv.Artwork("t2"));
                Assert.Single(TestEnv.Artwork("t3"));
                Assert.Equal(Cursors.Default, w.Form.Cursor);
            }
        }
    }
}
