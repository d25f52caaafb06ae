using System;
using System.Drawing;
using iTunesLib;

namespace iAutoArtwork {
    /// <summary>
    /// One row of the track list: a track, or the first track of an album. iCom fills it from
    /// iTunes and keeps it in its track cache.
    /// </summary>
    public class NodeInfo {
        public string _track;
        public string _album;
        public string _artist;
        public string _genre;
        /// <summary>
        /// Words or an address typed into the custom search box.
        /// </summary>
        public string _customSearch;
        public int _trackCount;
        public int _sourceIndex;
        public int _playlistIndex;
        /// <summary>
        /// 1-based position of the row's track in its playlist or in iTunes' selection.
        /// </summary>
        public int _firstSongIndex;
        /// <summary>
        /// Position of the row's thumbnail in the track list's image lists.
        /// </summary>
        public int _imageListIndex;
        /// <summary>
        /// True when the row comes from iTunes' selection rather than from a source/playlist.
        /// </summary>
        public bool _isSelected;
        public bool _isLinkedToiTunes;
        public IITTrack _trackInfo;
        /// <summary>
        /// Small (48x48) and large (96x96) thumbnails of the track's artwork.
        /// </summary>
        public Bitmap _image;
        public Bitmap _large_image;
    }
}
