// Stands in for the Xbox 360's music library in Microsoft.Xna.Framework.Media (MediaSource,
// MediaLibrary, Genre, Artist, Album, Playlist and their collections), which MonoGame lacks on
// the desktop. The library is the folder named by the DANCE_MUSIC_LIBRARY setting, laid out as
// <genre>/<artist>/<album>/<song>.ogg; each *.m3u file in it is a playlist whose lines name songs
// relative to it. Songs are MonoGame's own Song (Ogg Vorbis, the format its desktop player
// decodes) and play through MonoGame's MediaPlayer. The files in stubs/Media are compiled into
// the game as source, so these types take the place of MonoGame's of the same name (CS0436).
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Media
{
    sealed class MediaSource
    {
        internal string m_szPath;

        public string Name
        {
            get { return Path.GetFileName(Path.TrimEndingDirectorySeparator(m_szPath)); }
        }

        public MediaSourceType MediaSourceType
        {
            get { return MediaSourceType.LocalDevice; }
        }

        public static IList<MediaSource> GetAvailableMediaSources()
        {
            List<MediaSource> sources = new List<MediaSource>();
            string szPath = Environment.GetEnvironmentVariable("DANCE_MUSIC_LIBRARY");
            if (!string.IsNullOrEmpty(szPath) && Directory.Exists(szPath))
            {
                sources.Add(new MediaSource { m_szPath = Path.GetFullPath(szPath) });
            }
            return sources;
        }
    }

    /// <summary>
    /// A named group of song files; the MonoGame Songs are made when first asked for.
    /// </summary>
    class MediaItem
    {
        internal string m_szKey;
        internal readonly List<string> m_Files = new List<string>();
        internal readonly AlbumCollection m_Albums = new AlbumCollection();

        public string Name { get; internal set; }

        public SongCollection Songs
        {
            get { return MediaLibrary.SongsOf(m_Files); }
        }
    }

    sealed class Genre : MediaItem
    {
        public AlbumCollection Albums { get { return m_Albums; } }
    }

    sealed class Artist : MediaItem
    {
        public AlbumCollection Albums { get { return m_Albums; } }
    }

    sealed class Album : MediaItem
    {
    }

    sealed class Playlist : MediaItem
    {
    }

    sealed class GenreCollection : List<Genre>
    {
    }

    sealed class ArtistCollection : List<Artist>
    {
    }

    sealed class AlbumCollection : List<Album>
    {
    }

    sealed class PlaylistCollection : List<Playlist>
    {
    }

    sealed class MediaLibrary
    {
        static readonly Dictionary<string, Song> s_Songs = new Dictionary<string, Song>();

        readonly List<string> m_Files = new List<string>();

        public GenreCollection Genres { get; } = new GenreCollection();
        public ArtistCollection Artists { get; } = new ArtistCollection();
        public AlbumCollection Albums { get; } = new AlbumCollection();
        public PlaylistCollection Playlists { get; } = new PlaylistCollection();

        public SongCollection Songs
        {
            get { return SongsOf(m_Files); }
        }

        public MediaLibrary(MediaSource mediaSource)
        {
            string szRoot = mediaSource.m_szPath;
            string[] files = Directory.GetFiles(szRoot, "*.ogg", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string szFile in files)
            {
                string[] parts = Path.GetRelativePath(szRoot, szFile).Split(Path.DirectorySeparatorChar);
                if (parts.Length != 4)
                {
                    continue;
                }
                Genre genre = Find(Genres, parts[0], parts[0]);
                Artist artist = Find(Artists, parts[1], parts[1]);
                Album album = Find(Albums, Path.GetDirectoryName(szFile), parts[2]);
                if (album.m_Files.Count == 0)
                {
                    genre.m_Albums.Add(album);
                    artist.m_Albums.Add(album);
                }
                genre.m_Files.Add(szFile);
                artist.m_Files.Add(szFile);
                album.m_Files.Add(szFile);
                m_Files.Add(szFile);
            }
            foreach (string szList in Directory.GetFiles(szRoot, "*.m3u", SearchOption.AllDirectories))
            {
                Playlist playlist = Find(Playlists, szList, Path.GetFileNameWithoutExtension(szList));
                foreach (string szLine in File.ReadAllLines(szList))
                {
                    string szFile = szLine.Trim().Replace('\\', '/');
                    if (szFile.Length > 0 && !szFile.StartsWith("#"))
                    {
                        szFile = Path.GetFullPath(szFile, Path.GetDirectoryName(szList));
                        if (m_Files.Contains(szFile))
                        {
                            playlist.m_Files.Add(szFile);
                        }
                    }
                }
            }
        }

        static T Find<T>(List<T> items, string szKey, string szName) where T : MediaItem, new()
        {
            T item = items.Find(i => i.m_szKey == szKey);
            if (item == null)
            {
                item = new T { m_szKey = szKey, Name = szName };
                items.Add(item);
            }
            return item;
        }

        /// <summary>
        /// MonoGame makes SongCollection only inside itself, so its hidden constructor is called.
        /// A file MonoGame can't open is left out.
        /// </summary>
        internal static SongCollection SongsOf(List<string> files)
        {
            SongCollection songs = (SongCollection)Activator.CreateInstance(typeof(SongCollection), true);
            lock (s_Songs)
            {
                foreach (string szFile in files)
                {
                    Song song;
                    if (!s_Songs.TryGetValue(szFile, out song))
                    {
                        try
                        {
                            song = Song.FromUri(Path.GetFileNameWithoutExtension(szFile), new Uri(szFile));
                        }
                        catch (Exception)
                        {
                        }
                        s_Songs[szFile] = song;
                    }
                    if (song != null)
                    {
                        songs.Add(song);
                    }
                }
            }
            return songs;
        }

        internal static string PathOf(Song song)
        {
            lock (s_Songs)
            {
                foreach (KeyValuePair<string, Song> pair in s_Songs)
                {
                    if (pair.Value == song)
                    {
                        return pair.Key;
                    }
                }
            }
            return null;
        }
    }
}
