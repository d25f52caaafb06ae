/*
 * Opens the main window on the sample library through MainWindow, which resets the environment
 * first. Each test drives the form's own controls or handlers, then waits through MainWindow until
 * loading has ended before reading rows. The resync tests edit the library file in between. They
 * show that a plain source change lists the tracks already loaded, while resync reads the file
 * again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace iAutoArtwork.Tests {
    /// <summary>
    /// Sources, tracks and the display options of the main window.
    /// </summary>
    public class TrackListTests {
        /// <summary>
        /// Forces TestEnv's static set-up before any test here first touches the program's classes.
        /// </summary>
        public TrackListTests() {
            TestEnv.Ensure();
        }

        [Fact]
        public void SourcesListPlaylistsAndTheirTracksByAlbumOrBySong() {
            using (MainWindow w = new MainWindow()) {
                // Podcasts, Videos and Radio are left out.
                Assert.Equal(new[] { "Library", "Road Trip", "Audio CD" }, w.Rows(w.Sources));
                // By album, each row's first column is the album and column 1 is its artist.
                Assert.Equal(new[] { "Harbour Lights", "Greatest Hits Disc 1", "Greatest Hits Disc 2", "Summer Road", "Paper Moon (Remastered)", "Night Shift", "Empty Rooms", "Lost Album" }, w.Rows(w.Tracks));
                Assert.Equal("The Lanterns", w.Tracks.Items[0].SubItems[1].Text);

                // No wait is needed here, since SelectSource waits for the tracks it lists.
                Ui.Get<RadioButton>(w.Form, "radioButton_BySong").Checked = true;
                w.SelectSource("Road Trip");
                Assert.Equal(new[] { "Open Road Theme", "Morning Tide", "Low Water" }, w.Rows(w.Tracks));
                // Column 2 of each song row is the song's album.
                Assert.Equal(new[] { "Summer Road", "Harbour Lights", "Harbour Lights" }, w.Rows(w.Tracks, 2));
            }
        }

        [Fact]
        public void AnUnsupportedSourceSaysSo() {
            using (MainWindow w = new MainWindow()) {
                w.SelectSource("Audio CD");
                Assert.Equal(new[] { "The selected source and playlist are not supported." }, w.Rows(w.Tracks));
            }
        }

        [Fact]
        public void ITunesSelectionListsTheSelectedTracksOrSaysNoneAreSelected() {
            using (MainWindow w = new MainWindow().BySong()) {
                // With iTunes selections on, only tracks marked selected in the library are
                // listed, and the source group is hidden.
                Ui.Get<CheckBox>(w.Form, "_useItunesForSelections").Checked = true;
                w.WaitForTracks();
                Assert.Equal(new[] { "Low Water", "Episode 1" }, w.Rows(w.Tracks));
                Assert.False(Ui.Get<GroupBox>(w.Form, "groupBox_iTunesSources").Visible);

                // Replacing each selected marker leaves no track selected, which resync shows as a
                // single message row.
                File.WriteAllText(TestEnv.Library, File.ReadAllText(TestEnv.Library).Replace("selected\t", "#\t"));
                Ui.Click(w.Form, "button_resyncTracks_Click");
                w.WaitForTracks();
                Assert.Equal(new[] { "No tracks selected within iTunes." }, w.Rows(w.Tracks));
            }
        }

        [Fact]
        public void ResyncReloadsTheLibrary() {
            using (MainWindow w = new MainWindow()) {
                string library = File.ReadAllText(TestEnv.Library);
                // The new track goes into the library ahead of the Road Trip playlist line, so it
                // belongs to Library only.
                File.WriteAllText(TestEnv.Library, library.Replace("playlist\tRoad Trip", "track\tt10\tNew Song\tNew Album\tNew Band\tRock\t1\tMPEG audio file\t/music/new.mp3\nplaylist\tRoad Trip"));
                w.SelectSource("Library");
                // Selecting the source again doesn't read the file again.
                Assert.DoesNotContain("New Album", w.Rows(w.Tracks));

                Ui.Click(w.Form, "button_resyncTracks_Click");
                w.WaitForTracks();
                // After resync the ninth row, following the eight sample albums, is the new album,
                // and Library stays selected.
                Assert.Equal("New Album", w.Rows(w.Tracks)[8]);
                Assert.True(w.Sources.Items[0].Selected);
            }
        }

        [Fact]
        public void ColumnClicksSortBothWays() {
            using (MainWindow w = new MainWindow()) {
                ColumnClickEventArgs artist = new ColumnClickEventArgs(1);
                // Calls the handler directly with column 1, the artist; DoEvents lets the list
                // apply the sort before the rows are read.
                w.Form.listView_trackDisplay_ColumnClick(w.Tracks, artist);
                Application.DoEvents();
                string[] rows = w.Rows(w.Tracks, 1);
                Assert.Equal("Copper Kings", rows[0]);
                Assert.Equal("Various Artists", rows[rows.Length - 1]);
                // The first click sorts ascending and marks the header with ▼; the second click
                // reverses the order and shows ▲.
                Assert.Equal("Artist ▼", w.Tracks.Columns[1].Text);

                w.Form.listView_trackDisplay_ColumnClick(w.Tracks, artist);
                Application.DoEvents();
                rows = w.Rows(w.Tracks, 1);
                Assert.Equal("Various Artists", rows[0]);
                Assert.Equal("Copper Kings", rows[rows.Length - 1]);
                Assert.Equal("Artist ▲", w.Tracks.Columns[1].Text);
            }
        }

        [Fact]
        public void DisplayOptionsShowThumbnailsOfEachRowsArtworkInListAndIconView() {
            using (MainWindow w = new MainWindow()) {
                Assert.False(Ui.Get<Panel>(w.Form, "panel_DisplayOptions").Visible);
                Ui.Get<CheckBox>(w.Form, "checkBox_enableDisplayOptions").Checked = true;
                w.WaitForTracks();

                Assert.Equal(View.Details, w.Tracks.View);
                // Once display options are on, thumbnails exist for the rows: the first row, with
                // its own cover, uses index 0, while the second, with none, uses index 2.
                Assert.Equal(9, w.Tracks.SmallImageList.Images.Count);
                Assert.Equal(new Size(96, 96), w.Tracks.LargeImageList.ImageSize);
                NodeInfo withArt = (NodeInfo)w.Tracks.Items[0].Tag;
                NodeInfo withoutArt = (NodeInfo)w.Tracks.Items[1].Tag;
                Assert.Equal(0, w.Tracks.Items[0].ImageIndex);
                Assert.Equal(2, w.Tracks.Items[1].ImageIndex);
                // The track's own cover against the blank placeholder.
                Assert.NotEqual(Color.White.ToArgb(), withArt._large_image.GetPixel(20, 20).ToArgb());
                Assert.Equal(Color.White.ToArgb(), withoutArt._large_image.GetPixel(20, 20).ToArgb());
                // Kept in the track cache for the next load.
                Assert.Same(withArt, iCom._trackCache[1, 1][1]);

                // Choosing index 1 in the view box switches the list to large icons.
                Ui.Get<ComboBox>(w.Form, "comboBox_TrackView").SelectedIndex = 1;
                Assert.Equal(View.LargeIcon, w.Tracks.View);
            }
        }
    }
}
