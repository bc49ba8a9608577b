/*
 * Keeps the selectable player colors and their display names as two parallel static lists; the
 * color settings store an index into ColorList.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MeteorMadness
{
    public static class PlayerColors
    {
        static List<Color> colorList = new List<Color> { Color.Orange, Color.Violet, Color.Blue, Color.Red, Color.Green };

        public static List<Color> ColorList
        {
            get { return PlayerColors.colorList; }
            set { PlayerColors.colorList = value; }
        }

        /// <summary>
        /// Names match ColorList by index, so both lists must change together.
        /// </summary>
        static List<string> colorNames = new List<string>() { "Orange", "Violet", "Blue", "Red", "Green" };

        public static List<string> ColorNames
        {
            get { return PlayerColors.colorNames; }
            set { PlayerColors.colorNames = value; }
        }
    }
}
