using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Utility.Common;

/// <summary>
/// Sends a picture or a cover art as JPEG, scaled down to fit Width and Height (0: no limit on that
/// side): ImageHandler/{file}?ButtonID={key}&amp;Width=&amp;Height=&amp;type=Picture|CoverArt|MusicPlaylist|RSSPlaylist
/// (with &amp;ID=&amp;item= for RSSPlaylist). Picture, or no type, is the item itself; the others its cover art.
/// </summary>
public class ImageHandler : IHttpHandler, IReadOnlySessionState
{
    public bool IsReusable
    {
        get { return false; }
    }

    public void ProcessRequest(HttpContext context)
    {
        string type = context.Request.QueryString["type"];
        Global.MediaInfoType item = AudioHandler.GetMediaItem(context);
        string path = item == null ? null : (type == null || type == "Picture" ? item.Path : item.CoverArtPath);
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            context.Response.StatusCode = 404;
            return;
        }

        using (Bitmap image = new Bitmap(path))
        {
            // libgdiplus gives 0 dpi for an image that names none, where Windows gives 96
            if (image.HorizontalResolution <= 0 || image.VerticalResolution <= 0)
                image.SetResolution(96, 96);
            int width = Convert.ToInt32(context.Request.QueryString["Width"]);
            int height = Convert.ToInt32(context.Request.QueryString["Height"]);
            double size = 1.0;
            if (width > 0)
                size = Math.Min(size, (double)width / image.Width);
            if (height > 0)
                size = Math.Min(size, (double)height / image.Height);

            ImageProcessor processor = new ImageProcessor();
            processor.ProcessImage = image;
            processor.Size = size;
            using (Bitmap scaled = processor.BeginProcess())
            {
                MemoryStream jpeg = new MemoryStream();
                scaled.Save(jpeg, ImageFormat.Jpeg);
                context.Response.ContentType = "image/jpeg";
                jpeg.WriteTo(context.Response.OutputStream);
            }
        }
    }
}
