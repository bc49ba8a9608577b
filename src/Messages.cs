using System;
using System.Collections.Generic;
using System.Linq;

namespace MeteorMadness
{
    /// <summary>
    /// This class holds the list of all messages that can be potentially displayed during gameplay.
    /// Execpt for one message (index 6), all messages currently contain information about newly-
    /// unlocked items, and are generally just given to the player once.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// OrbitMadness's current library of message.  Please make sure that the default index points
        /// increase from top to bottom, or else you'll get exceptions.  If you don't see your new message
        /// in the game, check this list first.
        /// </summary>
        public static List<string> MessageList
        {
            // The save code adds entries to MessageIndeces by position here (0 for auto mode up to
            // 4 for the debug button), so reordering this list changes which text each unlock
            // shows.
            get { return messageList; }
        }

        private static List<string> messageList = new List<string>
        {
            "Auto-play mode has been unlocked in the Single Player menu!", 
            "Hard mode has been unlocked in the Single Player menu!", 
            "Unchained mode has been unlocked in the Single Player menu!", 
            "A new skin has been unlocked in the Options menu!",
            "You've unlocked the Debug button in Practice mode. Press the Back button to use!",
            "This is a Test message. If you can see this, the message system is working!",
            "Connection Failure"
        };

        /// <summary>
        /// A list of messages to display the player.
        /// </summary>
        public static List<int> MessageIndeces
        {
            // Holds positions in MessageList that are waiting to be shown. Each unlock adds its
            // index only the first time, but nothing here stops other code from adding the same
            // index twice.
            get { return messageIndeces; }
            set { messageIndeces = value; }
        }



        private static List<int> messageIndeces = new List<int>();
    }
}
