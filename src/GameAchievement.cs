/*
 * Stores one achievement's acquired flag, title and caption, and marks it acquired through
 * SetAchievement, which also asks the game to show it.
 */
using Microsoft.Xna.Framework;

namespace MeteorMadness
{
    public class GameAchievement
    {
        private bool acquired;
        private string title;
        private string caption;

        public bool Acquired
        {
            get { return acquired; }
            set { acquired = value; }
        }

        public string Title
        {
            get { return title; }
        }

        public string Caption
        {
            get { return caption; }
        }

        public GameAchievement(bool inputAcquired, string inputTitle, string inputCaption)
        {
            acquired = inputAcquired;
            title = inputTitle;
            caption = inputCaption;
        }

        /// <summary>
        /// Sets the achievement as completed.
        /// </summary>
        public void SetAchievement(Main gameReference)
        {
            // Only the first call on an unacquired achievement shows the display. Setting Acquired
            // directly, as loading a save does, skips the display. Note that caption is passed
            // before title.
            if (acquired) { return; }
            else
            {
                acquired = true;
                gameReference.SpawnAchievmentDisplay(caption, title);
            }
        }
    }
}
