// Stand-in for the TMDb web API client WatTmdb.V3: answers from a local movie data file (movies.xml), posters served from local image files over a loopback HTTP listener.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;

namespace WatTmdb.V3
{
    public class TmdbError { public int status_code; public string status_message; }
    public class TmdbConfiguration { public ConfigImages images; }
    public class ConfigImages { public string base_url; public List<string> poster_sizes; }
    public class TmdbMovieSearch { public List<MovieResult> results; }
    public class MovieResult { public int id; public string poster_path; }
    public class MovieGenre { public string name; }
    public class ProductionCompany { public string name; }
    public class TmdbMovie
    {
        public int id;
        public string imdb_id, title, poster_path, backdrop_path, release_date, tagline, overview, homepage;
        public double vote_average;
        public int? runtime;
        public List<MovieGenre> genres;
        public List<ProductionCompany> production_companies;
    }
    public class ReleaseCountry { public string certification; }
    public class TmdbMovieReleases { public List<ReleaseCountry> countries; }
    public class Cast { public string name; }
    public class Crew { public string name, job; }
    public class TmdbMovieCast { public List<Cast> cast; public List<Crew> crew; }
    public class Youtube { public string source; }
    public class TmdbMovieTrailers { public List<Youtube> youtube; }

    public class Tmdb
    {
        const int PageSize = 20;
        static readonly List<string> PosterSizes = new List<string> { "w92", "w154", "w185", "w342", "w500", "original" };
        static readonly object ListenerLock = new object();
        static HttpListener listener;
        static string imageBaseUrl;

        public TmdbError Error { get; private set; }

        public Tmdb(string apiKey) { }   // the key is not needed for the local data file

        static string DataFile
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("ELSATRA_TMDB_DATA");
                if (!string.IsNullOrEmpty(env)) return env;
                return Path.Combine(Path.GetDirectoryName(typeof(Tmdb).Assembly.Location), "movies.xml");
            }
        }

        // All movies from the data file, or null with Error set when it is missing or unreadable.
        List<XElement> LoadMovies()
        {
            Error = null;
            try { return XDocument.Load(DataFile).Root.Elements("movie").ToList(); }
            catch (Exception ex) { Fail(7, "Movie data file not readable: " + DataFile + " (" + ex.Message + ")"); return null; }
        }

        XElement FindMovie(int id)
        {
            List<XElement> movies = LoadMovies();
            if (movies == null) return null;
            XElement m = movies.FirstOrDefault(e => (int?)e.Attribute("id") == id);
            if (m == null) Fail(34, "The resource you requested could not be found.");
            return m;
        }

        void Fail(int code, string message) { Error = new TmdbError { status_code = code, status_message = message }; }

        static string Text(XElement m, string name)
        {
            string v = (string)m.Element(name);
            return string.IsNullOrEmpty(v) ? null : v;
        }

        static List<string> Attrs(XElement m, string element, string attribute)
        {
            return m.Elements(element).Select(e => (string)e.Attribute(attribute) ?? "").ToList();
        }

        public TmdbConfiguration GetConfiguration()
        {
            Error = null;
            lock (ListenerLock)
            {
                if (listener == null)
                {
                    string port = Environment.GetEnvironmentVariable("ELSATRA_TMDB_IMAGE_PORT");
                    if (string.IsNullOrEmpty(port)) port = "8765";
                    string url = "http://127.0.0.1:" + port + "/";
                    var l = new HttpListener();
                    l.Prefixes.Add(url);
                    try { l.Start(); }
                    catch (Exception ex) { Fail(503, "Image server could not start on " + url + ": " + ex.Message); return null; }
                    listener = l;
                    imageBaseUrl = url;
                    new Thread(ServeImages) { IsBackground = true, Name = "TmdbImageServer" }.Start();
                }
            }
            return new TmdbConfiguration { images = new ConfigImages { base_url = imageBaseUrl, poster_sizes = new List<string>(PosterSizes) } };
        }

        // GET /<size>/<file> -> posters/<file> beside the data file, or 404.
        static void ServeImages()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                try
                {
                    string[] parts = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
                    string name = parts.Length == 2 ? Uri.UnescapeDataString(parts[1]) : "";
                    string file = PosterSizes.Contains(parts[0]) && name.Length > 0 && name == Path.GetFileName(name)
                        ? Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(DataFile)), "posters"), name)
                        : null;
                    if (file != null && File.Exists(file) && ctx.Request.HttpMethod == "GET")
                    {
                        byte[] data = File.ReadAllBytes(file);
                        ctx.Response.ContentType = "image/jpeg";
                        ctx.Response.ContentLength64 = data.Length;
                        ctx.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    else ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                }
                catch (Exception) { try { ctx.Response.Abort(); } catch (Exception) { } }
            }
        }

        // Exact title matches first, then titles containing the query, then titles contained in the query; case-insensitive.
        public TmdbMovieSearch SearchMovie(string query, int page)
        {
            List<XElement> movies = LoadMovies();
            if (movies == null) return null;
            string q = (query ?? "").Trim().ToLowerInvariant();
            var ranked = movies
                .Select(m => new { m, t = ((string)m.Element("title") ?? "").ToLowerInvariant() })
                .Select(x => new { x.m, rank = x.t == q ? 0 : q.Length > 0 && x.t.Contains(q) ? 1 : x.t.Length > 0 && q.Contains(x.t) ? 2 : -1 })
                .Where(x => x.rank >= 0).OrderBy(x => x.rank).Select(x => x.m).ToList();
            if (ranked.Count == 0) Fail(34, "No movie found for '" + query + "'.");
            var results = ranked.Skip(Math.Max(page - 1, 0) * PageSize).Take(PageSize)
                .Select(m => new MovieResult { id = (int)m.Attribute("id"), poster_path = Text(m, "poster_path") }).ToList();
            return new TmdbMovieSearch { results = results };
        }

        public TmdbMovie GetMovieInfo(int id)
        {
            XElement m = FindMovie(id);
            if (m == null) return null;
            string vote = Text(m, "vote_average"), runtime = Text(m, "runtime");
            return new TmdbMovie
            {
                id = id,
                imdb_id = (string)m.Attribute("imdb_id"),
                title = Text(m, "title"),
                poster_path = Text(m, "poster_path"),
                backdrop_path = Text(m, "backdrop_path"),
                release_date = Text(m, "release_date"),
                tagline = Text(m, "tagline"),
                overview = Text(m, "overview"),
                homepage = Text(m, "homepage"),
                vote_average = vote == null ? 0 : double.Parse(vote, CultureInfo.InvariantCulture),
                runtime = runtime == null ? (int?)null : int.Parse(runtime, CultureInfo.InvariantCulture),
                genres = m.Elements("genre").Select(e => new MovieGenre { name = e.Value }).ToList(),
                production_companies = m.Elements("company").Select(e => new ProductionCompany { name = e.Value }).ToList()
            };
        }

        public TmdbMovieReleases GetMovieReleases(int id)
        {
            XElement m = FindMovie(id);
            if (m == null) return null;
            return new TmdbMovieReleases
            {
                countries = m.Elements("release").Select(e => new ReleaseCountry { certification = (string)e.Attribute("certification") ?? "" }).ToList()
            };
        }

        public TmdbMovieCast GetMovieCast(int id)
        {
            XElement m = FindMovie(id);
            if (m == null) return null;
            return new TmdbMovieCast
            {
                cast = Attrs(m, "cast", "name").Select(n => new Cast { name = n }).ToList(),
                crew = m.Elements("crew").Select(e => new Crew { name = (string)e.Attribute("name") ?? "", job = (string)e.Attribute("job") ?? "" }).ToList()
            };
        }

        public TmdbMovieTrailers GetMovieTrailers(int id)
        {
            XElement m = FindMovie(id);
            if (m == null) return null;
            return new TmdbMovieTrailers { youtube = Attrs(m, "trailer", "source").Select(s => new Youtube { source = s }).ToList() };
        }
    }
}
