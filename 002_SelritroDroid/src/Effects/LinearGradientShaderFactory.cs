/*
 * Shader factory that fills a ShapeDrawable with a top-to-bottom linear gradient, rebuilt to the
 * new size each time the shape is resized.
 */
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Selritro.Droid.Effects
{
    public class LinearGradientShaderFactory : ShapeDrawable.ShaderFactory
    {
        private readonly Color startColor, endColor;
        private readonly Shader.TileMode tileMode;

        public LinearGradientShaderFactory(Color startColor, Color endColor, Shader.TileMode tileMode)
        {
            this.startColor = startColor;
            this.endColor = endColor;
            this.tileMode = tileMode;
        }

        public override Shader Resize(int width, int height)
        {
            // Both x values are 0, so colors change only vertically. For height 200, startColor
            // sits at y 0 and endColor at y 200, and tileMode fills pixels outside that span.
            return new LinearGradient(0f, 0f, 0f, height, startColor, endColor, tileMode);
        }
    }
}
