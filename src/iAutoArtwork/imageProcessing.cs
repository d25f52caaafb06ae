using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace iAutoArtwork {
    /// <summary>
    /// Scaling and comparing of artwork images.
    /// </summary>
    public class imageProcessing {
        /// <summary>
        /// The picture scaled to fit width x height with its aspect kept, centred, and the rest
        /// filled with white.
        /// </summary>
        public static Image FixedSize(Image imgPhoto, int width, int height) {
            float scale = Math.Min((float)width / imgPhoto.Width, (float)height / imgPhoto.Height);
            int destWidth = (int)(imgPhoto.Width * scale);
            int destHeight = (int)(imgPhoto.Height * scale);

            Bitmap bmPhoto = new Bitmap(width, height);
            using (Graphics grPhoto = Graphics.FromImage(bmPhoto)) {
                grPhoto.Clear(Color.White);
                grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;
                grPhoto.DrawImage(imgPhoto, new Rectangle((width - destWidth) / 2, (height - destHeight) / 2, destWidth, destHeight));
            }
            return bmPhoto;
        }

        /// <summary>
        /// A hash of the picture's shape, the same for the picture at any size: the picture is
        /// shrunk to 8x8 grey levels, and each of the 64 bits tells whether that cell is brighter
        /// than the mean.
        /// </summary>
        public static Int64 getHash(Bitmap bmp) {
            int[] grey = new int[64];
            using (Bitmap small = new Bitmap(8, 8)) {
                using (Graphics g = Graphics.FromImage(small)) {
                    g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    g.DrawImage(bmp, new Rectangle(0, 0, 8, 8));
                }
                for (int i = 0; i < 64; i++) {
                    Color c = small.GetPixel(i % 8, i / 8);
                    grey[i] = (c.R * 30 + c.G * 59 + c.B * 11) / 100;
                }
            }
            int sum = 0;
            for (int i = 0; i < 64; i++) {
                sum += grey[i];
            }
            Int64 hash = 0;
            for (int i = 0; i < 64; i++) {
                if (grey[i] * 64 > sum) {
                    hash |= (Int64)1 << i;
                }
            }
            return hash;
        }
    }
}
