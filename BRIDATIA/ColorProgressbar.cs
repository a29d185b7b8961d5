/*
 * Paints the bar itself into an off-screen bitmap: the system bar frame first when visual styles
 * allow it, then a vertical BackColor-to-ForeColor gradient sized by Value/Maximum, and finally
 * one copy to the screen.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BRIDATIA
{
    /// <summary>
    /// This custom control is used in order to give the desired colors for the progressbar
    /// </summary>
    public class ColorProgressbar : ProgressBar
    {
        public ColorProgressbar()
        {
            this.SetStyle(ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Left empty so nothing is erased underneath, since OnPaint covers the whole area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Image bitmap = new Bitmap(Width, Height))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                Rectangle recItemRect = new Rectangle(0, 0, Width, Height);
                if (ProgressBarRenderer.IsSupported)
                    ProgressBarRenderer.DrawHorizontalBar(graphics, recItemRect);

                recItemRect.Inflate(new Size(-2, -2));
                // Inner width is scaled by Value/Maximum: Width 104 leaves 100 inside, and Value
                // 30 of Maximum 60 fills 50 pixels.
                recItemRect.Width = (int)(recItemRect.Width * ((double)this.Value / this.Maximum));
                if (recItemRect.Width == 0) recItemRect.Width = 1;

                using (Brush brushProgress = new LinearGradientBrush(recItemRect, BackColor, ForeColor, LinearGradientMode.Vertical))
                    graphics.FillRectangle(brushProgress, 2, 2, recItemRect.Width, recItemRect.Height);

                e.Graphics.DrawImage(bitmap, 0, 0);
            }
        }
    }
}
