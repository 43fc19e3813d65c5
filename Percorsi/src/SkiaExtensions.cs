/*
 * Geometry helpers for SkiaSharp rectangles. They give the midpoints of a rectangle, and the
 * largest rectangle with an image's aspect ratio that fits centred inside a target rectangle,
 * leaving the spare space on two opposite sides.
 */
using SkiaSharp;

namespace Percorsi
{
    public static class SkiaExtensions
    {
        public static float GetMidX(this SKRect rect)
        {
            return rect.Left + rect.Width / 2;
        }

        public static float GetMidY(this SKRect rect)
        {
            return rect.Top + rect.Height / 2;
        }

        public static SKRect GetAspectRectangle(this SKSize imgSize, SKRect fullRect)
        {
            // SKSize is a struct, so ret is a copy and the caller's size stays unchanged.
            var ret = imgSize;

            var aspect = ret.Width / ret.Height;
            var fullAspect = fullRect.Width / fullRect.Height;

            // A relatively wider target fits the height and a taller one fits the width. For
            // example, a 200x100 image in a 300x300 target has an aspect of 2 against 1, so the
            // result is 300 wide and 150 high.
            if (fullAspect > aspect)
            {
                ret.Height = fullRect.Height;
                ret.Width = ret.Height * aspect;
            }
            else
            {
                ret.Width = fullRect.Width;
                ret.Height = ret.Width / aspect;
            }

            // The offsets centre the result, so in the 300x300 example dx is 0 and dy is 75, both
            // taken relative to the target's origin.
            var dx = fullRect.GetMidX() - ret.Width / 2f;
            var dy = fullRect.GetMidY() - ret.Height / 2f;

            return SKRect.Create(new SKPoint(dx, dy), ret);
        }
    }
}
