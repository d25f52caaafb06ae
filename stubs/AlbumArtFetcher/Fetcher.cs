// Small replacement for the album-art fetcher library, which can't be had here. Instead of asking
// web shops for a cover, it looks in a folder of cover images named by the environment variable
// ALBUMART_COVERS, whose files are named "ARTIST - ALBUM.EXT".
using System;
using System.Drawing;
using System.IO;

namespace AlbumArtFetcher {
    public class Fetcher {
        /// <summary>
        /// Where the last cover found is, as a file address.
        /// </summary>
        public string coverURL;

        /// <summary>
        /// Looks for the cover of the album by the artist, matching both to the file names
        /// without regard to case. Returns whether one was found; coverURL then points at it.
        /// </summary>
        public bool Fetch(string artist, string album) {
            coverURL = null;
            string folder = Environment.GetEnvironmentVariable("ALBUMART_COVERS");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) {
                return false;
            }
            string wanted = (artist.Trim() + " - " + album.Trim()).ToLower();
            foreach (string file in Directory.GetFiles(folder)) {
                if (Path.GetFileNameWithoutExtension(file).Trim().ToLower() == wanted) {
                    coverURL = new Uri(Path.GetFullPath(file)).AbsoluteUri;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The cover found by the last Fetch.
        /// </summary>
        public Image GetImage() {
            using (Image image = Image.FromFile(new Uri(coverURL).LocalPath)) {
                return new Bitmap(image);
            }
        }
    }
}
