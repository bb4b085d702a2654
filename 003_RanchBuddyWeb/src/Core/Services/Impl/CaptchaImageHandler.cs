/*
 * Serves the captcha picture. It picks five characters at random from Letters and stores them in
 * the visitor's session through WebContext.CaptchaImageText. It then draws them over eight random
 * gray lines on a 160×50 white bitmap and writes that as a PNG that must not be cached.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace RanchBuddy.Core.Services.Impl
{
    /// <summary>
    /// The captcha image of the Register page (CaptchaImage.axd in Web.config): draws new random
    /// text and keeps it as WebContext.CaptchaImageText, which Register checks the typed text
    /// against.
    /// </summary>
    public class CaptchaImageHandler : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// There are 32 characters, with I, O, 0 and 1 left out, so five draws give 32^5 =
        /// 33,554,432 possible texts.
        /// </summary>
        private const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        /// <summary>
        /// One Random is shared by every request and is locked at each use, because Random is not
        /// thread-safe and requests can run at once.
        /// </summary>
        private static readonly Random random = new Random();

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            char[] text = new char[5];
            lock (random)
                for (int i = 0; i < text.Length; i++)
                    text[i] = Letters[random.Next(Letters.Length)];
            new WebContext().CaptchaImageText = new string(text);

            using (Bitmap image = new Bitmap(160, 50))
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, 24, FontStyle.Bold))
            using (MemoryStream png = new MemoryStream())
            {
                g.Clear(Color.White);
                lock (random)
                {
                    for (int i = 0; i < 8; i++)
                        g.DrawLine(Pens.Gray, random.Next(160), random.Next(50), random.Next(160), random.Next(50));
                    // Each character sits 29 pixels right of the one before (x = 8, 37, 66, 95,
                    // 124), at a random top from 2 to 11.
                    for (int i = 0; i < text.Length; i++)
                        g.DrawString(text[i].ToString(), font, Brushes.SaddleBrown, 8 + i * 29, random.Next(2, 12));
                }
                image.Save(png, ImageFormat.Png);
                context.Response.ContentType = "image/png";
                // A cached picture could show older text than the session now holds, and then no
                // typed text would match.
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.BinaryWrite(png.ToArray());
            }
        }
    }
}
