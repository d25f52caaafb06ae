/*
 * Drives iTunes through its COM interface from background threads. It lists sources and playlists,
 * fills a list view with tracks or album groups (with cached track data and thumbnails), adds a
 * chosen bitmap as artwork to one track or a run of same-album tracks, and deletes artwork. Each
 * worker reads its arguments from static fields that its start method sets after aborting the
 * previous worker of that kind. Workers report through a status ListView, the progress bar and
 * modal error dialogs, all marshaled to the UI thread. init and initProgressBar must run first,
 * and transferImage reads back the track objects the album loader cached.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Reflection;
using iTunesLib;  // COM iTunes Support

namespace iAutoArtwork
{
    /// <summary>
    /// All state is static. The instance constructor only resets _showImages, so every instance
    /// shares one set of threads, arguments, caches and controls.
    /// </summary>
    public class iCom
    {
        // * Callback for Image transfer is done.
        public delegate void ImageTransferCompletedCallback();
        /// <summary>
        /// Signature of ImageDeleteCompleted, which deleteImages raises on its own worker thread as
        /// its last step.
        /// </summary>
        public delegate void ImageDeleteCompletedCallback();

        // Constructor
        public iCom()
        {
            // Assigns a static field, so constructing any instance turns thumbnail loading off for
            // the next album load.
            _showImages = false;
        }

        /// <summary>
        /// Appended after the per-track failure sentence in transferImage, in both the album and
        /// the single-track branch.
        /// </summary>
        private const string addImageError = "Please try again.  Check to see if iTunes has any error associated with this track.";
        /// <summary>
        /// Filled by init from the running iTunes application object.
        /// </summary>
        public static string iTunesVersion;

        /// <summary>
        /// Read by the album loader thread. When false, no artwork is read, no image lists are
        /// attached and list items get no image index.
        /// </summary>
        public static bool _showImages;

        /// <summary>
        /// Private copy of the bitmap being transferred. transferImageHelper saves it to a temp
        /// file for every track it handles, so it must stay alive until the transfer thread ends.
        /// </summary>
        private static Bitmap _image;
        /// <summary>
        /// Zero-based source and playlist positions for the transfer. Every COM lookup adds one
        /// because the iTunes Sources and Playlists collections start at 1.
        /// </summary>
        private static int _sourceIndexForImage;
        private static int _playlistIndexForImage;
        /// <summary>
        /// One-based track position. In album mode transferImage advances it past each handled
        /// track, so after the run it points at the first track it did not transfer.
        /// </summary>
        private static int _trackIndex;
        private static bool _isByAlbum;
        private static bool _deleteArtIfContains;
        private static bool _usingiTunesSelection;

        /// <summary>
        /// The running transfer worker, or null. The worker sets it to null itself before raising
        /// ImageTransferCompleted, and aboutImageThread also clears it.
        /// </summary>
        public static Thread _imageTransferThread = null;
        /// <summary>
        /// Stops the album loader, then the transfer worker, then the delete worker. Each Abort is
        /// followed by a busy spin until the thread leaves AbortRequested. clearAllCache,
        /// clearCache and clearPlaylistCache call this before touching _trackCache, so no loader is
        /// mid-write when the cache changes.
        /// </summary>
        public static void abortAll()
        {
            if (_albumThread != null)
            {
                _albumThread.Abort();
                while (_albumThread.ThreadState == ThreadState.AbortRequested) { }
                _albumThread = null;
            }

            aboutImageThread();
            stopImageDeleteThread();
        }

        /// <summary>
        /// Creates an iTunes application object to read its version, forgets any recorded album or
        /// transfer thread without stopping it, and allocates the track cache. The first dimension
        /// is Sources.Count + 1 so the one-based source indices used by the loader fit, leaving row
        /// 0 unused. The second dimension allows playlist indices up to 499; larger ones throw
        /// IndexOutOfRangeException. Example: 3 sources give a 4 by 500 array.
        /// </summary>
        public static void init()
        {
            iTunesApp itunesApp = new iTunesApp();
            iTunesVersion = itunesApp.Version;

            _albumThread = null;
            _imageTransferThread = null;

            _trackCache = new System.Collections.Hashtable[itunesApp.Sources.Count + 1, 500];
        }

        /// <summary>
        /// Cancels a running transfer and resets its arguments. The bitmap copy is disposed and the
        /// indices set to -1 only when a worker is recorded. When the worker has already finished
        /// and cleared the field, the copy stays for startImageTransfer to release.
        /// </summary>
        public static void aboutImageThread()
        {
            // Read once: the worker clears the field itself when it ends.
            Thread transferThread = _imageTransferThread;
            if (transferThread != null)
            {
                // Abort on a suspended thread throws ThreadStateException in the .NET Framework,
                // so a suspended worker is only forgotten, not aborted.
                if (transferThread.ThreadState != System.Threading.ThreadState.Suspended)
                {
                    transferThread.Abort();
                    // Busy-waits on the local copy. The worker is not joined, so this returns as
                    // soon as the thread state moves past AbortRequested.
                    while (transferThread.ThreadState == ThreadState.AbortRequested) { }
                }

                _imageTransferThread = null;

                // _image is non-null here whenever a transfer thread was recorded, because
                // startImageTransfer sets the copy before it starts the thread.
                _image.Dispose();
                _sourceIndexForImage = -1;
                _playlistIndexForImage = -1;
                _trackIndex = -1;
                _isByAlbum = false;
                _deleteArtIfContains = false;
            }
        }

        // * Image Transfer *
        public static event ImageTransferCompletedCallback ImageTransferCompleted;
        /// <summary>
        /// Both events are raised on worker threads, not the UI thread, so handlers that touch
        /// controls must marshal themselves. ImageDeleteCompleted also fires at the end of each
        /// delete that transferImageHelper starts before adding artwork.
        /// </summary>
        public static event ImageDeleteCompletedCallback ImageDeleteCompleted;

        // Start Thread
        public static Thread startImageTransfer(Bitmap bmp, int sourceIndex, int playlistIndex, int trackIndex, bool isByAlbum, bool deleteArtIfContains, bool usingiTunesSelection)
        {
            // Must come before the fields are overwritten, since a live worker reads them
            // throughout its run.
            aboutImageThread();

            // Copy is taken before the thread starts so the worker never touches the caller's
            // bitmap. The last transfer's copy is released first when that transfer had ended.
            if (_image != null) _image.Dispose();
            _image = new Bitmap(bmp);
            _sourceIndexForImage = sourceIndex;
            _playlistIndexForImage = playlistIndex;
            _trackIndex = trackIndex;
            _isByAlbum = isByAlbum;
            _deleteArtIfContains = deleteArtIfContains;
            _usingiTunesSelection = usingiTunesSelection;

            // The worker starts at once and nothing is awaited, so this method returns while the
            // transfer is still running.
            _imageTransferThread = new Thread(new ThreadStart(transferImage));
            _imageTransferThread.Name = "Image Transfer Thread";
            _imageTransferThread.Start();

            return _imageTransferThread;
        }

        /// <summary>
        /// Worker body. It resolves the starting track, then either handles that track alone or, in
        /// album mode, walks forward through consecutive tracks with the same album title. For each
        /// track it calls transferImageHelper and writes a status line before and after. A failure
        /// shows an error dialog, which, when dialogs are enabled, blocks this thread until closed
        /// because showErrorDialog uses Control.Invoke. At the end it clears _imageTransferThread,
        /// raises ImageTransferCompleted and writes Status: Ready.
        /// </summary>
        private static void transferImage()
        {
            iTunesLib.iTunesApp itunesApp = new iTunesLib.iTunesApp();

            IITTrack current_itTrack;

            // Outside selection mode, the track object cached by the album loader is preferred
            // over a COM lookup. The cache row is addressed with the loader's _sourceIndex and
            // _playlistIndex, the one-based indices of the last populateAlbumList run. The
            // fallback lookup uses the transfer's own zero-based indices plus one.
            if (!_usingiTunesSelection)
            {
                if (_trackCache[_sourceIndex, _playlistIndex].ContainsKey(_trackIndex))
                {
                    NodeInfo trackNodeInfo = (NodeInfo)_trackCache[_sourceIndex, _playlistIndex][_trackIndex];
                    current_itTrack = trackNodeInfo._trackInfo;
                }
                else
                {
                    // Fallback when the cache has no entry for this track. Sources and Playlists
                    // are indexed from 1, hence the + 1.
                    current_itTrack = itunesApp.Sources[_sourceIndexForImage + 1].Playlists[_playlistIndexForImage + 1].Tracks[_trackIndex];
                }
            }
            else
            {
                // In selection mode _trackIndex is a one-based position in SelectedTracks, read
                // fresh from iTunes.
                current_itTrack = itunesApp.SelectedTracks[_trackIndex];
            }

            if (_isByAlbum)
            {
                // if multiple selection occurred, then we set the image on the rest of the selections.
                try
                {
                    // The starting track's album title is the stop condition for the loop below.
                    // Example: starting at 5, with tracks 5 to 8 on album X and track 9 on Y,
                    // tracks 5, 6, 7 and 8 get the image and _trackIndex is left at 9.
                    String album_title = current_itTrack.Album;
                    String artistName = String.Empty;

                    int end;
                    // end is the one-based index of the last track in the playlist or selection,
                    // which the <= test below includes.
                    if (!_usingiTunesSelection)
                        end = itunesApp.Sources[_sourceIndexForImage + 1].Playlists[_playlistIndexForImage + 1].Tracks.Count;
                    else
                        end = itunesApp.SelectedTracks.Count;

                    // Authentication is checked before every track. When it returns false the loop
                    // stops with no dialog or status line. artistName only receives whatever text
                    // authenticate writes into it.
                    while (_trackIndex <= end && globals.authenticate(ref artistName))
                    {
                        // The first pass fetches the starting track again, which always passes the
                        // album test. Later passes fetch the next position.
                        if (!_usingiTunesSelection)
                        {
                            if (_trackCache[_sourceIndex, _playlistIndex].ContainsKey(_trackIndex))
                            {
                                NodeInfo trackNodeInfo = (NodeInfo)_trackCache[_sourceIndex, _playlistIndex][_trackIndex];
                                current_itTrack = trackNodeInfo._trackInfo;
                            }
                            else
                            {
                                current_itTrack = itunesApp.Sources[_sourceIndexForImage + 1].Playlists[_playlistIndexForImage + 1].Tracks[_trackIndex];
                            }
                        }
                        else
                        {
                            current_itTrack = itunesApp.SelectedTracks[_trackIndex];
                        }

                        // otherwise, if we haven't reached album_title yet, we stop the process by not incrementing the count.
                        if (album_title != current_itTrack.Album)
                            break;

                        progressSetText(_iTunesLabelText, "Status: Transfering Art-> " + current_itTrack.Name, Color.SteelBlue);

                        // tansfer each image from album
                        if (transferImageHelper(_sourceIndexForImage, _playlistIndexForImage, _trackIndex, _deleteArtIfContains))
                        {
                            progressSetText(_iTunesLabelText, "Status: Transfering Art-> " + current_itTrack.Name  + " [DONE]", Color.SteelBlue);
                        }
                        else
                        {
                            // A failed track is reported but does not stop the album loop; the
                            // next track is still attempted.
                            String err = String.Format("The track '{0}' failed to accept the image.  " + addImageError, current_itTrack.Name);
                            showErrorDialog(err);
                            progressSetText(_iTunesLabelText, "Status: Transfering Art-> " + current_itTrack.Name + " [FAILED]", Color.Red);
                        }

                        // The shared field itself is the loop cursor, so transferImageHelper
                        // receives the current position on each pass.
                        _trackIndex++;

                        // and go for next track
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Single-track mode makes exactly one helper call, for the starting track.
                progressSetText(_iTunesLabelText, "Status: Transfering Art-> " + current_itTrack.Name, Color.SteelBlue);

                if (transferImageHelper(_sourceIndexForImage, _playlistIndexForImage, _trackIndex, _deleteArtIfContains))
                {
                    progressSetText(_iTunesLabelText, "Status: Transfering Art-> " + current_itTrack.Name + " [DONE]", Color.SteelBlue);
                }
                else
                {
                    String err = String.Format("The track '{0}' failed to accept the image.  " + addImageError, current_itTrack.Name);
                    showErrorDialog(err);
                    progressSetText(_iTunesLabelText, "Status: Transfering Art-> " + current_itTrack.Name + " [FAILED]", Color.Red);
                }
            }
            
            // Cleared before the event is raised, so a handler that calls startImageTransfer or
            // aboutImageThread sees no running transfer and does not abort this thread.
            _imageTransferThread = null;

            // Raised on this worker thread; the null check skips the call when nothing is
            // subscribed.
            if (ImageTransferCompleted != null)
                ImageTransferCompleted();

            // end
            progressSetText(_iTunesLabelText, "Status: Ready", Color.Green);
        }

        /// <summary>
        /// Adds the stored bitmap to one track as artwork. After a successful authenticate call it
        /// can first delete the track's existing artwork by starting a delete worker and joining
        /// it. It then writes _image to a temp file path from googleSearch, calls
        /// AddArtworkFromFile on the track, and counts one use. It returns false only when saving
        /// or adding throws. A failed authentication writes the returned text as a red status line
        /// and still returns true.
        /// </summary>
        private static bool transferImageHelper(int sourceIndex, int playlistIndex, int trackIndex, bool deleteArtIfContains)
        {
            // Use the iTunes application object.
            String authString = string.Empty;

            iTunesApp itunesApp = new iTunesApp();

             if (globals.authenticate(ref authString))
             {
                
                // isImageDelete bool as an option to first delete the image from this dest. track

                if (deleteArtIfContains)
                    // Delete the images from existing track, but not included image deletion from album list.
                {
                    // Runs deleteImages for this single track with imageIndex -1, meaning all
                    // artwork, using the same zero-based indices. startImageDelete first aborts
                    // any delete already running, including one the user started.
                    Thread imageDeleteThread = startImageDelete(sourceIndex, playlistIndex, trackIndex, false, -1, _usingiTunesSelection);
                    try
                    {
                        // Join makes the delete finish before new artwork is added, so the fresh
                        // image is not removed with the old ones. Exceptions from Join are
                        // ignored.
                        imageDeleteThread.Join();
                    }
                    catch
                    {

                    }
                }

                // The same temp-path helper the album loader uses for its artwork files.
                string strFileName = googleSearch.getCurrentTmpFileLocation();
                
                try
                {
                    // Save bmp to file as a tmp file.
                    _image.Save(strFileName);

                    // The track lookup uses zero-based source and playlist plus one and the
                    // one-based track index, as transferImage does. In selection mode only
                    // trackIndex matters.
                    if (!_usingiTunesSelection)
                        itunesApp.Sources[sourceIndex + 1].Playlists[playlistIndex + 1].Tracks[trackIndex].AddArtworkFromFile(strFileName);
                    else
                        itunesApp.SelectedTracks[trackIndex].AddArtworkFromFile(strFileName);
                    // use count
                    globals.useCount();
                }
                catch
                {
                    // err sending image to iTunes
                    return false;
                }

            }
            else
            {
                progressSetText(_iTunesLabelText, "Status: " + authString, Color.Red);
            }

            // Reached after a successful add and also after a failed authentication.
            return true;
        }




        // ************* Image Delete **************
        private static Thread _imageDeleteThread = null;

        // kill Thread
        public static void stopImageDeleteThread()
        {
            // Aborts the recorded delete worker and spins until its abort request has been
            // handled. The field is cleared either way, so calling this when nothing runs does
            // nothing else.
            if (_imageDeleteThread != null)
            {
                _imageDeleteThread.Abort();
                while (_imageDeleteThread.ThreadState == ThreadState.AbortRequested) { }
            }

            _imageDeleteThread = null;
        }

        // Image Delete Parameters
        
        // start the tread and parameter the statics.
        public static Thread startImageDelete(int sourceIndex, int playlistIndex, int trackIndex, bool isByAlbum, int imageIndex, bool imageDelete_isSelected)
        {
            // Stopping first keeps a running delete worker from reading the static arguments while
            // they are overwritten below. The new worker starts at once and is returned so the
            // caller can join it, as transferImageHelper does.
            stopImageDeleteThread();

            _imageDelete_sourceIndex = sourceIndex;
            _imageDelete_playlistIndex = playlistIndex;
            _imageDelete_trackIndex = trackIndex;
            _imageDelete_isByAlbumx = isByAlbum;
            // -1 means delete all artwork. Any other value is the number of the artwork to delete.
            _imageDelete_imageIndex = imageIndex;
            _imageDelete_isSelected = imageDelete_isSelected;

            _imageDeleteThread = new Thread(new ThreadStart(deleteImages));
            _imageDeleteThread.Name = "Image Delete Thread";
            _imageDeleteThread.Start();

            return _imageDeleteThread;
        }

        /// <summary>
        /// Same as the overload above with imageIndex fixed at -1, so it always deletes all artwork
        /// on the chosen track or album run.
        /// </summary>
        public static Thread startImageDelete(int sourceIndex, int playlistIndex, int trackIndex, bool isByAlbum, bool imageDelete_isSelected)
        {
            stopImageDeleteThread();

            _imageDelete_sourceIndex = sourceIndex;
            _imageDelete_playlistIndex = playlistIndex;
            _imageDelete_trackIndex = trackIndex;
            _imageDelete_isByAlbumx = isByAlbum;
            _imageDelete_imageIndex = -1;
            _imageDelete_isSelected = imageDelete_isSelected;

            _imageDeleteThread = new Thread(new ThreadStart(deleteImages));
            _imageDeleteThread.Name = "Image Delete Thread";
            _imageDeleteThread.Start();

            return _imageDeleteThread;
        }

        /// <summary>
        /// Arguments for deleteImages, written only by the startImageDelete overloads. Source and
        /// playlist are zero-based, while track and image index are one-based. The album loop in
        /// deleteImages advances _imageDelete_trackIndex in place.
        /// </summary>
        static int _imageDelete_sourceIndex;
        static int _imageDelete_playlistIndex;
        static int _imageDelete_trackIndex;
        static bool _imageDelete_isByAlbumx;
        static int _imageDelete_imageIndex;
        static bool _imageDelete_isSelected;

        // Remove all images of the track only.
        // Or all images based on album.

        // If the Thread is canceled, the event is raised to still tell the caller that the procedure is complete.
        private static void deleteImages()
        {            
            // Resolves the starting track, then deletes artwork from it alone or from it and the
            // following tracks that share its album title. The whole run sits inside one try, so
            // the first COM error ends it. A busy iTunes gets a dialog asking to delete again; any
            // other error is shown, written to the status log and logged.
            try
            {
                iTunesApp itunesApp = new iTunesLib.iTunesApp();

                IITTrack itTrack;

                if (!_imageDelete_isSelected) 
                    itTrack = itunesApp.Sources[_imageDelete_sourceIndex + 1].Playlists[_imageDelete_playlistIndex + 1].Tracks[_imageDelete_trackIndex];
                else 
                    itTrack = itunesApp.SelectedTracks[_imageDelete_trackIndex];

                if (_imageDelete_isByAlbumx)
                {
                    // As in transferImage, the starting track's album title is the stop condition,
                    // and the loop's first pass re-fetches the starting track.
                    String album_title = itTrack.Album;

                    // deletes artwork number: _imageDelete_imageIndex from album

                    int end;

                    // end is the one-based index of the last track, included by the <= test.
                    if (!_imageDelete_isSelected)
                        end = itunesApp.Sources[_imageDelete_sourceIndex + 1].Playlists[_imageDelete_playlistIndex + 1].Tracks.Count;
                    else
                        end = itunesApp.SelectedTracks.Count;

                    while (_imageDelete_trackIndex <= end)
                    {
                        if (!_imageDelete_isSelected)
                            itTrack = itunesApp.Sources[_imageDelete_sourceIndex + 1].Playlists[_imageDelete_playlistIndex + 1].Tracks[_imageDelete_trackIndex];
                        else
                            itTrack = itunesApp.SelectedTracks[_imageDelete_trackIndex];

                        // if we have gotten past the end of the album, then we no
                        // no longer need to incrememnt and we stop the process
                        if (album_title != itTrack.Album)
                            break;

                        // Deletes All.
                        if (_imageDelete_imageIndex == -1)
                        {
                            // count is read once, and index 1 is deleted count times, which relies
                            // on the remaining artwork moving down one place after each delete.
                            // Example: a track with 3 pieces has Artwork[1] deleted three times
                            // and ends with none.
                            int count = itTrack.Artwork.Count;
                            // delete all images
                            for (int i = 1; i <= count; i++)
                            {
                                // write progress of deletion
                                progressSetText(_iTunesLabelText, "Status: Deleting Image # " + i.ToString() + ": " + itTrack.Name, Color.SteelBlue);

                                itTrack.Artwork[1].Delete();
                            }
                        }
                        // Delete one.
                        else
                        {
                            // if all images are not already deleted
                            if (itTrack.Artwork.Count >= _imageDelete_imageIndex) 
                            {
                                // write progress of deletion
                                progressSetText(_iTunesLabelText, "Status: Deleting Image # " + _imageDelete_imageIndex.ToString() + ": " + itTrack.Name, Color.SteelBlue);

                                // _imageDelete_imageIndex is a one-based artwork number. With
                                // index 2 and a track holding only 1 piece, the Count test above
                                // fails and the orange no-image line is written instead.
                                itTrack.Artwork[_imageDelete_imageIndex].Delete();
                            }
                            else
                            {
                                // Track has no image to delete
                                progressSetText(_iTunesLabelText, "Status: No image to delete: " + itTrack.Name, Color.Orange);
                            }
                        }

                        // Advances the shared argument field itself, so after the run it holds the
                        // position where the album walk stopped.
                        _imageDelete_trackIndex++;
                    }
                }
                else // just the actual track.
                {
                    // The single-track branch applies the same two rules as album mode to the
                    // starting track only.
                    if (_imageDelete_imageIndex == -1)
                    {
                        // Same read-once count and delete-index-1 pattern as in album mode.
                        int count = itTrack.Artwork.Count;

                        // delete all images
                        for (int i = 1; i <= count; i++)
                        {
                            // write progress of deletion
                            progressSetText(_iTunesLabelText, "Status: Deleting Image # " + i.ToString() + ": " + itTrack.Name, Color.SteelBlue);

                           itTrack.Artwork[1].Delete();
                        }
                    }
                    else
                    {
                        // if all images are not already deleted
                        if (itTrack.Artwork.Count >= _imageDelete_imageIndex) 
                        {
                            // write progress of deletion
                            progressSetText(_iTunesLabelText, "Status: Deleting Image # " + _imageDelete_imageIndex.ToString() + ": " + itTrack.Name, Color.SteelBlue);

                            // Deletes just the requested artwork number; later pieces on the track
                            // move down by one.
                            itTrack.Artwork[_imageDelete_imageIndex].Delete();
                        }

                        else
                        {
                            // Track has no image to delete
                            progressSetText(_iTunesLabelText, "Status: No image to delete: " + itTrack.Name, Color.Orange);
                        }
                    }
                }

                // Written only after a run with no exception; the error branches leave their red
                // line as the last status.
                progressSetText(_iTunesLabelText, "Status: Ready", Color.Green);

            }
            catch (Exception e)
            {
                // A busy iTunes is recognized by this exact exception message text.
                if (e.Message == "The message filter indicated that the application is busy.")
                {
                    showErrorDialog("iTunes Status: Busy - Please Re-Delete Images (Some tracks may not be syncronized.) [To prevent, DO NOT USE iTunes while " + Application.ProductName + " is processing.]");
                    progressSetText(_iTunesLabelText, "Status: Busy - Please Re-Delete Images (Some tracks may not be syncronized.) [To prevent, DO NOT USE iTunes while " + Application.ProductName + " is processing.]", Color.Red);
                }
                else
                {
                    showErrorDialog("iTunes Status: Error - " + e.Message);
                    progressSetText(_iTunesLabelText, "Status: Error - " + e.Message, Color.Red);
                    globals.logError(e);
                }
            }

            try
            {
                // Raised whether the run succeeded or failed. The try swallows the
                // NullReferenceException thrown when no handler is subscribed, and any exception
                // from a handler.
                ImageDeleteCompleted();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Controls stored by initProgressBar. Every UI helper below dereferences them, so
        /// initProgressBar must run before any worker reports progress.
        /// </summary>
        static ProgressBar _progressBar;
        static Panel _statusBar;
        static Label _statusLabelText;
        /// <summary>
        /// A ListView used as the status log, to which progressSetText appends colored lines.
        /// </summary>
        static ListView _iTunesLabelText;
        static Form _mainWin;
        /// <summary>
        /// Stores references to the main form and status controls. The ref parameters are only
        /// read; nothing is written back to the caller's variables.
        /// </summary>
        public static void initProgressBar(Form mainWin, ref Panel statusBar, ref Label statusLabelText, ref ProgressBar progressBar, ref ListView iTunesLabelText)
        {
            _statusBar = statusBar;
            _statusLabelText = statusLabelText;

            _progressBar = progressBar;
            _iTunesLabelText = iTunesLabelText;

            _mainWin = mainWin;
        }

        /// <summary>
        /// Shared by progress_setMax and progressSetValue, which both re-invoke themselves with one
        /// int.
        /// </summary>
        private delegate void UIsetProgressPropertyCallback(int max);        
        /// <summary>
        /// Sets the bar's maximum and resets its value to 0 on the UI thread, re-invoking itself
        /// through Invoke when called from a worker. Invoke is synchronous, so the worker waits
        /// until the bar is updated.
        /// </summary>
        public static void progress_setMax(int max)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (_progressBar.InvokeRequired)
            {
                UIsetProgressPropertyCallback d = new UIsetProgressPropertyCallback(progress_setMax);
                _progressBar.Invoke(d, new object[] { max });
            }
            else
            {
                _progressBar.Maximum = max;
                // Starts each new run with an empty bar.
                _progressBar.Value = 0;
            }
        }

        /// <summary>
        /// Sets the bar's value on the UI thread. A value outside Minimum to Maximum makes
        /// ProgressBar throw ArgumentOutOfRangeException, which is swallowed, so the bar stays as
        /// it was. Example: with Maximum 10, a call with 11 changes nothing.
        /// </summary>
        public static void progressSetValue(int val)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (_progressBar.InvokeRequired)
            {
                UIsetProgressPropertyCallback d = new UIsetProgressPropertyCallback(progressSetValue);
                _progressBar.Invoke(d, new object[] { val });
            }
            else
            {
                try
                {
                    _progressBar.Value = val;
                }
                catch
                {
                }
            }
        }

        private delegate void UIsetProgressVisibilityCallback(Boolean val);        
        /// <summary>
        /// Shows or hides the status label and progress bar together, then sizes the status log's
        /// first column. Marshaling is decided on _statusBar, and the other controls are updated on
        /// that same thread inside the Invoke call.
        /// </summary>
        public static void progressSetVisibility(Boolean val)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (_statusBar.InvokeRequired)
            {
                UIsetProgressVisibilityCallback d = new UIsetProgressVisibilityCallback(progressSetVisibility);
                _statusBar.Invoke(d, new object[] { val });
            }
            else
            {
                _statusLabelText.Visible = val;
                _progressBar.Visible = val;
                // Example: a 300-pixel-wide log gets a 292-pixel column. The log must have at
                // least one column, or Columns[0] throws.
                _iTunesLabelText.Columns[0].Width = _iTunesLabelText.Width - 8;
            }
        }

        private delegate void UIsetProgressTextCallback(ListView labelControl, string text, Color _nodeColor);

        /// <summary>
        /// Appends one colored line to the given ListView on the UI thread. Every status message in
        /// this class goes through here with _iTunesLabelText. Marshaling is decided on _statusBar
        /// rather than on labelControl.
        /// </summary>
        public static void progressSetText(ListView labelControl, string text, Color _nodeColor)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (_statusBar.InvokeRequired)
            {
                UIsetProgressTextCallback d = new UIsetProgressTextCallback(progressSetText);
                _statusBar.Invoke(d, new object[] { labelControl, text, _nodeColor });
            }
            else
            {
                // list view will auto scroll to the last item
                if (labelControl.Items.Count > 50) labelControl.Items.Clear();

                
                // The Count > 50 check above empties the log once it holds 51 lines, so it never
                // grows past 51. At 50 lines a new one makes 51; the next call clears and starts
                // again at 1.
                ListViewItem item = new ListViewItem(text);
                item.ForeColor = _nodeColor;
                labelControl.Items.Add(item);
                item.EnsureVisible();
            }
        }
        
        

        private delegate void UIshowErrorDialog(string text);
        /// <summary>
        /// Shows a modal errorDialog owned by the main form, but only when the preference from
        /// globals is on; otherwise the text is dropped. The preference is checked on the calling
        /// thread and again after marshaling. Because Invoke blocks, a worker that reports an error
        /// pauses until the user closes the dialog.
        /// </summary>
        public static void showErrorDialog(string text)
        {
            if (globals._prefsGet_ShowErrorDialog())
            {

                if (_mainWin.InvokeRequired)
                {
                    UIshowErrorDialog d = new UIshowErrorDialog(showErrorDialog);
                    _mainWin.Invoke(d, new object[] { text });
                }
                else
                {
                    errorDialog info = new errorDialog(text);
                    info.ShowDialog(_mainWin);
                }
            }
        }

        private delegate void UIsetTextCallback(Label labelControl, string text);

        /// <summary>
        /// Sets a Label's text on the UI thread. The loader uses it for the Loading Albums and
        /// Loading Songs captions.
        /// </summary>
        public static void SetText(Label labelControl, string text)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (_statusBar.InvokeRequired)
            {
                UIsetTextCallback d = new UIsetTextCallback(SetText);
                _statusBar.Invoke(d, new object[] { labelControl, text });
            }
            else
            {
                // Set static text for the label.
                labelControl.Text = text;
            }
        }

        /// <summary>
        /// Numeric values returned by getSourceImage and getPlayListImage. Neither function returns
        /// Party_Shuffle, Playlist or folder.
        /// </summary>
        public enum iTunesImageMap
        {
            Library = 0,
            iPod = 1,
            CD = 2,
            Party_Shuffle = 3,
            Playlist = 4,
            Radio = 5,
            Unknown = 6,
            userPlaylist = 7,
            folder = 8,
        }

        /// <summary>
        /// Maps an iTunes source kind to an iTunesImageMap value as an int. Shared libraries,
        /// unknown kinds and any kind without its own case all map to Unknown.
        /// </summary>
        private static int getSourceImage(ITSourceKind _kind)
        {
            switch (_kind)
            {
                case ITSourceKind.ITSourceKindLibrary:
                    return (int)iTunesImageMap.Library;

                case ITSourceKind.ITSourceKindIPod:
                    return (int)iTunesImageMap.iPod;
                    
                case ITSourceKind.ITSourceKindAudioCD:
                    return (int)iTunesImageMap.CD;

                case ITSourceKind.ITSourceKindRadioTuner:
                    return (int)iTunesImageMap.Radio;   
                
                case ITSourceKind.ITSourceKindUnknown:
                case ITSourceKind.ITSourceKindSharedLibrary:
                default:
                    return (int)iTunesImageMap.Unknown;
            }
        }

        /// <summary>
        /// Maps playlist kinds the same way. CD, radio and library playlists share the values used
        /// for the matching source kinds, and anything else becomes Unknown.
        /// </summary>
        private static int getPlayListImage(ITPlaylistKind _kind)
        {          

            switch(_kind)
            {
                case ITPlaylistKind.ITPlaylistKindUser:
                    return (int)iTunesImageMap.userPlaylist;

                case ITPlaylistKind.ITPlaylistKindCD:
                    return (int)iTunesImageMap.CD;
                    
                case ITPlaylistKind.ITPlaylistKindRadioTuner:
                    return (int)iTunesImageMap.Radio;   

                case ITPlaylistKind.ITPlaylistKindLibrary:
                    return (int)iTunesImageMap.Library;            

                case ITPlaylistKind.ITPlaylistKindUnknown:
                default:
                    return (int)iTunesImageMap.Unknown;
            }
        }

        // **** get the sources only, and then albums separately in a different thread.
        public static void getSources(ListView listView_sources)
        {
            // display ready.
            progressSetText(_iTunesLabelText, "Status: Ready", Color.Green);

            // Fills the ListView with one item per playlist across all sources. Each item is
            // tagged with a LibraryInfo holding the one-based source and playlist positions, which
            // populateAlbumList takes unchanged. Sources and playlists named exactly Podcasts,
            // Videos or Radio are skipped. A COM error ends the listing where it stopped and is
            // written to the status log without being logged.
            iTunesApp itunesApp;

            try
            {
                itunesApp = new iTunesLib.iTunesApp();

                listView_sources.Items.Clear();

                // Loop through all the sources listed within the Sources
                for (int x = 1; x <= itunesApp.Sources.Count; x++)
                {
                    // Exact, case-sensitive comparisons on the source name; playlist names get the
                    // same test below.
                    if (itunesApp.Sources[x].Name != "Podcasts" && itunesApp.Sources[x].Name != "Videos" && itunesApp.Sources[x].Name != "Radio")
                    {
                        for (int y = 1; y <= itunesApp.Sources[x].Playlists.Count; y++)
                        {
                            string libraryName = itunesApp.Sources[x].Name;
                            string playlistName = itunesApp.Sources[x].Playlists[y].Name;
                            string playlistKind = itunesApp.Sources[x].Playlists[y].Source.Kind.ToString();

                            if (playlistName != "Podcasts" && playlistName != "Videos" && playlistName != "Radio")
                            {                            
                                ListViewItem itm = new ListViewItem(itunesApp.Sources[x].Playlists[y].Name);
                                LibraryInfo thisLib = new LibraryInfo();
                                // x and y are one-based COM positions, not list view positions;
                                // the two can differ because filtered entries are skipped.
                                thisLib.libIndex = x;
                                thisLib.playlistIndex = y;

                                itm.Tag = thisLib;

                                listView_sources.Items.Add(itm);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message == "The message filter indicated that the application is busy.")
                {
                    progressSetText(_iTunesLabelText, "Status: Busy - Please Re-Sync Sources [To prevent, DO NOT USE iTunes while " + Application.ProductName + " is processing.]", Color.Red);
                }
                else
                {
                    progressSetText(_iTunesLabelText, "Status: Error - " + e.Message, Color.Red);
                }
            }

            itunesApp = null;
        }

        /// <summary>
        /// Tag payload for getSources items: one-based positions in Sources and in that source's
        /// Playlists.
        /// </summary>
        public struct LibraryInfo
        {
            public int libIndex;
            public int playlistIndex;
        }

        // get playlist names for that srouce.
        public static void getPlaylists(ComboBox playLists, int sourceIndex)
        {
            // display ready.
            progressSetText(_iTunesLabelText, "Status: Ready", Color.Green);

            // Lists the playlist names of Sources[sourceIndex] in the combo box, with sourceIndex
            // one-based and used without adjustment. Entries follow COM order, so combo entry i is
            // playlist i + 1. Errors go to the status log and, unless iTunes is busy, are logged.
            iTunesApp itunesApp;

            try
            {
                itunesApp = new iTunesLib.iTunesApp();

                playLists.Items.Clear();

                // Loop through all the playlists listed within the Sources
                for (int x = 1; x <= itunesApp.Sources[sourceIndex].Playlists.Count; x++)
                {
                    playLists.Items.Add(itunesApp.Sources[sourceIndex].Playlists[x].Name);
                }
            }
            catch (Exception e)
            {
                
                if (e.Message == "The message filter indicated that the application is busy.")
                {
                    progressSetText(_iTunesLabelText, "Status: Busy - Please Re-Sync Playlists [To prevent, DO NOT USE iTunes while " + Application.ProductName + " is processing.]", Color.Red);
                }
                else
                {
                    progressSetText(_iTunesLabelText, "Status: Error - " + e.Message, Color.Red);
                    globals.logError(e);
                }
            }
            itunesApp = null;
        }

        
        /// <summary>
        /// Stops all workers, then replaces the whole cache with an empty one sized to the current
        /// source count, so sources added since init get rows too.
        /// </summary>
        public static void clearAllCache()
        {
            abortAll();

            iTunesApp itunesApp = new iTunesLib.iTunesApp();

            _trackCache = new System.Collections.Hashtable[itunesApp.Sources.Count + 1, 500];            
        }

        /// <summary>
        /// Stops all workers and empties the cached playlists 1 to maxPlaylists of one source,
        /// skipping entries never created. Emptied tables stay allocated, so the next load of those
        /// playlists re-reads the count and every track from iTunes. maxPlaylists must stay below
        /// 500.
        /// </summary>
        public static void clearCache(int sourceIndex, int maxPlaylists)
        {
            abortAll();
            
            for (int n = 1; n <= maxPlaylists; n++)
            {
                if (_trackCache[sourceIndex, n] != null)
                    _trackCache[sourceIndex, n].Clear();
            }
        }

        /// <summary>
        /// Stops all workers and empties one playlist's cache. There is no null check, so an
        /// earlier load must have created the entry, or this throws NullReferenceException.
        /// </summary>
        public static void clearPlaylistCache(int sourceIndex, int playlistIndex)
        {
            abortAll();
            
            _trackCache[sourceIndex, playlistIndex].Clear();
        }


        // ************* Thread Code **************

        public static System.Collections.Hashtable[,] _trackCache;

        // spawns the thread
        public static void populateAlbumList(ref ListView albumList, DisplaySetting displaySetting, int sourceIndex, int playlistIndex, bool useItunesSelection)
        {
            // Stop current running thread.
            stopPopulateAlbumList();
            
            // Grab passed in parameters so they can be read from the thread.
            _sourceIndex = sourceIndex;
            // Loads the track or album list for one playlist, or for the current iTunes selection,
            // into albumList on a background thread. sourceIndex and playlistIndex are one-based,
            // as stored in LibraryInfo. The previous loader has already been aborted above, so it
            // cannot read these fields halfway. albumList is passed by ref, but only the reference
            // is kept.
            _playlistIndex = playlistIndex;
            _displaySetting = displaySetting;
            _useItunesSelection = useItunesSelection;
            _albumList = albumList;


            // spawn a thread
            _albumThread = new Thread(new ThreadStart(populateAlbumList));
            _albumThread.Name = "Album Populate Thread";
            // The loader runs at AboveNormal priority and starts at once; this method returns
            // without waiting.
            _albumThread.Priority = ThreadPriority.AboveNormal;
            _albumThread.Start();
        }

        // shutdown Album Thread

        private static Thread _albumThread;
        /// <summary>
        /// Arguments for the loader thread, set just before it starts. _sourceIndex and
        /// _playlistIndex also address the cache row that transferImage reads.
        /// </summary>
        private static ListView _albumList;
        private static DisplaySetting _displaySetting;
        private static int _sourceIndex;
        private static int _playlistIndex;
        private static bool _useItunesSelection;

        /// <summary>
        /// Aborts the loader if one is recorded and spins until the abort request is handled. The
        /// loader clears _albumThread itself when it finishes normally, so a finished loader is not
        /// aborted again.
        /// </summary>
        private static void stopPopulateAlbumList()
        {
            if (_albumThread != null && _albumThread != null)
            {
                _albumThread.Abort();
                while (_albumThread.ThreadState == ThreadState.AbortRequested) { }

                _albumThread = null;
            }
        }

        private delegate void UIadditemToList(ListView listViewControl, ListViewItem item);

        /// <summary>
        /// Adds without checking InvokeRequired; every caller in this class runs it through
        /// _albumList.Invoke.
        /// </summary>
        private static void additemToList(ListView listViewControl, ListViewItem item)
        {
            listViewControl.Items.Add(item);
        }

        private delegate void UIaddColumnCallback(ListView listViewControl, string colName, int size, HorizontalAlignment align);

        /// <summary>
        /// Adds a column on the list's UI thread. Columns are re-added on every load because
        /// ListView.Clear at the start of the loader removes columns along with items.
        /// </summary>
        private static void addColumnToList(ListView listViewControl, string colName, int size, HorizontalAlignment align)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (listViewControl.InvokeRequired)
            {
                UIaddColumnCallback d = new UIaddColumnCallback(addColumnToList);
                listViewControl.Invoke(d, new object[] { listViewControl, colName, size, align });
            }
            else
            {
                listViewControl.Columns.Add(colName, size, align);
            }
        }


        private delegate void setImageList_Callback(ListView lv, ImageList il, bool isSmallImageList);
        /// <summary>
        /// Attaches the small or large image list on the UI thread, or detaches it when il is null.
        /// </summary>
        private static void setImageList(ListView lv, ImageList il, bool isSmallImageList)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (lv.InvokeRequired)
            {
                setImageList_Callback d = new setImageList_Callback(setImageList);
                lv.Invoke(d, new object[] { lv, il, isSmallImageList });
            }
            else
            {
                if (isSmallImageList)
                    lv.SmallImageList = il;
                else
                    lv.LargeImageList = il;
            }
        }


        private delegate void addImageToImageList_Callback(ListView lv, ImageList il, Image i);
        /// <summary>
        /// Adds an image to an ImageList on the thread that owns lv, since the image lists are
        /// attached to that list view. Each call appends one image, and the loader counts these
        /// calls in imageCount to choose item image indices.
        /// </summary>
        private static void addImageToImageList(ListView lv, ImageList il, Image i)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (lv.InvokeRequired)
            {
                addImageToImageList_Callback d = new addImageToImageList_Callback(addImageToImageList);
                lv.Invoke(d, new object[] { lv, il, i });
            }
            else
            {
                il.Images.Add(i);
            }
        }

        // Album Thread that grabs albums from a specified source/playlist/or iTunes selection.
        private static void populateAlbumList()
        {            
            // Loader thread body. It clears the list, builds columns for the chosen display mode
            // and gets the song count, then walks tracks 1 to songcount. Each track's data and
            // thumbnails come from the cache or from iTunes. A list item is made per track in
            // BySong mode, or per change of album and artist in ByAlbum mode. Items reach the UI
            // in batches and the progress bar follows x. Playlist results are cached per source
            // and playlist; selection results never are.
            try
            {
                // display ready
                progressSetText(_iTunesLabelText, "Status: Ready", Color.Green);            

                // vars
                int BATCH_COUNT = 1;
                // BATCH_COUNT is how many items collect in arrFiles before they are added, and
                // count is how many are waiting. Starting at 1 and 0 makes the first items appear
                // one at a time.
                int count = 0;

                ListViewItem[] arrFiles = new ListViewItem[BATCH_COUNT];

                // Holds at most the key of the album group currently being built, since it is
                // cleared before each new key is added.
                Hashtable albumHashTable = new Hashtable();
                iTunesLib.iTunesApp itunesApp = new iTunesLib.iTunesApp();

                IITPlaylist _itPlaylist = null;
                if(!_useItunesSelection)
                    _itPlaylist = itunesApp.Sources[_sourceIndex].Playlists[_playlistIndex];

                // ListView.Clear removes columns too, which is why every branch below adds them
                // again.
                _albumList.Invoke((System.Windows.Forms.MethodInvoker)(_albumList.Clear));
                int imageCount = 0;

                // clear images
                setImageList(_albumList, null, true);
                // The old image lists are detached before new, empty ones are built, so image
                // indices restart at 0 on every load.
                setImageList(_albumList, null, false);

                ImageList smallImageList = new ImageList();
                ImageList largeImageList = new ImageList();

                // Thumbnail sizes are 48 by 48 for the small list and 96 by 96 for the large one.
                // The same sizes go to imageProcessing.FixedSize, so each stored image matches its
                // list.
                Size smallImageListSize = new Size(48, 48);
                Size largeImageListSize = new Size(96, 96);

                // Without _showImages the lists are created but never attached, and no artwork is
                // read below.
                if (_showImages)
                {
                    smallImageList.ImageSize = smallImageListSize;
                    largeImageList.ImageSize = largeImageListSize;

                    setImageList(_albumList, smallImageList, true);
                    setImageList(_albumList, largeImageList, false);
                }
                // display album artist name
                albumHashTable.Clear();

                // get playlist, and put tracks into array.
                if (itunesApp.Sources[_sourceIndex].Kind != ITSourceKind.ITSourceKindLibrary && 
                    itunesApp.Sources[_sourceIndex].Kind != ITSourceKind.ITSourceKindIPod && 
                    itunesApp.Sources[_sourceIndex].Kind != ITSourceKind.ITSourceKindSharedLibrary)
                {
                    // Only library, iPod and shared-library sources are listed. Any other kind
                    // gets a single Error column and one message row, and the thread returns at
                    // once.
                    addColumnToList(_albumList, "Error", _albumList.Size.Width - 17, HorizontalAlignment.Left);
                    ListViewItem myitem = new ListViewItem("The selected source and playlist are not supported.");
                    _albumList.Invoke(new UIadditemToList(additemToList), new object[] { _albumList, myitem });
                    return;
                }

                else if (_displaySetting == DisplaySetting.ByAlbum)
                {
                    SetText(_statusLabelText, "Loading Albums ...");

                    // The columns split the list width minus 17 pixels evenly. Example: a
                    // 417-pixel list gives two 200-pixel columns here, or three 133-pixel columns
                    // in BySong mode.
                    addColumnToList(_albumList, "Album", (_albumList.Size.Width - 17) / 2, HorizontalAlignment.Left);
                    addColumnToList(_albumList, "Artist", (_albumList.Size.Width - 17) / 2, HorizontalAlignment.Left);
                }
                else if (_displaySetting == DisplaySetting.BySong)
                {
                    SetText(_statusLabelText, "Loading Songs ...");

                    addColumnToList(_albumList, "Track", (_albumList.Size.Width - 17) / 3, HorizontalAlignment.Left);
                    addColumnToList(_albumList, "Artist", (_albumList.Size.Width - 17) / 3, HorizontalAlignment.Left);
                    addColumnToList(_albumList, "Album", (_albumList.Size.Width - 17) / 3, HorizontalAlignment.Left);
                }
                // songcount sets the loop length and the progress maximum. It comes from the
                // cache, from the playlist, or from the selection.
                int songcount = 0;

                // *** internal caching of tracks

                if (!_useItunesSelection && _trackCache[_sourceIndex, _playlistIndex] == null)
                {                    
                    // Layout of one playlist's cache row: key "#" holds the song count as a
                    // string, and each int key x holds the NodeInfo for track x. Each string key
                    // such as "7#" holds the playlist's track count at the time track 7 was
                    // cached. The row is created on first use.
                    _trackCache[_sourceIndex, _playlistIndex] = new Hashtable();
                }

                if (!_useItunesSelection && _trackCache[_sourceIndex, _playlistIndex].ContainsKey("#"))
                {
                     // A cached count wins over iTunes, so tracks added to the playlist later stay
                     // out of the list until one of the clear methods empties this row.
                     songcount = int.Parse(_trackCache[_sourceIndex, _playlistIndex]["#"].ToString());
                }
                else if(!_useItunesSelection)
                {
                    songcount = _itPlaylist.Tracks.Count;
                    // Stored as a string, hence the Parse on the cached path above.
                    _trackCache[_sourceIndex, _playlistIndex].Add("#", songcount.ToString());
                }
                else
                {                    
                    // With nothing selected, this shows one message row and returns, leaving the
                    // columns added above in place.
                    if (itunesApp.SelectedTracks == null)
                    {
                        songcount = 0;
                        ListViewItem myitem = new ListViewItem("No tracks selected within iTunes.");
                        _albumList.Invoke(new UIadditemToList(additemToList), new object[] { _albumList, myitem });
                        return;
                    }

                    songcount = itunesApp.SelectedTracks.Count;
                }

                // The maximum is the song count and the value is set to x after each track, so the
                // bar is full after the last track.
                progress_setMax(songcount);
                progressSetVisibility(true);

                for (int x = 1; x <= songcount; x++)
                {
                    NodeInfo _nodeInfo = new NodeInfo();

                    // Cached tracks skip all COM calls, but their thumbnails must be re-added
                    // because the image lists were recreated above. Only tracks with a small image
                    // are re-added, and both sizes go in together so the two lists keep the same
                    // indices.
                    if (!_useItunesSelection && _trackCache[_sourceIndex, _playlistIndex].ContainsKey(x))
                    {
                        _nodeInfo = (NodeInfo)_trackCache[_sourceIndex, _playlistIndex][x];

                        if (_nodeInfo._image != null && _showImages)
                        {
                            addImageToImageList(_albumList, largeImageList, _nodeInfo._large_image);
                            addImageToImageList(_albumList, smallImageList, _nodeInfo._image);

                            imageCount++;
                        }
                    }
                    else
                    {
                        if(!_useItunesSelection)
                        {
                        // _trackInfo keeps the COM track object itself; transferImage reads it
                        // back from the cache instead of looking the track up again.
                        _nodeInfo._trackInfo = _itPlaylist.Tracks[x];

                        // _isLinkedToiTunes is true for iPod tracks. For other tracks it is true
                        // when the file-or-CD interface reports a Location or, if that cast fails,
                        // the URL interface reports a URL. A track supporting neither interface
                        // counts as unlinked and gets placeholder artwork.
                        if (_nodeInfo._trackInfo.Playlist.Source.Kind == ITSourceKind.ITSourceKindIPod)
                        {
                            _nodeInfo._isLinkedToiTunes = true;
                        }
                        else
                        {
                            try
                            {
                                // The cast throws for tracks that do not implement the file-or-CD
                                // interface, which sends control to the URL check.
                                _nodeInfo._isLinkedToiTunes = ((IITFileOrCDTrack)_itPlaylist.Tracks[x]).Location != null;
                            }
                            catch
                            {
                                try
                                {
                                    _nodeInfo._isLinkedToiTunes = ((IITURLTrack)_itPlaylist.Tracks[x]).URL != null;
                                }
                                catch
                                {
                                    _nodeInfo._isLinkedToiTunes = false;
                                }
                            }
                        }

                        _nodeInfo._track = _itPlaylist.Tracks[x].Name;
                        _nodeInfo._album = _itPlaylist.Tracks[x].Album;
                        _nodeInfo._genre = _itPlaylist.Tracks[x].Genre;
                        _nodeInfo._artist = _itPlaylist.Tracks[x].Artist;
                        // In this path _trackCount takes the track's TrackCount property; the
                        // selection path stores x instead.
                        _nodeInfo._trackCount = _itPlaylist.Tracks[x].TrackCount;

                        // The one-based indices of the playlist this node came from.
                        _nodeInfo._sourceIndex = _sourceIndex;
                        _nodeInfo._playlistIndex = _playlistIndex;

                        #region Reads Tags

                        string tmp_filepath = "";
                        if (_showImages)
                        {
                            // Artwork is read only for linked tracks with at least one piece. All
                            // other tracks get the embedded NoiTunesImagesFound placeholder in
                            // both sizes in the else branch.
                            if (_itPlaylist.Tracks[x].Artwork.Count > 0 && _nodeInfo._isLinkedToiTunes)
                            {
                                // should still have the artwork function active, but create a temp file for it.
                                tmp_filepath = googleSearch.getCurrentTmpFileLocation();

                                try
                                {
                                    // Only the first artwork piece is shown. iTunes writes it to
                                    // the temp path, and the file is checked for existence before
                                    // it is loaded.
                                    _itPlaylist.Tracks[x].Artwork[1].SaveArtworkToFile(tmp_filepath);

                                    if (System.IO.File.Exists(tmp_filepath))
                                    {

                                        try
                                        {
                                            // The nested tries isolate each step and set the log
                                            // tag: 1 for saving the file, 2 for the large image, 3
                                            // for the small image, 4 for adding to the lists, and
                                            // 2.1 when the saved file is missing. A failure in an
                                            // earlier step skips the later ones.
                                            _nodeInfo._large_image = (Bitmap)imageProcessing.FixedSize(new Bitmap(tmp_filepath), largeImageListSize.Width, largeImageListSize.Height);

                                            try
                                            {
                                                _nodeInfo._image = (Bitmap)imageProcessing.FixedSize(new Bitmap(tmp_filepath), smallImageListSize.Width, smallImageListSize.Height);

                                                try
                                                {
                                                    // One image is added to each list, then imageCount
                                                    // is recorded before it is incremented, so
                                                    // _imageListIndex is this track's position in both
                                                    // lists. Example: the fifth track to add thumbnails
                                                    // gets index 4.
                                                    addImageToImageList(_albumList, largeImageList, _nodeInfo._large_image);
                                                    addImageToImageList(_albumList, smallImageList, _nodeInfo._image);

                                                    _nodeInfo._imageListIndex = imageCount;
                                                    imageCount++;                                                    

                                                    // delete temp file in goole folder
                                                    try
                                                    {
                                                    // A failed delete is ignored and leaves the temp
                                                    // file behind.
                                                    System.IO.File.Delete(tmp_filepath);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    // An abort from stopPopulateAlbumList surfaces as an
                                                    // exception with this message. It is not reported,
                                                    // and the runtime raises the abort again after the
                                                    // catch, so the thread still ends.
                                                    if (e.Message != "Thread was being aborted.")
                                                    {
                                                        progressSetText(_iTunesLabelText, "Status: Error - " + e.Message, Color.Red);
                                                        globals.logError(e, "4" + _nodeInfo._track);
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // When the small image fails, a placeholder is
                                                // stored in the node but not added to the image
                                                // lists, and imageCount does not advance.
                                                _nodeInfo._image = (Bitmap)imageProcessing.FixedSize(new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), smallImageListSize.Width, smallImageListSize.Height);

                                                if (e.Message != "Thread was being aborted.")
                                                {
                                                    progressSetText(_iTunesLabelText, "Status: Error - " + e.Message, Color.Red);
                                                    globals.logError(e, "3" + _nodeInfo._track);
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // When the large image fails, the small one is never
                                            // attempted, so _image stays unset and no images are
                                            // added for this track.
                                            _nodeInfo._large_image = (Bitmap)imageProcessing.FixedSize(new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), largeImageListSize.Width, largeImageListSize.Height);

                                            if (e.Message != "Thread was being aborted.")
                                            {                                                
                                                progressSetText(_iTunesLabelText, "Status: Error - " + e.Message, Color.Red);
                                                globals.logError(e, "2 " + _nodeInfo._track + " '" + tmp_filepath + "' (" + largeImageListSize.Width + "," + largeImageListSize.Height + ")");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Saving threw nothing but produced no file. This is
                                        // logged with tag 2.1, and placeholders are added like
                                        // real thumbnails so the indices stay in step.
                                        globals.logError(new Exception("2.1-Image Did not Save Correctly"), _nodeInfo._track);

                                        _nodeInfo._large_image = (Bitmap)imageProcessing.FixedSize(new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), largeImageListSize.Width, largeImageListSize.Height);

                                        _nodeInfo._image = (Bitmap)imageProcessing.FixedSize(new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), smallImageListSize.Width, smallImageListSize.Height);

                                        addImageToImageList(_albumList, largeImageList, _nodeInfo._large_image);
                                        addImageToImageList(_albumList, smallImageList, _nodeInfo._image);

                                        _nodeInfo._imageListIndex = imageCount;
                                        imageCount++;
                                    }
                                }
                                catch (Exception e)
                                {
                                    if (e.Message != "Thread was being aborted.")
                                    {
                                        progressSetText(_iTunesLabelText, "Status: Error - " + e.Message, Color.Red);
                                        globals.logError(e, "1" + _nodeInfo._track);
                                    }
                                }
                            }
                            else
                            {
                                // Tracks with no artwork or not linked still add one placeholder
                                // to each list and take an image index.
                                _nodeInfo._large_image = (Bitmap)imageProcessing.FixedSize(new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), largeImageListSize.Width, largeImageListSize.Height);

                                _nodeInfo._image = (Bitmap)imageProcessing.FixedSize(new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), smallImageListSize.Width, smallImageListSize.Height);

                                addImageToImageList(_albumList, largeImageList, _nodeInfo._large_image);
                                addImageToImageList(_albumList, smallImageList, _nodeInfo._image);

                                _nodeInfo._imageListIndex = imageCount;
                                imageCount++;
                            }
                        }
                        #endregion
                        // Added only after the tags are read, so a track whose read ends in an
                        // exception is not cached and is read again on the next load.
                        _trackCache[_sourceIndex, _playlistIndex].Add(x + "#", _itPlaylist.Tracks.Count);
                        _trackCache[_sourceIndex, _playlistIndex].Add(x, _nodeInfo);
                    }
                    else
                    {
                        // Selection path: always read from iTunes, never cached.
                        _nodeInfo._trackInfo = itunesApp.SelectedTracks[x];
                        string kind = _nodeInfo._trackInfo.KindAsString;

                        if (_nodeInfo._trackInfo.Playlist.Source.Kind == ITSourceKind.ITSourceKindIPod)
                        {
                            _nodeInfo._isLinkedToiTunes = true;
                        }
                        try
                        {
                            _nodeInfo._isLinkedToiTunes = ((IITFileOrCDTrack)itunesApp.SelectedTracks[x]).Location != null;
                        }
                        catch
                        {
                            try
                            {
                                _nodeInfo._isLinkedToiTunes = ((IITURLTrack)itunesApp.SelectedTracks[x]).URL != null;
                            }
                            catch
                            {
                                _nodeInfo._isLinkedToiTunes = false;
                            }
                        }


                        _nodeInfo._track = itunesApp.SelectedTracks[x].Name;
                        _nodeInfo._album = itunesApp.SelectedTracks[x].Album;
                        _nodeInfo._genre = itunesApp.SelectedTracks[x].Genre;

                        // Tracks with the genre Podcast are marked unlinked, so they get the
                        // placeholder instead of their artwork.
                        if (_nodeInfo._genre == "Podcast")
                        {                            
                            _nodeInfo._isLinkedToiTunes = false;
                        }
                        _nodeInfo._artist = itunesApp.SelectedTracks[x].Artist;
                        // In this path _trackCount is the position in the selection.
                        _nodeInfo._trackCount = x;

                        // Source and playlist -1 together with _isSelected mark the node as coming
                        // from the iTunes selection rather than a playlist.
                        _nodeInfo._sourceIndex = -1;
                        _nodeInfo._playlistIndex = -1;

                        _nodeInfo._isSelected = true;

                        if (_showImages)
                        {
                            // The same artwork steps and fallbacks as the playlist path, with a b
                            // suffix on each log tag.
                            if (itunesApp.SelectedTracks[x].Artwork.Count > 0 && _nodeInfo._isLinkedToiTunes)
                            {
                                // should still have the artwork function active, but create a temp file for it.
                                string tmp_filepath = googleSearch.getCurrentTmpFileLocation();

                                try
                                {
                                    itunesApp.SelectedTracks[x].Artwork[1].SaveArtworkToFile(tmp_filepath);

                                    if (System.IO.File.Exists(tmp_filepath))
                                    {
                                        try
                                        {
                                            _nodeInfo._large_image = (Bitmap)imageProcessing.FixedSize(new Bitmap(tmp_filepath), largeImageListSize.Width, largeImageListSize.Height);

                                            try
                                            {
                                                _nodeInfo._image = (Bitmap)imageProcessing.FixedSize(new Bitmap(tmp_filepath), smallImageListSize.Width, smallImageListSize.Height);

                                                try
                                                {
                                                    addImageToImageList(_albumList, largeImageList, _nodeInfo._large_image);
                                                    addImageToImageList(_albumList, smallImageList, _nodeInfo._image);

                                                    _nodeInfo._imageListIndex = imageCount;
                                                    imageCount++;

                                                    // delete temp file in goole folder
                                                    try
                                                    {
                                                        System.IO.File.Delete(tmp_filepath);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    if (e.Message != "Thread was being aborted.")
                                                    {
                                                        progressSetText(_iTunesLabelText, "Status: Error - " + e.Message, Color.Red);
                                                        globals.logError(e, "4b" + _nodeInfo._track);
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                _nodeInfo._image = (Bitmap)imageProcessing.FixedSize(new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), smallImageListSize.Width, smallImageListSize.Height);

                                                if (e.Message != "Thread was being aborted.")
                                                {
                                                    progressSetText(_iTunesLabelText, "Status: Error - " + e.Message, Color.Red);
                                                    globals.logError(e, "3b" + _nodeInfo._track);
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            _nodeInfo._large_image = (Bitmap)imageProcessing.FixedSize(new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), largeImageListSize.Width, largeImageListSize.Height);

                                            if (e.Message != "Thread was being aborted.")
                                            {
                                                progressSetText(_iTunesLabelText, "Status: Error - " + e.Message, Color.Red);
                                                globals.logError(e, "2b" + _nodeInfo._track);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        globals.logError(new Exception("2.1-Image Did not Save Correctly"), _nodeInfo._track);

                                        _nodeInfo._large_image = (Bitmap)imageProcessing.FixedSize(new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), largeImageListSize.Width, largeImageListSize.Height);

                                        _nodeInfo._image = (Bitmap)imageProcessing.FixedSize(new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), smallImageListSize.Width, smallImageListSize.Height);

                                        addImageToImageList(_albumList, largeImageList, _nodeInfo._large_image);
                                        addImageToImageList(_albumList, smallImageList, _nodeInfo._image);

                                        _nodeInfo._imageListIndex = imageCount;
                                        imageCount++;
                                    }
                                }
                                catch (Exception e)
                                {
                                    if (e.Message != "Thread was being aborted.")
                                    {
                                        progressSetText(_iTunesLabelText, "Status: Error - " + e.Message, Color.Red);
                                        globals.logError(e, "1b" + _nodeInfo._track);
                                    }
                                }
                            }
                            else
                            {
                                _nodeInfo._large_image = (Bitmap)imageProcessing.FixedSize(new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), largeImageListSize.Width, largeImageListSize.Height);

                                _nodeInfo._image = (Bitmap)imageProcessing.FixedSize(new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), smallImageListSize.Width, smallImageListSize.Height);

                                addImageToImageList(_albumList, largeImageList, _nodeInfo._large_image);
                                addImageToImageList(_albumList, smallImageList, _nodeInfo._image);

                                _nodeInfo._imageListIndex = imageCount;
                                imageCount++;
                            }
                        }
                    }
                        // Set for every freshly read node in both the playlist and selection
                        // paths; nodes taken from the cache keep whatever value they had.
                        _nodeInfo._firstSongIndex = x;
                    }

                    // Stays null when this track adds nothing to the list, which in ByAlbum mode
                    // is every track after the first of a group.
                    ListViewItem myItem = null;
 
                    if (_displaySetting == DisplaySetting.ByAlbum)
                    {                       
                        if (albumHashTable.Count == 12)
                        {
                            BATCH_COUNT = 5;
                            arrFiles = new ListViewItem[BATCH_COUNT];                                    
                        }

                        // The grouping key is the album plus the artist cut at the first space,
                        // backslash or slash. Example: album Night Songs by Blue Train Band keys
                        // as Night Songs plus Blue, and an artist Alpha/Beta becomes Alpha.
                        String _trackArtist = _nodeInfo._artist;
                        if (_trackArtist != null)
                        {
                            if (_trackArtist.IndexOf(" ") != -1)
                                _trackArtist = _trackArtist.Split(' ')[0];

                            if (_trackArtist.IndexOf("\\") != -1)
                                _trackArtist = _trackArtist.Split('\\')[0];

                            if (_trackArtist.IndexOf("/") != -1)
                                _trackArtist = _trackArtist.Split('/')[0];
                        }

                        // Only the previous key is remembered, so a new row starts whenever the
                        // key differs from the track before it. An album whose tracks are not
                        // adjacent shows once per run of tracks. The row's Tag is the first
                        // track's NodeInfo, and the full artist name is displayed.
                        if (!albumHashTable.ContainsKey(_nodeInfo._album + _trackArtist))
                        {
                            myItem = new ListViewItem(_nodeInfo._album);
                            myItem.SubItems.Add(_nodeInfo._artist);
                            myItem.Tag = _nodeInfo;
                            albumHashTable.Clear();
                            albumHashTable.Add(_nodeInfo._album + _trackArtist, null);
                        }

                    }
                    else if (_displaySetting == DisplaySetting.BySong)
                    {
                        // BySong adds the first 11 tracks one at a time, then switches to batches
                        // of 12 at track 12. count is 0 at that point because batches of 1 are
                        // flushed every time, so the reallocation loses no items.
                        if (x == 12)
                        {
                            BATCH_COUNT = 12;
                            arrFiles = new ListViewItem[BATCH_COUNT];
                        }

                        myItem = new ListViewItem(_nodeInfo._track);
                        myItem.SubItems.Add(_nodeInfo._artist);
                        myItem.SubItems.Add(_nodeInfo._album);
                        myItem.Tag = _nodeInfo;
                    }

                    if (myItem != null)
                    {
                        // imageCount - 1 is the index of the last image added, which is this
                        // track's thumbnail when it added one. Items whose _image is null get no
                        // image index.
                        if (_showImages == true)
                            if (_nodeInfo._image != null)
                                myItem.ImageIndex = imageCount-1;
                        

                        // count stays below the array size because the flush below empties the
                        // batch as soon as it is full.
                        arrFiles[count] = myItem;
                        count++;
                    }

                    // Flushes when the batch is full or at the last track. Example with 15 songs
                    // in BySong mode: tracks 1 to 11 are added one at a time, while 12 to 15 wait
                    // and are added together at x = 15. Each item still gets its own Invoke call.
                    if (count == BATCH_COUNT || x == songcount)
                    {
                        for (int index = 0; index < count; index++)                        
                            _albumList.Invoke(new UIadditemToList(additemToList), new object[] { _albumList, arrFiles[index] });

                        count = 0;
                    }                                        
                                        
                    progressSetValue(x);
                }                

                progressSetVisibility(false);
                // Cleared only on normal completion, after which stopPopulateAlbumList and
                // abortAll see no loader.
                _albumThread = null;
            }
            catch (Exception e)
            {
                try
                {
                    // The whole error report sits in a try with an empty catch, so an exception
                    // from the reporting calls cannot escape this thread, where an unhandled
                    // exception would end the process.
                    if (e.Message == "The message filter indicated that the application is busy.")
                    {
                        showErrorDialog("iTunes Status: Busy - Please Re-Sync Tracks [To prevent, DO NOT USE iTunes while " + Application.ProductName + " is processing.]");
                        progressSetText(_iTunesLabelText, "Status: Busy - Please Re-Sync Tracks [To prevent, DO NOT USE iTunes while " + Application.ProductName + " is processing.]", Color.Red);
                    }
                    else
                    {
                        if (e.Message != "Thread was being aborted.")
                        {
                            showErrorDialog("iTunes Status: Error -" + e.Message);
                            progressSetText(_iTunesLabelText, "Status: Error -" + e.Message, Color.Red);
                            globals.logError(e);
                        }
                    }

                    // Hides the bar after any caught exception, including an abort, since it runs
                    // whatever the message is.
                    progressSetVisibility(false);
                }
                catch { }
            }
        }

        /// <summary>
        /// Chooses the loader's layout. ByAlbum makes one row per run of adjacent tracks sharing
        /// album and first artist word, with Album and Artist columns. BySong makes one row per
        /// track, with Track, Artist and Album columns.
        /// </summary>
        public enum DisplaySetting
        {
            ByAlbum,
            BySong,
        }
    }
}
