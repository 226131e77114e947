using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.SessionState;

/// <summary>
/// Serves the file a subclass names, with HTTP range requests (206, multipart byte ranges),
/// entity tags and conditional GET. Session state is on, because subclasses find the file from it.
/// </summary>
public abstract class RangeRequestHandlerBase : IHttpHandler, IRequiresSessionState
{
    private const int BUFFER_SIZE = 64 * 1024;
    private const string MULTIPART_BOUNDARY = "<q1w2e3r4t5y6u7i8o9p0>";

    public virtual bool IsReusable
    {
        get { return false; }
    }

    public abstract FileInfo GetRequestedFileInfo(HttpContext context);

    public virtual string GetRequestedFileMimeType(HttpContext context)
    {
        return "application/octet-stream";
    }

    public void ProcessRequest(HttpContext context)
    {
        HttpRequest request = context.Request;
        HttpResponse response = context.Response;

        if (request.HttpMethod != "GET" && request.HttpMethod != "HEAD")
        {
            response.StatusCode = 501;
            return;
        }

        FileInfo file = GetRequestedFileInfo(context);
        if (file == null || !file.Exists)
        {
            response.StatusCode = 404;
            return;
        }

        long length = file.Length;
        string etag = string.Format("\"{0:x}-{1:x}\"", file.LastWriteTimeUtc.Ticks, length);
        DateTime lastModified = file.LastWriteTimeUtc;
        lastModified = lastModified.AddTicks(-(lastModified.Ticks % TimeSpan.TicksPerSecond));

        // Preconditions (RFC 7232 order)
        string ifMatch = request.Headers["If-Match"];
        if (ifMatch != null && ifMatch != "*" && !ListHasTag(ifMatch, etag))
        {
            response.StatusCode = 412;
            return;
        }
        DateTime date;
        if (ifMatch == null && TryParseDate(request.Headers["If-Unmodified-Since"], out date) && lastModified > date)
        {
            response.StatusCode = 412;
            return;
        }
        string ifNoneMatch = request.Headers["If-None-Match"];
        bool notModified = ifNoneMatch != null
            ? (ifNoneMatch == "*" || ListHasTag(ifNoneMatch, etag))
            : TryParseDate(request.Headers["If-Modified-Since"], out date) && lastModified <= date;

        response.AppendHeader("Accept-Ranges", "bytes");
        response.AppendHeader("ETag", etag);
        response.AppendHeader("Last-Modified", lastModified.ToString("R"));
        if (notModified)
        {
            response.StatusCode = 304;
            return;
        }

        // Ranges apply unless If-Range names another version
        List<long[]> ranges = null;
        string range = request.Headers["Range"];
        string ifRange = request.Headers["If-Range"];
        if (range != null && (ifRange == null || ifRange == etag
            || (TryParseDate(ifRange, out date) && lastModified <= date)))
        {
            ranges = ParseRanges(range, length);
            if (ranges != null && ranges.Count == 0)
            {
                response.StatusCode = 416;
                response.AppendHeader("Content-Range", string.Format("bytes */{0}", length));
                return;
            }
        }

        string mime = GetRequestedFileMimeType(context);
        response.BufferOutput = false;
        bool bHead = request.HttpMethod == "HEAD";
        if (ranges == null)
        {
            response.StatusCode = 200;
            response.ContentType = mime;
            response.AppendHeader("Content-Length", length.ToString());
            if (!bHead) SendBytes(response, file, 0, length);
        }
        else if (ranges.Count == 1)
        {
            long start = ranges[0][0], end = ranges[0][1];
            response.StatusCode = 206;
            response.ContentType = mime;
            response.AppendHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, end, length));
            response.AppendHeader("Content-Length", (end - start + 1).ToString());
            if (!bHead) SendBytes(response, file, start, end - start + 1);
        }
        else
        {
            response.StatusCode = 206;
            response.ContentType = "multipart/byteranges; boundary=" + MULTIPART_BOUNDARY;
            long total = 0;
            List<string> headers = new List<string>();
            foreach (long[] r in ranges)
            {
                string h = string.Format("\r\n--{0}\r\nContent-Type: {1}\r\nContent-Range: bytes {2}-{3}/{4}\r\n\r\n",
                    MULTIPART_BOUNDARY, mime, r[0], r[1], length);
                headers.Add(h);
                total += h.Length + r[1] - r[0] + 1;
            }
            string footer = string.Format("\r\n--{0}--\r\n", MULTIPART_BOUNDARY);
            response.AppendHeader("Content-Length", (total + footer.Length).ToString());
            if (bHead) return;
            for (int i = 0; i < ranges.Count && response.IsClientConnected; i++)
            {
                response.Write(headers[i]);
                SendBytes(response, file, ranges[i][0], ranges[i][1] - ranges[i][0] + 1);
            }
            response.Write(footer);
        }
    }

    /// <summary>
    /// Parses "bytes=a-b,c-,-n". Returns null for a header that is not a byte range (the whole file is
    /// sent), and an empty list when no range can be satisfied.
    /// </summary>
    private static List<long[]> ParseRanges(string header, long length)
    {
        if (!header.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
            return null;
        List<long[]> ranges = new List<long[]>();
        foreach (string part in header.Substring(6).Split(','))
        {
            string[] se = part.Trim().Split('-');
            long start, end;
            if (se.Length != 2)
                return null;
            if (se[0] == "")
            {
                if (!long.TryParse(se[1], out end) || end <= 0)
                    continue;
                start = Math.Max(length - end, 0);
                end = length - 1;
            }
            else
            {
                if (!long.TryParse(se[0], out start))
                    return null;
                if (se[1] == "" || !long.TryParse(se[1], out end) || end >= length)
                    end = length - 1;
                if (start > end)
                    continue;
            }
            if (start < length)
                ranges.Add(new long[] { start, end });
        }
        return ranges;
    }

    private static bool ListHasTag(string list, string etag)
    {
        foreach (string tag in list.Split(','))
        {
            if (tag.Trim().Replace("W/", "") == etag)
                return true;
        }
        return false;
    }

    private static bool TryParseDate(string value, out DateTime date)
    {
        bool ok = DateTime.TryParse(value, CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date);
        return value != null && ok;
    }

    private static void SendBytes(HttpResponse response, FileInfo file, long offset, long count)
    {
        byte[] buffer = new byte[BUFFER_SIZE];
        using (FileStream fs = file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            fs.Seek(offset, SeekOrigin.Begin);
            while (count > 0 && response.IsClientConnected)
            {
                int read = fs.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
                if (read <= 0)
                    break;
                response.OutputStream.Write(buffer, 0, read);
                count -= read;
            }
        }
    }
}
