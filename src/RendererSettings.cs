/*
 * Holds global rendering settings as static properties: resolution, a fullscreen flag, interface
 * size, a view matrix and a graphics device manager reference. The setters only store values;
 * nothing here applies them to a device.
 */
namespace MeteorMadness
{
    public static class RendererSettings
    {
        /// <summary>
        /// Defaults to 800×600 windowed, the same as the default interface size.
        /// </summary>
        private static int horizontalResolution = 800;
        public static int HorizontalResolution
        {
            get { return horizontalResolution; }
            set { horizontalResolution = value; }
        }

        private static int verticalResolution = 600;
        public static int VerticalResolution
        {
            get { return verticalResolution; }
            set { verticalResolution = value; }
        }

        private static bool fullScreen = false;
        public static bool FullScreen
        {
            get { return fullScreen; }
            set { fullScreen = value; }
        }
        public static Microsoft.Xna.Framework.GraphicsDeviceManager GraphicsDeviceMan;
        private static Microsoft.Xna.Framework.Vector2 interfaceSize = new Microsoft.Xna.Framework.Vector2(800, 600);
        public static Microsoft.Xna.Framework.Vector2 InterfaceSize
        {
            get { return interfaceSize; }
            set { interfaceSize = value; }
        }
        /// <summary>
        /// Unit scale, which is the identity matrix, until a caller sets another.
        /// </summary>
        private static Microsoft.Xna.Framework.Matrix viewMatrix = Microsoft.Xna.Framework.Matrix.CreateScale(1, 1, 1);
        public static Microsoft.Xna.Framework.Matrix ViewMatrix
        {
            get { return viewMatrix; }
            set{viewMatrix = value;}
        }
    }
}
