/*
 * Selects tracks in the main window and checks the image list that the art search builds: its
 * sources, sizes, ranks and messages. Web results come from the stub server's result page. That
 * page lists the web folder images whose names hold every word of the query and gives each one's
 * pixel size, with the file size rounded up to whole k. Which covers appear therefore follows from
 * the file names there and from the queries the program builds from the track. Images dropped on
 * the list as files, links or browser HTML are added after the results.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace iAutoArtwork.Tests {
    /// <summary>
    /// The art search for a selected track, the custom search, and images dropped on the results.
    /// </summary>
    public class SearchTests {
        public SearchTests() {
            TestEnv.Ensure();
        }

        [Fact]
        public void ArtSearchListsOwnArtworkFetcherCoverAndWebResultsRankedAndNumbered() {
            using (MainWindow w = new MainWindow().BySong()) {
                string whenDone = null;
                // Takes isDone and the first row's rank at the moment SearchDone fires. This
                // checks that ranking and numbering finish before the event.
                googleSearch.SearchDoneCallback done = () => whenDone = googleSearch.isDone() + " " + w.Images.Items[0].Text;
                googleSearch.SearchDone += done;
                try {
                    w.SelectTrack("Morning Tide");
                    Ui.WaitFor(() => whenDone != null);
                } finally {
                    // The handler is removed in finally so it cannot fire during later tests.
                    googleSearch.SearchDone -= done;
                }
                // SearchDone is raised once the results are ranked and numbered.
                Assert.Equal("True 1", whenDone);

                string[] sources = w.Rows(w.Images, 1);
                string[] sizes = w.Rows(w.Images, 2);
                // Row 0 is the program's own pick and row 1 the track's existing artwork, read
                // from its folder beside the library file. The other nine of the 11 rows come from
                // the web.
                Assert.Equal("MITETOR Smart Search", sources[0]);
                Assert.Equal("100 x 100", sizes[0]);
                Assert.Equal("iTunes Track Artwork #1", sources[1]);
                Assert.Equal("120 x 120", sizes[1]);
                Assert.Equal(11, sources.Length);
                Assert.All(sources.Skip(2), s => Assert.Equal("images.google.com", s));
                // The same cover found at 200 and 400 pixels counts as copies, and the widest copy
                // comes first of the web results.
                Assert.Equal("400 x 400", sizes[2]);
                // Not square enough, whatever its file size.
                Assert.DoesNotContain("300 x 100", sizes);
                // After ranking, the first column numbers the rows 1 to 11 from the top.
                Assert.Equal(Enumerable.Range(1, 11).Select(i => i.ToString()), w.Rows(w.Images));
                Assert.True(w.Images.Items[0].Selected);
                // The first row is selected and its image is shown in the picture panel.
                Assert.NotNull(Ui.Get<Panel>(w.Form, "panel_Picture").BackgroundImage);
                Assert.Contains("Status: Searching for Art-> Harbour Lights, The Lanterns", w.StatusText);
            }
        }

        [Fact]
        public void TheFileSizeLimitFromThePreferencesDropsLargerImagesOnlyWhileItIsOn() {
            using (MainWindow w = new MainWindow().BySong()) {
                // A limit of 1 drops the 400 x 400 copy. Turning the limit off brings it back for
                // the next track, while 300 x 100 stays out because of its shape.
                globals._prefsSet_FileSize(1);
                w.SelectTrack("Morning Tide");
                Assert.DoesNotContain("400 x 400", w.Rows(w.Images, 2));

                globals._prefsSet_LimitFileSize(false);
                w.SelectTrack("Low Water");
                Assert.Contains("400 x 400", w.Rows(w.Images, 2));
                Assert.DoesNotContain("300 x 100", w.Rows(w.Images, 2));
            }
        }

        /// <summary>
        /// The full query for each track matches no file name, because the stub needs every word of
        /// the query. Only the looser query, with the part noted beside each case stripped, finds
        /// the listed cover, which then ranks first.
        /// </summary>
        [Theory]
        [InlineData("Gold Rush", "Copper Kings Greatest Hits.png")]     // "Greatest Hits Disc 1": the disc is stripped
        [InlineData("Open Road Theme", "Summer Road Soundtrack.png")]   // a soundtrack
        [InlineData("Paper Moon", "Static Bloom Paper Moon.png")]       // "Paper Moon (Remastered)": the parenthesis is stripped
        [InlineData("Night Shift", "Copper Kings Night Shift.png")]     // "Copper Kings/Ava Stone": the first of several artists
        public void LooserQueriesFindCoversTheFullNamesMiss(string track, string cover) {
            using (MainWindow w = new MainWindow().BySong()) {
                w.SelectTrack(track);
                // The top row here is a web result, not the program's own pick.
                Assert.Equal("images.google.com", w.Rows(w.Images, 1)[0]);
                w.AssertImageIs(cover, 0);
            }
        }

        [Fact]
        public void ANameWithAnAmpersandIsSearchedWhole() {
            // The name leaves out the ampersand. The stub splits queries and names on & among
            // other signs, so the words night and day still match.
            string cover = Path.Combine(TestEnv.Work, "web", "Unheard Night Day.png");
            using (MainWindow w = new MainWindow(() => {
                // Renames Empty Rooms to Night & Day in the library file before the window reads
                // it.
                File.WriteAllText(TestEnv.Library, File.ReadAllText(TestEnv.Library).Replace("Empty Rooms", "Night & Day"));
                // This copies an existing cover so the new file is a real image that
                // Image.FromFile can measure.
                File.Copy(Path.Combine(TestEnv.Work, "web", "Static Bloom Paper Moon.png"), cover, true);
            }).BySong()) {
                w.SelectTrack("Quiet Room");
                // Each looser query finds it again, and only it.
                Assert.All(w.Rows(w.Images, 1), s => Assert.Equal("images.google.com", s));
                for (int row = 0; row < w.Images.Items.Count; row++) {
                    w.AssertImageIs("Unheard Night Day.png", row);
                }
            }
            // Removed so other tests' searches cannot list it.
            File.Delete(cover);
        }

        [Fact]
        public void SearchSaysWhenNothingCanBeFound() {
            using (MainWindow w = new MainWindow().BySong()) {
                w.SelectTrack("Quiet Room");
                Assert.Equal(new[] { "No images found." }, w.Rows(w.Images, 1));

                w.SelectTrack("Lost Song");
                // This track's LOCATION is empty in the library file, so its Location is null.
                Assert.Equal(new[] { "The track 'Lost Song' is not linked properly within iTunes (Source cannot be found)" }, w.Rows(w.Images, 1));

                // Listing from iTunes' own playlists brings in the podcast episode, which is never
                // searched.
                Ui.Get<CheckBox>(w.Form, "_useItunesForSelections").Checked = true;
                w.WaitForTracks();
                w.SelectTrack("Episode 1");
                Assert.Equal(new[] { "Podcast detected, no image search available." }, w.Rows(w.Images, 1));

                // The network is down: the search can't reach the proxy.
                System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
                // A proxy on a closed port makes every request fail to connect, and the old proxy
                // is put back in finally.
                System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("127.0.0.1", TestEnv.ClosedPort);
                try {
                    w.SelectTrack("Low Water");
                    // The connection check fails first, and the search then finds no images.
                    Assert.Equal(new[] { "Internet connection NOT available!", "No images found." }, w.Rows(w.Images, 1));
                    Assert.Contains("Status: Internet connection not available.", w.StatusText);
                } finally {
                    System.Net.WebRequest.DefaultWebProxy = proxy;
                }
            }
        }

        [Fact]
        public void CustomSearchTakesTypedWordsOrAPastedAddress() {
            using (MainWindow w = new MainWindow().BySong()) {
                w.SelectTrack("Quiet Room");
                Ui.Click(w.Form, "button_customSearch_Click");
                // The custom search button shows this panel, and starting a search hides it again.
                Assert.True(Ui.Get<Panel>(w.Form, "panel1_customSearch").Visible);
                Ui.Get<TextBox>(w.Form, "textBox_customSearch").Text = "Copper Kings Night Shift";
                Ui.Click(w.Form, "button_customSearchStart_Click");
                w.WaitForSearch();
                w.AssertImageIs("Copper Kings Night Shift.png", 0);
                Assert.False(Ui.Get<Panel>(w.Form, "panel1_customSearch").Visible);

                Ui.Click(w.Form, "button_customSearch_Click");
                // A pasted search address is used as given. Its q words pick the Soundtrack cover
                // out of the web folder.
                Ui.Get<TextBox>(w.Form, "textBox_customSearch").Text = "http://images.google.com/images?q=Summer+Road+Soundtrack";
                Ui.Click(w.Form, "button_customSearchStart_Click");
                w.WaitForSearch();
                w.AssertImageIs("Summer Road Soundtrack.png", 0);
            }
        }

        [Fact]
        public void ImageColumnClicksSortByRankBothWays() {
            using (MainWindow w = new MainWindow().BySong()) {
                w.SelectTrack("Gold Rush");
                // Column 0 holds the rank. The first click sorts it descending and the second
                // click sorts it back up.
                Ui.Call(w.Form, "listView_imageDisplay_ColumnClick", w.Images, new ColumnClickEventArgs(0));
                Assert.Equal(new[] { "4", "3", "2", "1" }, w.Rows(w.Images));
                Ui.Call(w.Form, "listView_imageDisplay_ColumnClick", w.Images, new ColumnClickEventArgs(0));
                Assert.Equal(new[] { "1", "2", "3", "4" }, w.Rows(w.Images));
            }
        }

        [Fact]
        public void ImageFilesAndHttpImageLinksCanBeDroppedOnTheResults() {
            using (MainWindow w = new MainWindow().BySong()) {
                w.SelectTrack("Quiet Room");
                string file = Path.Combine(TestEnv.Work, "dropped.png");
                File.Copy(Path.Combine(TestEnv.Work, "web", "Summer Road Soundtrack.png"), file, true);

                DragEventArgs enter = drag(new DataObject(DataFormats.FileDrop, new[] { file }));
                Ui.Call(w.Form, "listView_imageDisplay_DragEnter", w.Images, enter);
                // An image file is accepted as a link, while the plain text library file is
                // refused.
                Assert.Equal(DragDropEffects.Link, enter.Effect);
                DragEventArgs notImage = drag(new DataObject(DataFormats.FileDrop, new[] { TestEnv.Library }));
                Ui.Call(w.Form, "listView_imageDisplay_DragEnter", w.Images, notImage);
                Assert.Equal(DragDropEffects.None, notImage.Effect);

                Ui.Call(w.Form, "listView_imageDisplay_DragDrop", w.Images, drag(new DataObject(DataFormats.FileDrop, new[] { file })));
                // A text link to the stub's /img/ address is fetched from the web folder.
                Ui.Call(w.Form, "listView_imageDisplay_DragDrop", w.Images, drag(new DataObject(DataFormats.Text, "http://images.google.com/img/Copper%20Kings%20Night%20Shift.png")));
                // A browser gives the image as an HTML fragment, with its page's text beside it.
                DataObject fromBrowser = new DataObject(DataFormats.Text, "Summer Road");
                // The address is taken from the img src inside the HTML fragment, not from the
                // plain text beside it.
                fromBrowser.SetData(DataFormats.Html, "Version:0.9\r\n<html><body><!--StartFragment--><img alt=\"cover\" src=\"http://images.google.com/img/Static%20Bloom%20Paper%20Moon.png\"><!--EndFragment--></body></html>");
                DragEventArgs browserEnter = drag(fromBrowser);
                Ui.Call(w.Form, "listView_imageDisplay_DragEnter", w.Images, browserEnter);
                Assert.Equal(DragDropEffects.Link, browserEnter.Effect);
                Ui.Call(w.Form, "listView_imageDisplay_DragDrop", w.Images, drag(fromBrowser));
                // The three drops are added after the No images found row, each marked as dropped.
                Assert.Equal(new[] { "No images found.", "User Dropped Image", "User Dropped Image", "User Dropped Image" }, w.Rows(w.Images, 1));
                w.AssertImageIs("Static Bloom Paper Moon.png", 3);
                // Dropped images write their size with a capital X, unlike the web rows.
                Assert.Equal("160 X 160", w.Rows(w.Images, 2)[2]);
                Assert.Equal(9999, ((googleSearch.iImage)w.Images.Items[2].Tag).priority);
            }
        }

        /// <summary>
        /// No keys, position 0,0, every effect allowed and none chosen yet, so whatever DragEnter
        /// decides shows in Effect.
        /// </summary>
        private static DragEventArgs drag(IDataObject data) {
            return new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
        }
    }
}
