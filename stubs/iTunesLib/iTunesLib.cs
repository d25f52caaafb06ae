// Stand-in for iTunes and its COM type library (iTunesLib), which can't be had here. It holds only
// the members iAutoArtwork calls. The library is a plain text file named by the environment
// variable ITUNES_LIBRARY; each track's artwork lives as image files in a folder "artwork" beside
// it, one sub folder a track id. Lines of the library file, fields separated by tabs:
//   first line               the iTunes version, e.g. 7.0.2
//   source  NAME  KIND       KIND is an ITSourceKind without its prefix (Library, IPod, ...)
//   playlist  NAME  KIND     a playlist of the last source; KIND as ITPlaylistKind (Library, User, ...)
//   track  ID  NAME  ALBUM  ARTIST  GENRE  TRACKCOUNT  KIND  LOCATION
//                            a track of the last playlist; an empty LOCATION means not linked
//   track  ID                the track ID, defined before, in the last playlist too
//   selected  ID             the track ID is selected within iTunes
// Collections are 1-based, as in iTunes.
using System;
using System.Collections.Generic;
using System.IO;

namespace iTunesLib {
    public enum ITSourceKind {
        ITSourceKindUnknown,
        ITSourceKindLibrary,
        ITSourceKindIPod,
        ITSourceKindAudioCD,
        ITSourceKindMP3CD,
        ITSourceKindDevice,
        ITSourceKindRadioTuner,
        ITSourceKindSharedLibrary
    }

    public enum ITPlaylistKind {
        ITPlaylistKindUnknown,
        ITPlaylistKindLibrary,
        ITPlaylistKindUser,
        ITPlaylistKindCD,
        ITPlaylistKindDevice,
        ITPlaylistKindRadioTuner
    }

    /// <summary>
    /// A 1-based collection.
    /// </summary>
    public class ITCollection<T> {
        internal List<T> items = new List<T>();

        public int Count {
            get { return items.Count; }
        }

        public T this[int index] {
            get { return items[index - 1]; }
        }
    }

    public class iTunesApp {
        private string version;
        private ITCollection<IITSource> sources = new ITCollection<IITSource>();
        private ITCollection<IITTrack> selectedTracks = new ITCollection<IITTrack>();

        /// <summary>
        /// Reads the library file. Without one, throws as when iTunes is not there.
        /// </summary>
        public iTunesApp() {
            string path = Environment.GetEnvironmentVariable("ITUNES_LIBRARY");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) {
                throw new InvalidOperationException("iTunes is not running (no library file in ITUNES_LIBRARY).");
            }
            string artworkFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), "artwork");
            Dictionary<string, IITTrack> tracks = new Dictionary<string, IITTrack>();
            string[] lines = File.ReadAllLines(path);
            version = lines[0].Trim();
            IITSource source = null;
            IITPlaylist playlist = null;
            for (int i = 1; i < lines.Length; i++) {
                string[] f = lines[i].Split('\t');
                if (f[0] == "source") {
                    source = new IITSource(f[1], (ITSourceKind)Enum.Parse(typeof(ITSourceKind), "ITSourceKind" + f[2]));
                    sources.items.Add(source);
                } else if (f[0] == "playlist") {
                    playlist = new IITPlaylist(f[1], (ITPlaylistKind)Enum.Parse(typeof(ITPlaylistKind), "ITPlaylistKind" + f[2]), source);
                    source.Playlists.items.Add(playlist);
                } else if (f[0] == "track" && f.Length == 2) {
                    playlist.Tracks.items.Add(tracks[f[1]]);
                } else if (f[0] == "track") {
                    IITTrack track = new IITTrack(f[2], f[3], f[4], f[5], int.Parse(f[6]), f[7], f[8] == string.Empty ? null : f[8], playlist, Path.Combine(artworkFolder, f[1]));
                    tracks.Add(f[1], track);
                    playlist.Tracks.items.Add(track);
                } else if (f[0] == "selected") {
                    selectedTracks.items.Add(tracks[f[1]]);
                }
            }
        }

        public string Version {
            get { return version; }
        }

        public ITCollection<IITSource> Sources {
            get { return sources; }
        }

        /// <summary>
        /// Null when no track is selected within iTunes.
        /// </summary>
        public ITCollection<IITTrack> SelectedTracks {
            get { return selectedTracks.Count == 0 ? null : selectedTracks; }
        }
    }

    public class iTunesAppClass : iTunesApp {
    }

    public class IITSource {
        public readonly string Name;
        public readonly ITSourceKind Kind;
        public readonly ITCollection<IITPlaylist> Playlists = new ITCollection<IITPlaylist>();

        internal IITSource(string name, ITSourceKind kind) {
            Name = name;
            Kind = kind;
        }
    }

    public class IITPlaylist {
        public readonly string Name;
        public readonly ITPlaylistKind Kind;
        public readonly IITSource Source;
        public readonly ITCollection<IITTrack> Tracks = new ITCollection<IITTrack>();

        internal IITPlaylist(string name, ITPlaylistKind kind, IITSource source) {
            Name = name;
            Kind = kind;
            Source = source;
        }
    }

    public interface IITFileOrCDTrack {
        string Location { get; }
    }

    public interface IITURLTrack {
        string URL { get; }
    }

    /// <summary>
    /// A track. Its artwork is the image files of its folder, in the order of their numbers.
    /// </summary>
    public class IITTrack : IITFileOrCDTrack {
        public readonly string Name, Album, Artist, Genre, KindAsString;
        public readonly int TrackCount;
        public readonly IITPlaylist Playlist;
        private readonly string location;
        private readonly string artworkFolder;

        internal IITTrack(string name, string album, string artist, string genre, int trackCount, string kind, string location, IITPlaylist playlist, string artworkFolder) {
            Name = name;
            Album = album;
            Artist = artist;
            Genre = genre;
            TrackCount = trackCount;
            KindAsString = kind;
            this.location = location;
            Playlist = playlist;
            this.artworkFolder = artworkFolder;
        }

        public string Location {
            get { return location; }
        }

        public ITCollection<IITArtwork> Artwork {
            get {
                ITCollection<IITArtwork> artwork = new ITCollection<IITArtwork>();
                if (Directory.Exists(artworkFolder)) {
                    List<string> files = new List<string>(Directory.GetFiles(artworkFolder));
                    files.Sort(delegate(string a, string b) { return number(a).CompareTo(number(b)); });
                    foreach (string file in files) {
                        artwork.items.Add(new IITArtwork(file));
                    }
                }
                return artwork;
            }
        }

        /// <summary>
        /// Adds a copy of the image file as the track's last artwork.
        /// </summary>
        public void AddArtworkFromFile(string filePath) {
            Directory.CreateDirectory(artworkFolder);
            int last = 0;
            foreach (string file in Directory.GetFiles(artworkFolder)) {
                last = Math.Max(last, number(file));
            }
            File.Copy(filePath, Path.Combine(artworkFolder, (last + 1) + Path.GetExtension(filePath)));
        }

        private static int number(string file) {
            return int.Parse(Path.GetFileNameWithoutExtension(file));
        }
    }

    public class IITArtwork {
        private readonly string file;

        internal IITArtwork(string file) {
            this.file = file;
        }

        public void SaveArtworkToFile(string filePath) {
            File.Copy(file, filePath, true);
        }

        public void Delete() {
            File.Delete(file);
        }
    }
}
