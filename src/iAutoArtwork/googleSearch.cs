/*
 * Collects candidate cover images for one album and lists each as a row in a ListView. Artwork
 * already on the iTunes track is loaded first. A background thread then adds images from the album
 * art fetcher and from Google image search pages, trying looser queries as earlier ones fail. All
 * state is static and shared, so the constructor must bind the ListViews before launchSearch fills
 * the results array and starts the worker. The worker runs findCovers, sortCovers and
 * UIUpdateImageSources in that order, then clears the thread reference and raises SearchDone.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Management;
using AlbumArtFetcher;
using iTunesLib;

namespace iAutoArtwork
{
    /// <summary>
    /// All fields and most methods are static, so only one search exists for the whole program, and
    /// each new instance just rebinds the shared ListViews and resets the counters.
    /// </summary>
    public class googleSearch
    {
        /// <summary>
        /// One candidate cover; the ListView row stores a boxed copy in its Tag, while
        /// _searchResults holds separate copies, so changes to one copy do not reach the others.
        /// </summary>
        public struct iImage
        {
            public Bitmap bmp;
            /// <summary>
            /// Filled by imageProcessing.getHash for fetcher and web images only; artwork loaded
            /// from the iTunes track keeps 0, so such entries count as equal to each other in
            /// sortCovers.
            /// </summary>
            public Int64 hash;
            /// <summary>
            /// Higher values sort earlier; sortCovers adds to it when duplicates are found.
            /// </summary>
            public int priority;
            public String source;

            /// <summary>
            /// Holds the NodeInfo in effect when the image was found, including any album or artist
            /// trimming done by the fallback steps up to that point.
            /// </summary>
            public NodeInfo _albumInfo;
            public ListViewItem _item;
        }
        // Autmoatic Cover Art Fetcher
        private static AlbumArtFetcher.Fetcher _fetcher = new AlbumArtFetcher.Fetcher();

        /// <summary>
        /// Guards the temp-file counter and the creation of the Cache folder, which both the
        /// caller's thread and the worker thread use.
        /// </summary>
        private static Mutex mut = new Mutex();
        /// <summary>
        /// The row chosen by selectItem rather than by the user; UIUpdateImageSources checks it to
        /// decide whether it may move the selection after sorting.
        /// </summary>
        private static ListViewItem _computerSelectedItem = null;

        /// <summary>
        /// Null means no search is running; abortAll, startSearch and the failure path in
        /// launchSearch all reset it, and isDone reads it.
        /// </summary>
        private static Thread _searchThread;
        private static NodeInfo _albumInfo;

        /// <summary>
        /// Sized in launchSearch to the image limit plus the track's artwork count; only the first
        /// _numSearchResults entries are valid.
        /// </summary>
        private static iImage[] _searchResults = null;
        private static int _numSearchResults = 0;
        private static ListView _sourceListing;
        /// <summary>
        /// Not a list of results; it only receives status text through iCom.progressSetText.
        /// </summary>
        private static ListView _iTunesLabelText;

        private static int _maxImages;
        /// <summary>
        /// When true, findCovers skips the fallback ladder and queries _albumInfo._customSearch
        /// instead.
        /// </summary>
        private static bool _customSearchString = false;

        /// <summary>
        /// Names temp files by number; the constructor resets it to 0, so later runs reuse the same
        /// file names.
        /// </summary>
        private static int _currentTmpFileLocation = 0;

        /// <summary>
        /// Returns a fresh cache path with no extension, e.g. when the counter is at 2 it becomes 3
        /// and the result is StartupPath\Cache\3; the folder is created on first use.
        /// </summary>
        public static string getCurrentTmpFileLocation()
        {
            mut.WaitOne();

            if (!System.IO.Directory.Exists(Application.StartupPath + "\\Cache\\"))
                System.IO.Directory.CreateDirectory(Application.StartupPath + "\\Cache\\");

            _currentTmpFileLocation++;

            mut.ReleaseMutex();
            return Application.StartupPath + "\\Cache\\" + _currentTmpFileLocation;
        }

        /// <summary>
        /// Stops a running worker with Thread.Abort, then waits for it to finish; any exception
        /// from Join is swallowed, and the reference is cleared so isDone reports true.
        /// </summary>
        public static void abortAll()
        {
            if (_searchThread != null)
            {
                _searchThread.Abort();
                try
                {
                    _searchThread.Join();
                }
                catch
                {
                }
                _searchThread = null;
            }
        }

        public static bool isDone()
        {
            return _searchThread == null;
        }

        /// <summary>
        /// The ref parameters are only copied into static fields. The running thread reference is
        /// set to null without aborting the thread, so a search still in progress keeps running
        /// unseen.
        /// </summary>
        public googleSearch(ref ListView sourceListing, ref ListView iTunesLabelText)
        {
            _sourceListing = sourceListing;
            _iTunesLabelText = iTunesLabelText;

            _searchThread = null;
            _searchResults = null;
            _numSearchResults = 0;
            _currentTmpFileLocation = 0;
        }

        /// <summary>
        /// Runs on the caller's thread. It stops any earlier search, clears the list, reads the
        /// album's first track through the iTunes COM object, and loads that track's artwork into
        /// the results before starting the worker. It returns null when the track cannot be read.
        /// </summary>
        public static Thread launchSearch(NodeInfo albumInfo, int maxImagesToFind, bool isCustomSearch)
        {

            // This must come first so an old worker is no longer writing into the shared array and
            // counter while they are reset below.
            stopSearch();

            _maxImages = maxImagesToFind;
            _customSearchString = isCustomSearch;
            _numSearchResults = 0;
            _albumInfo = albumInfo;
            // Invoke runs the clear on the ListView's UI thread and waits for it, so this works
            // from any calling thread.
            _sourceListing.Invoke(new MethodInvoker(_sourceListing.Items.Clear));

            // The thread is created here but started only at the end, after the track artwork is
            // in the array, so the worker appends after those entries.
            _searchThread = new Thread(new ThreadStart(startSearch));
            _searchThread.Name = (albumInfo._album + " Search Thread");

            iTunesApp iTunesApp = new iTunesLib.iTunesAppClass();
            IITTrack iTunesTrack;

            // _isSelected chooses between the current iTunes selection and a source/playlist path;
            // both use _firstSongIndex exactly as given.
            if (!(_albumInfo._isSelected))
                iTunesTrack = iTunesApp.Sources[_albumInfo._sourceIndex].Playlists[_albumInfo._playlistIndex].Tracks[_albumInfo._firstSongIndex];
            else
                iTunesTrack = iTunesApp.SelectedTracks[_albumInfo._firstSongIndex];

            // On failure an explanatory row is shown and the thread is never started; clearing the
            // reference lets isDone report true right away.
            if (iTunesTrack == null)
            {
                ListViewItem _item = new ListViewItem("●");
                _item.SubItems.Add("iAutoArtwork cannot access track information from iTunes.");
                _sourceListing.Invoke(new UIadditemToList(additemToList), _sourceListing, _item);
                _searchThread = null;
                return null;
            }

            // For example, a limit of 10 and a track with 2 artworks gives 12 slots, enough for
            // both artworks plus up to 10 worker results.
            _searchResults = new iImage[_maxImages+iTunesTrack.Artwork.Count];

            // iTunes artwork collections are indexed from 1, hence the loop runs from 1 to Count
            // inclusive.
            for (int i = 1; i <= iTunesTrack.Artwork.Count; i++)
            {
                // Save the current art in a temp location.
                String filename = getCurrentTmpFileLocation();

                if (iTunesTrack != null)
                {
                        try
                        {
                            // If saving or loading fails, the catch skips this artwork without
                            // taking a slot, so the counter stays dense.
                            iTunesTrack.Artwork[i].SaveArtworkToFile(filename);
                            iImage image = new iImage();
                            image.bmp = new Bitmap(filename);
                            image.priority = 50; // Artwork to be added before google searches.
                            image.source = "iTunes Track Artwork #" + i;

                            ListViewItem item = new ListViewItem("●");
                            item.SubItems.Add(image.source);
                            item.SubItems.Add(image.bmp.Width + " x " + image.bmp.Height);

                            image._item = item;
                            item.Tag = image;
                            _sourceListing.Invoke(new UIadditemToList(additemToList), _sourceListing, item);
                            // Only the very first row added is selected automatically and
                            // remembered as the computer's choice.
                            if (_sourceListing.Items.Count == 1)
                                _sourceListing.Invoke(new UIselectItem(selectItem), item);

                            
                            // Store this so we can cache it to disk later.
                            _searchResults[_numSearchResults] = image;
                            _numSearchResults++;
                        }
                        catch (Exception)
                        {
                            // Skip artwork that can't be read.
                        }
                }
            }
            _searchThread.Priority = ThreadPriority.AboveNormal;
            _searchThread.Start();
            return _searchThread;
        }

        /// <summary>
        /// Convenience form: up to 10 images, using the fallback ladder rather than a custom query.
        /// </summary>
        public static Thread launchSearch(NodeInfo albumInfo)
        {
            return launchSearch(albumInfo, 10, false);
        }

        private static void stopSearch()
        {
            abortAll();
        }

        /// <summary>
        /// Worker entry point. Sorting must come before UIUpdateImageSources, because row numbers
        /// are written in array order. The thread reference is cleared before SearchDone so
        /// handlers see isDone as true.
        /// </summary>
        private static void startSearch()
        {
            findCovers();

            sortCovers();

            UIUpdateImageSources();

            _searchThread = null;

            // With no subscriber SearchDone is null and the call throws; the catch absorbs that as
            // well as any exception from a handler.
            try
            {
                // Invoke Event Handler (optional)
                SearchDone();
            }
            catch
            {
            }
        }

        public delegate void SearchDoneCallback();
        /// <summary>
        /// Raised on the worker thread, so handlers that touch controls need to marshal to the UI
        /// thread themselves.
        /// </summary>
        public static event SearchDoneCallback SearchDone;

        private delegate void UIUpdateImageSourcesCallback();
        /// <summary>
        /// Numbers the rows 1..n in the order of the sorted array, e.g. [fetcher image, track art,
        /// web image] becomes rows "1", "2", "3". It then re-sorts the ListView by that number
        /// column and either moves the automatic selection to the top row or adds a "No images
        /// found." row.
        /// </summary>
        private static void UIUpdateImageSources()
        {
            try
            {
                // Called from the worker, so it re-enters itself on the UI thread through Invoke
                // and does the work there.
                if (_sourceListing.InvokeRequired)
                {
                    _sourceListing.Invoke(new UIUpdateImageSourcesCallback(UIUpdateImageSources));
                }
                else
                {
                    // Update #s
                    for (int i = 1; i < (_numSearchResults + 1); i++)
                        _searchResults[i - 1]._item.Text = i.ToString();

                    // Sort Results
                    if (_numSearchResults > 1)
                    {
                        // Sorts by the numbers just written into column 0; this works because each
                        // array entry's _item refers to the same ListViewItem object that is shown
                        // in the list.
                        ListViewItemComparerAscendingInt imageNumSorter = new ListViewItemComparerAscendingInt(0);
                        // Removes a trailing arrow and the space before it (two characters) from
                        // every header, so only column 0 ends up marked.
                        for (int c = 0; c < _sourceListing.Columns.Count; c++)
                            if (_sourceListing.Columns[c].Text.EndsWith("▲") || (_sourceListing.Columns[c].Text.EndsWith("▼")))
                                _sourceListing.Columns[c].Text = _sourceListing.Columns[c].Text.Remove(_sourceListing.Columns[c].Text.Length - 2);
                        _sourceListing.Columns[0].Text += " " + '▼';
                        // Assigning the sorter sorts the rows. It is cleared afterwards so rows
                        // added by a later search are not re-sorted by it.
                        _sourceListing.ListViewItemSorter = imageNumSorter;
                        // The selection moves to the new top row only if the current selection is
                        // still the one the code picked, so a row the user clicked is left alone.
                        if (_sourceListing.SelectedItems.Count > 0 && _sourceListing.SelectedItems[0] == _computerSelectedItem)
                            _sourceListing.Items[0].Selected = true;
                        _sourceListing.ListViewItemSorter = null;
                    }
                    else if (_numSearchResults == 0)
                    {
                        // This branch runs on the UI thread, so the placeholder row is added
                        // directly without Invoke.
                        ListViewItem item = new ListViewItem("●");
                        item.SubItems.Add("No images found.");
                        _sourceListing.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                globals.logError(ex);
            }
        }

        /// <summary>
        /// Runs two passes over the valid entries. The first adds 2 for every other entry with the
        /// same hash, minus 1 when the other copy is wider. The second pass orders the entries by
        /// priority, highest first.
        /// </summary>
        private static void sortCovers()
        {
            try
            {
                // Tweak Priorities.
                for (int i = 0; i < _numSearchResults; i++)
                {
                    // Example: two copies of one picture, 500 and 300 pixels wide, both at -14.
                    // The 500-wide copy becomes -12 and the 300-wide copy becomes -13, so the
                    // larger copy ranks higher.
                    for (int j = 0; j < _numSearchResults; j++)
                    {
                        if ((i != j) && (_searchResults[i].hash == _searchResults[j].hash))
                        {
                            _searchResults[i].priority += 2;
                            if (_searchResults[i].bmp.Width < _searchResults[j].bmp.Width)
                                _searchResults[i].priority -= 1;
                        }
                    }

                }

                // Sort Covers (bubblesort)
                for (int i = _numSearchResults - 1; i >= 0; i--)
                {
                    // Each pass pushes the lowest remaining priority right to index i, leaving the
                    // array in descending order.
                    for (int j = 1; j <= i; j++)
                    {
                        // Entries swap only on a strict less-than, so equal priorities keep their
                        // original order: track artwork first, then results in discovery order.
                        if (_searchResults[j - 1].priority < _searchResults[j].priority)
                        {
                            iImage tempImage = _searchResults[j - 1];
                            _searchResults[j - 1] = _searchResults[j];
                            _searchResults[j] = tempImage;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                globals.logError(ex);
            }
        }

        private delegate void UIadditemToList(ListView listViewControl, ListViewItem item);
        /// <summary>
        /// Called through Invoke from either thread; a failed add is swallowed, leaving the image
        /// in _searchResults without a visible row.
        /// </summary>
        private static void additemToList(ListView listViewControl, ListViewItem item)
        {
            // Add the Item
            try
            {
                listViewControl.Items.Add(item);
            }
            catch (Exception)
            {
            }
        }

        private delegate void UIselectItem(ListViewItem item);
        /// <summary>
        /// Runs on the UI thread through Invoke and records the row so a later selection can be
        /// told apart from the user's own.
        /// </summary>
        private static void selectItem(ListViewItem item)
        {
            item.Selected = true;
            _computerSelectedItem = item;
        }

        /// <summary>
        /// After a connectivity check, each outer pass builds one URL for the current
        /// smartSearchAttempt step, downloads that page and reads images from it in the inner loop.
        /// Any exception, including "no image returned" when a page runs out of entries, moves to
        /// the next step until step 10 fails. numDownloaded counts across all steps, so _maxImages
        /// limits the whole search.
        /// </summary>
        private static void findCovers()
        {
            try
            {
                // Try to Contact Google.com
                WebClient pi2 = new WebClient();
                // A failed fetch of the Google home page ends the search before any query is sent.
                pi2.DownloadData("http://www.google.com/");
            }
            catch (Exception ex)
            {
                // An abort is not reported as a lost connection; it may arrive directly or
                // wrapped, which the inner message text comparison catches.
                if (!(ex is ThreadAbortException) && (ex.InnerException == null || ex.InnerException.Message != "Thread was being aborted."))
                {
                    ListViewItem item = new ListViewItem("●");
                    item.SubItems.Add("Internet connection NOT available!");
                    _sourceListing.Invoke(new UIadditemToList(additemToList), _sourceListing, item);
                    iCom.progressSetText(_iTunesLabelText, "Status: Internet connection not available.", Color.Red);
                }
                // Returning here leaves the red status in place instead of setting Ready.
                return;
            }

            string lastLink = String.Empty;
            int numDownloaded = 0;

            // -1 means the album art fetcher is tried first. From 0 up to 10 the image search falls back to ever looser queries.
            int smartSearchAttempt = -1;


            iCom.progressSetText(_iTunesLabelText, "Status: Searching for Art-> " + _albumInfo._album + ", " + _albumInfo._artist, Color.SteelBlue);
            while (true)
            {
                try
                {
                    // Compose the URL
                    String search_URLbegining = "http://images.google.com/images?sourceid=navclient&ie=UTF-8&q=";
                    string search_URL = string.Empty;

                    // Process of creating search URL based on the result attempt.
                    if (!_customSearchString)
                    {
                        // The step blocks below are separate ifs, not else-ifs, so a step that
                        // does not apply increments the counter and falls into the next block in
                        // the same pass. On fetcher success the counter stays -1, so no page is
                        // downloaded and the fetcher's image is used directly.
                        if (smartSearchAttempt == -1)
                        {
                            // first try to use the album art fetcher.
                            if (_fetcher.Fetch(_albumInfo._artist, _albumInfo._album))
                                search_URL = _fetcher.coverURL;
                            else
                                smartSearchAttempt++;
                        }
                        // Cuts the album at the first "Disc "/"Disk " in any of the four casings
                        // checked, e.g. "Hits Disc 2" becomes "Hits ". No URL is set here, so the
                        // page comes back empty, and the resulting exception moves on to step 1
                        // with the shortened name.
                        if (smartSearchAttempt == 0)
                        {
                            if (_albumInfo._album.IndexOf("Disc ") != -1)
                                _albumInfo._album = _albumInfo._album.Substring(0, _albumInfo._album.IndexOf("Disc "));
                            else if (_albumInfo._album.IndexOf("Disk ") != -1)
                                _albumInfo._album = _albumInfo._album.Substring(0, _albumInfo._album.IndexOf("Disk "));
                            else if (_albumInfo._album.IndexOf("disk ") != -1)
                                _albumInfo._album = _albumInfo._album.Substring(0, _albumInfo._album.IndexOf("disk "));
                            else if (_albumInfo._album.IndexOf("disc ") != -1)
                                _albumInfo._album = _albumInfo._album.Substring(0, _albumInfo._album.IndexOf("disc "));
                            else
                                smartSearchAttempt++;
                        }
                        // Steps 1 to 3 each apply only when one of album, artist or track is
                        // blank, and quote the other two fields instead.
                        if (smartSearchAttempt == 1)
                        {
                            if (_albumInfo._album.Trim() == string.Empty)
                                search_URL = search_URLbegining + "\"" + Uri.EscapeDataString(_albumInfo._artist) + "\" \"" + Uri.EscapeDataString(_albumInfo._track) + "\"";
                            else
                                smartSearchAttempt++;
                        }
                        if (smartSearchAttempt == 2)
                        {
                            if (_albumInfo._artist.Trim() == string.Empty)
                                search_URL = search_URLbegining + "\"" + Uri.EscapeDataString(_albumInfo._album) + "\" \"" + Uri.EscapeDataString(_albumInfo._track) + "\"";
                            else
                                smartSearchAttempt++;
                        }
                        if (smartSearchAttempt == 3)
                        {
                            if (_albumInfo._track.Trim() == string.Empty)
                                search_URL = search_URLbegining + "\"" + Uri.EscapeDataString(_albumInfo._album) + "\" \"" + Uri.EscapeDataString(_albumInfo._artist) + "\"";
                            else
                                smartSearchAttempt++;
                        }
                        // Like step 0, steps 4 and 5 only shorten a field, e.g. "Album (Live)"
                        // becomes "Album " and artist "A/B" becomes "A", and then move on through
                        // the empty-page exception.
                        if (smartSearchAttempt == 4)
                        {
                            if (_albumInfo._album.IndexOf("(") != -1)
                                _albumInfo._album = _albumInfo._album.Split('(')[0];
                            else
                                smartSearchAttempt++;
                        }
                        if (smartSearchAttempt == 5)
                        {
                            if (_albumInfo._artist.IndexOf("/") != -1)
                                _albumInfo._artist = _albumInfo._artist.Split('/')[0];
                            else
                                smartSearchAttempt++;
                        }
                        // Used only for albums whose genre is "soundtrack", ignoring case.
                        if (smartSearchAttempt == 6)
                        {
                            if (_albumInfo._genre.ToLower() == "soundtrack")
                                search_URL = search_URLbegining + "\"" + Uri.EscapeDataString(_albumInfo._album) + "\" Soundtrack ";
                            else
                                smartSearchAttempt++;

                        }
                        // Steps 7 to 10 always produce a URL, going from quoted album and artist,
                        // to quoted album, to unquoted album and artist, to unquoted album alone.
                        if (smartSearchAttempt == 7)
                            search_URL = search_URLbegining + "\"" + Uri.EscapeDataString(_albumInfo._album) + "\" \"" + Uri.EscapeDataString(_albumInfo._artist) + "\"";
                        if (smartSearchAttempt == 8)
                            search_URL = search_URLbegining + "\"" + Uri.EscapeDataString(_albumInfo._album) + "\"";
                        if (smartSearchAttempt == 9)
                            search_URL = search_URLbegining + Uri.EscapeDataString(_albumInfo._album) + " " + Uri.EscapeDataString(_albumInfo._artist);
                        if (smartSearchAttempt == 10)
                            search_URL = search_URLbegining + Uri.EscapeDataString(_albumInfo._album);
                    }
                    else
                    {
                        // Custom searches start at step 5, so their web images rank at -10 or
                        // lower. The same URL is retried after each failure until the counter
                        // passes 10, giving six attempts at most.
                        if (smartSearchAttempt < 5)
                            smartSearchAttempt = 5;

                        // Text starting with "http" is used as a complete URL; anything else is
                        // escaped into an image search query.
                        if (_albumInfo._customSearch.StartsWith("http"))
                            search_URL = _albumInfo._customSearch;
                        else
                            search_URL = search_URLbegining + Uri.EscapeDataString(_albumInfo._customSearch);
                    }



                    // Download the Webpage Source
                    iImage image = new iImage();

                    string wp_Source = string.Empty;
                    if (smartSearchAttempt != -1)
                    {
                        MemoryStream downloadedStream = new MemoryStream();

                        // The byte count returned sizes the buffer, and the stream is rewound
                        // first because DownloadFile leaves its position at the end.
                        int fileSize = DownloadFile(search_URL, downloadedStream);
                        downloadedStream.Seek(0, SeekOrigin.Begin);
                        byte[] bytes = new byte[fileSize];
                        downloadedStream.Read(bytes, 0, fileSize);
                        downloadedStream.Close();

                        System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
                        // ASCII decoding replaces non-ASCII bytes with '?'; the replace that
                        // follows turns each "%25" back into "%", undoing one level of
                        // percent-encoding in the links.
                        wp_Source = ascii.GetString(bytes);
                        wp_Source = wp_Source.Replace("%25", "%");
                    }




                    // Loop through the file until you have images you want.
                    int lastLocationFound = 0;
                    // Set only after the fetcher image, so the next outer pass starts the web
                    // ladder at step 0 instead of ending the search.
                    bool searchNextSource = false;

                    while (true)
                    {
                        // Get the link for the cover image
                        if (smartSearchAttempt != -1)
                        {
                            int sizeOfImage = 0;
                            int width, height;
                            width = height = 0;
                            // findNextCover advances lastLocationFound itself; an empty result
                            // means the page is used up, and the throw moves on to the next step.
                            lastLink = findNextCover(wp_Source, ref lastLocationFound, ref sizeOfImage, ref width, ref height);
                            if (lastLink == string.Empty)
                                throw new Exception("no image returned");

                            // check for image file size restrictions..
                            if (globals._prefsGet_LimitFileSize())
                            {
                                // Skipping with continue is safe because findNextCover has already
                                // moved past this entry.
                                if (sizeOfImage > globals._prefsGet_FileSize())
                                {
                                    continue;
                                }
                            }
                            else if ((double)Math.Abs(width - height) / width > 10)
                            {
                                // With the size limit off, an entry is dropped before download
                                // when |width − height| / width is above 10, e.g. 100 x 1200 gives
                                // 11.
                                continue;
                            }


                            // Grab the Cover
                            String cache_filename = getCurrentTmpFileLocation();
                            // If the download fails, loading the Bitmap throws, and the outer
                            // catch moves to the next step, so the rest of this page is not read.
                            DownloadFile(lastLink, cache_filename);
                            // After loading, images whose |width − height| / width is above 0.1
                            // are rejected, e.g. 500 x 560 gives 0.12 and is dropped, while 500 x
                            // 540 gives 0.08 and is kept.
                            Bitmap downloadedBitmap = new Bitmap(cache_filename);

                            // Check for image aspect range restrictions
                            if (((double)Math.Abs(downloadedBitmap.Width - downloadedBitmap.Height) / downloadedBitmap.Width) > .1)
                            {
                                // Not square enough.. let's try the next one.
                                downloadedBitmap.Dispose();
                                continue;
                            }

                            String[] sourceSplit = lastLink.Split('/');

                            // Works on a copy so the file-backed bitmap can be disposed below,
                            // which releases the lock on the cache file.
                            image.bmp = new Bitmap(downloadedBitmap);
                            // Each web result gets its own priority, and each fallback step lowers
                            // the rank by 2; attempt 7, for example, gives -14. The fetcher's image
                            // (1000) and the track's own artwork (50) therefore always sort above
                            // web results before duplicates are counted.
                            image.priority = -(2 * smartSearchAttempt);
                            image.hash = imageProcessing.getHash(downloadedBitmap);
                            image._albumInfo = _albumInfo;

                            // Set Image Source to the first non-empty part after the protocol.
                            image.source = "Unknown";
                            for (int i = 2; i < sourceSplit.Length; i++)
                            {
                                if (sourceSplit[i] != string.Empty)
                                {
                                    image.source = sourceSplit[i];
                                    break;
                                }
                            }


                            downloadedBitmap.Dispose();
                        }
                        else
                        {
                            // Fetcher step: a copy of the fetcher's image at priority 1000, with
                            // the same hash used for duplicate checks as web images.
                            image.bmp = new Bitmap(_fetcher.GetImage());
                            image.priority = 1000;
                            image.hash = imageProcessing.getHash(image.bmp);
                            image._albumInfo = _albumInfo;
                            image.source = "MITETOR Smart Search";
                        }

                        // Add it to the ListView
                        ListViewItem item = new ListViewItem("●");
                        item.SubItems.Add(image.source);
                        item.SubItems.Add(image.bmp.Width + " x " + image.bmp.Height);

                        image._item = item;

                        item.Tag = image;
                        // Marshalled to the UI thread; the first row ever added is selected
                        // automatically.
                        _sourceListing.Invoke(new UIadditemToList(additemToList), _sourceListing, item);
                        if (_sourceListing.Items.Count == 1)
                            _sourceListing.Invoke(new UIselectItem(selectItem), item);

                        // add to search results
                        _searchResults[_numSearchResults] = image;
                        // The worker stops once numDownloaded reaches _maxImages, so for a
                        // positive limit the slots reserved in launchSearch are enough.
                        _numSearchResults++;


                        // Steps past the current entry so the next findNextCover call does not
                        // find it again.
                        lastLocationFound++;
                        numDownloaded++;
                        // Continue to next result when image number restriction is active.
                        if (numDownloaded < _maxImages)
                        {
                            // Web steps keep reading the same page until the limit is reached;
                            // after the fetcher image, the flag and increment start the web ladder
                            // at step 0.
                            if (smartSearchAttempt != -1)
                                continue;
                            smartSearchAttempt++;
                            searchNextSource = true;
                        }
                        break;
                    }
                    if (searchNextSource)
                        continue;
                    // Reached once the image limit is met, ending the whole search.
                    break;
                }
                catch (Exception ex)
                {
                    // An abort ends the search; any other error moves on one step, and a failure
                    // at step 10 falls through to the break.
                    if (!(ex is ThreadAbortException))
                    {
                        if (smartSearchAttempt < 10)
                        {
                            smartSearchAttempt++;
                            continue;
                        }
                    }
                }
                break;
            }
            // On abort the runtime re-raises ThreadAbortException at the end of the catch block,
            // so only a search that ends normally reaches this status update.
            iCom.progressSetText(_iTunesLabelText, "Status: Ready", Color.Green);
        }

        /// <summary>
        /// Returns the leading digits before the first non-digit, e.g. " 45k" gives 45. A string
        /// that is all digits, or that starts with a non-digit, yields 0.
        /// </summary>
        private static int getSizeFromString(String size)
        {
            try
            {
                size = size.Trim();
                for (int c = 0; c < size.Length; c++)
                    if (!Char.IsNumber(size, c))
                        return int.Parse(size.Substring(0, c));
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Takes the text before the first 'x', after lower-casing so "X" also splits, e.g. "640 x
        /// 480" gives 640; text that cannot be parsed gives 0.
        /// </summary>
        private static int getWidthFromString(String size)
        {
            try
            {
                size = size.ToLower();
                return int.Parse(size.Split('x')[0].Trim());
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Takes the text after the first 'x', e.g. "640 x 480" gives 480; a missing part or
        /// unparsable text gives 0.
        /// </summary>
        private static int getHeightFromString(String size)
        {
            try
            {
                size = size.ToLower();
                return int.Parse(size.Split('x')[1].Trim());
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Reads one result entry from a page that contains a "dyn.setResults([" array. On the
        /// first call (lastLocation 0) it jumps past that 16-character marker; later calls resume
        /// at lastLocation. It returns field 3 of the entry's first bracketed list as the link, and
        /// parses field 9 for size and dimensions.
        /// </summary>
        private static String findNextCover(String search, ref int lastLocation, ref int sizeOfImage, ref int width, ref int height)
        {
            // Defaults used if parsing stops early: size 300, and the caller's width and height
            // are left at 0.
            sizeOfImage = 300;
            string ret = String.Empty;
            String cut = string.Empty;

            try
            {
                // Find Next Instance of an Image
                int searchIndex = 0;
                if (lastLocation == 0)
                    searchIndex = search.IndexOf("dyn.setResults([") + 16;
                else
                    searchIndex = lastLocation;

                int endIndex = search.IndexOf("]]);", searchIndex, search.Length - searchIndex) - 1;

                // Cut searched output, and print results
                cut = search.Substring(searchIndex, endIndex - searchIndex + 16);

                // Cut match, if any, and attempt to add it to metadata vault
                int start = cut.IndexOf("[", 0);
                int end = cut.IndexOf("]", start, cut.Length - start) - 1;
                cut = cut.Substring(start, end - start);

                // Split bits...
                String[] cutBits = cut.Split(',');

                // get the image link
                ret = cutBits[3].Replace("\"", "");



                // Next crop size and dimensions from the junk.
                String[] sourceData = cutBits[9].Replace("\"", "").Split('-');
                // For field 9 such as "640 x 480 pixels - 45k", splitting on '-' gives size 45
                // from the second part, and width 640 and height 480 from the first part once
                // "pixels" is removed.
                sizeOfImage = getSizeFromString(sourceData[1]);
                width = getWidthFromString(sourceData[0].Replace("pixels", ""));
                height = getHeightFromString(sourceData[0].Replace("pixels", ""));
                // end is an offset inside the cut text, so adding searchIndex gives the position
                // in the page just before the entry's closing bracket; the caller adds 1 before
                // the next call.
                lastLocation = (end + searchIndex);
            }
            catch (Exception)
            {
                // Any parse failure marks the page as used up, so the caller's next call also
                // returns empty.
                lastLocation = search.Length;
                return string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// Streams a URL to a new local file in 1 KB chunks and returns the number of bytes
        /// written. Errors are printed to the console and not rethrown, so a failure returns the
        /// count so far (0 if the request failed) and may leave a partial file or none at all.
        /// </summary>
        public static int DownloadFile(
            string remoteFilename,
            string localFilename)
        {
            // Function will return the number of bytes processed
            // to the caller. Initialize to 0 here.
            int bytesProcessed = 0;

            // Assign values to these objects here so that they can
            // be referenced in the finally block
            Stream remoteStream = null;
            Stream localStream = null;
            WebResponse response = null;

            // Use a try/catch/finally block as both the WebRequest and Stream
            // classes throw exceptions upon error
            try
            {
                // Create a request for the specified remote file name
                WebRequest request =
                    WebRequest.Create(remoteFilename);
                if (globals._DownloadTimeoutEnabled)
                    request.Timeout = globals._DownloadTimeout * 1000;

                if (request != null)
                {
                    // Send the request to the server and retrieve the
                    // WebResponse object
                    response = request.GetResponse();
                    if (response != null)
                    {
                        // Once the WebResponse object has been retrieved,
                        // get the stream object associated with the response's data
                        remoteStream = response.GetResponseStream();

                        // Create the local file
                        localStream = File.Create(
                            localFilename);

                        // Allocate a 1k buffer
                        byte[] buffer = new byte[1024];
                        int bytesRead;

                        // Simple do/while loop to read from stream until
                        // no bytes are returned
                        do
                        {
                            // Read data (up to 1k) from the stream
                            bytesRead = remoteStream.Read(
                                buffer, 0, buffer.Length);

                            // Write the data to the local file
                            localStream.Write(buffer, 0, bytesRead);

                            // Increment total bytes processed
                            bytesProcessed += bytesRead;
                        } while (bytesRead > 0);
                    }
                }
            }
            catch (Exception e)
            {
                // Callers learn of failure only through the returned count or a later failure to
                // use the file.
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Close the response and streams objects here 
                // to make sure they're closed even if an exception
                // is thrown at some point
                if (response != null) response.Close();
                if (remoteStream != null) remoteStream.Close();
                if (localStream != null) localStream.Close();
            }
            // Return total bytes processed to caller.
            return bytesProcessed;
        }



        /// <summary>
        /// Appends to the caller's stream at its current position and leaves it open; the caller
        /// owns it and must rewind before reading, as findCovers does.
        /// </summary>
        public static int DownloadFile(
            string remoteFilename,
            System.IO.MemoryStream localStream)
        {
            // Function will return the number of bytes processed
            // to the caller. Initialize to 0 here.
            int bytesProcessed = 0;

            // Assign values to these objects here so that they can
            // be referenced in the finally block
            Stream remoteStream = null;
            WebResponse response = null;

            // Use a try/catch/finally block as both the WebRequest and Stream
            // classes throw exceptions upon error
            try
            {
                // Create a request for the specified remote file name
                WebRequest request =
                    WebRequest.Create(remoteFilename);
                // Same timeout rule as the file overload: seconds multiplied by 1000.
                if (globals._DownloadTimeoutEnabled)
                    request.Timeout = globals._DownloadTimeout * 1000;

                if (request != null)
                {
                    // Send the request to the server and retrieve the
                    // WebResponse object
                    response = request.GetResponse();
                    if (response != null)
                    {
                        // Once the WebResponse object has been retrieved,
                        // get the stream object associated with the response's data
                        remoteStream = response.GetResponseStream();

                        // Allocate a 1k buffer
                        byte[] buffer = new byte[1024];
                        int bytesRead;

                        // Simple do/while loop to read from stream until
                        // no bytes are returned
                        do
                        {
                            // Read data (up to 1k) from the stream
                            bytesRead = remoteStream.Read(
                                buffer, 0, buffer.Length);

                            // Write the data to the memory stream
                            localStream.Write(buffer, 0, bytesRead);

                            // Increment total bytes processed
                            bytesProcessed += bytesRead;
                        } while (bytesRead > 0);
                    }
                }
            }
            catch (Exception e)
            {
                // A failed download returns the bytes received so far, possibly 0, which then
                // gives findCovers an empty page to parse.
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Close the response and stream objects here 
                // to make sure they're closed even if an exception
                // is thrown at some point
                if (response != null) response.Close();
                if (remoteStream != null) remoteStream.Close();
            }
            // Return total bytes processed to caller.
            return bytesProcessed;
        }
    }
}
