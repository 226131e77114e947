/*
 * Scales one image by a factor into a new bitmap. A caller sets ProcessImage and, if needed, Size
 * and the pixel format, interpolation, compositing and smoothing settings, then calls
 * BeginProcess. BeginProcess reads the source size and resolution, draws the source into a bitmap
 * of the scaled size using those settings, and returns that bitmap. After the call, ImageWidth and
 * ImageHeight report the scaled size.
 */
namespace Utility.Common
{
    public class ImageProcessor
    {
        /// <summary>
        /// Scaled size from the last BeginProcess; the m_o fields hold the source size. All of them
        /// stay 0 until BeginProcess runs on an image.
        /// </summary>
        int m_imgWidht = 0;
        int m_imgHeight = 0;
        int m_oImgWidht = 0;
        int m_oImgHeight = 0;

        /// <summary>
        /// Scale factor applied to both sides; the default .25 turns an 800×600 source into
        /// 200×150.
        /// </summary>
        double m_size = .25;
        /// <summary>
        /// BeginProcess overwrites these from the source image, so values set through the
        /// properties beforehand never reach the bitmap.
        /// </summary>
        float m_vertRes = 0;
        float m_horiRes = 0;

        System.Drawing.Bitmap m_Bitmap;
        System.Drawing.Imaging.PixelFormat m_pxlFormat = System.Drawing.Imaging.PixelFormat.Format32bppRgb;
        System.Drawing.Drawing2D.InterpolationMode m_interpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
        System.Drawing.Drawing2D.CompositingQuality m_compositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
        System.Drawing.Drawing2D.SmoothingMode m_smoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
        System.Drawing.Graphics m_Graphics;
        System.Drawing.Image m_currentImage;

        

        public int ImageWidth
        {
            get
            {
                return m_imgWidht;
            }
        }

        public int ImageHeight
        {
            get
            {
                return m_imgHeight;
            }
        }

        public float VerticalResolution
        {
            get
            {
                return m_vertRes;
            }
            set
            {
                m_vertRes = value;
            }
        }

        public float HorizonalResolution
        {
            get
            {
                return m_horiRes;
            }
            set
            {
                m_horiRes = value;
            }
        }

        public double Size
        {
            get
            {
                return m_size;
            }
            set
            {
                m_size = value;
            }
        }

        public System.Drawing.Image ProcessImage
        {
            get
            {
                return m_currentImage;
            }
            set
            {
                m_currentImage = value;
            }
        }

        public System.Drawing.Imaging.PixelFormat ImagePixelFormat
        {
            get
            {
                return m_pxlFormat;
            }
            set
            {
                m_pxlFormat = value;
            }
        }

        public System.Drawing.Drawing2D.InterpolationMode ImageInterpolationMode
        {
            get
            {
                return m_interpolationMode;
            }
            set
            {
                m_interpolationMode = value;
            }
        }

        public System.Drawing.Drawing2D.CompositingQuality ImageCompositingQuality
        {
            get
            {
                return m_compositingQuality;
            }
            set
            {
                m_compositingQuality = value;
            }
        }

        public System.Drawing.Drawing2D.SmoothingMode ImageSmoothingMode
        {
            get
            {
                return m_smoothingMode;
            }
            set
            {
                m_smoothingMode = value;
            }
        }

        /// <summary>
        /// Returns null without changing any state when no image is set. Each call makes a new
        /// bitmap and replaces m_Bitmap. The class never disposes that bitmap, so the caller owns
        /// the result.
        /// </summary>
        public System.Drawing.Bitmap BeginProcess()
        {
            if (m_currentImage == null)
                return null;

            m_oImgWidht = m_currentImage.Width;
            m_oImgHeight = m_currentImage.Height;

            m_vertRes = m_currentImage.VerticalResolution;
            m_horiRes = m_currentImage.HorizontalResolution;
            
            // Casting to int truncates, so 801 × .25 = 200.25 gives 200. A factor small enough to
            // make either side 0 makes the Bitmap constructor throw ArgumentException.
            m_imgWidht = (int)(m_oImgWidht * m_size);
            m_imgHeight = (int)(m_oImgHeight * m_size);

            m_Bitmap = new System.Drawing.Bitmap(m_imgWidht, m_imgHeight, m_pxlFormat);
            // Keeps the source DPI so the scaled image reports the same resolution as the
            // original.
            m_Bitmap.SetResolution(m_horiRes, m_vertRes);

            // The returned bitmap is the same object kept in m_Bitmap; the Graphics drawing on it
            // is disposed once it has drawn.
            m_Graphics = System.Drawing.Graphics.FromImage(m_Bitmap);
            m_Graphics.InterpolationMode = m_interpolationMode;
            m_Graphics.CompositingQuality = m_compositingQuality;
            m_Graphics.SmoothingMode = m_smoothingMode;

            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, m_imgWidht, m_imgHeight);
            System.Drawing.Imaging.ImageAttributes imgAttribute = new System.Drawing.Imaging.ImageAttributes();

            // Mirroring the source past its edges gives the interpolation real pixels to sample at
            // the border, instead of blending the outer rows with empty space.
            imgAttribute.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
            // Maps the whole source rectangle, in pixels, onto the whole target, so the aspect
            // ratio holds because both sides were scaled by the same factor.
            m_Graphics.DrawImage(m_currentImage, rect, 0, 0, m_oImgWidht, m_oImgHeight, System.Drawing.GraphicsUnit.Pixel, imgAttribute);
            m_Graphics.Dispose();
            imgAttribute.Dispose();

            return m_Bitmap;
        }
    }
}
