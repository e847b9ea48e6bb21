namespace Agilent.Infiniium.AppFW.Remote {
    /// <summary>
    /// The size of a measured text, in pixels.
    /// </summary>
    public class TextDimensions {
        public TextDimensions(int height, int width) {
            mHeight = height;
            mWidth = width;
        }

        public int Height {
            get { return mHeight; }
        }

        public int Width {
            get { return mWidth; }
        }

        private readonly int mHeight;
        private readonly int mWidth;
    }
}
