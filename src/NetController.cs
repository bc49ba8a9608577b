/*
 * Holds four button flags for left, right, boost and shield. Outside code can read them but can
 * set them only through a constructor or Update.
 */
namespace MeteorMadness
{
    public class NetController
    {
        #region Accessors and Mutators

        /// <summary>
        /// These fields are private, so the constructors and Update are the only writers.
        /// </summary>
        private bool leftButton;
        private bool rightButton;
        private bool boostButton;
        private bool shieldButton;

        public bool LeftButton { get { return leftButton; } }
        public bool RightButton { get { return rightButton; } }
        public bool BoostButton { get { return boostButton; } }
        public bool ShieldButton { get { return shieldButton; } }

        #endregion

        /// <summary>
        /// Starts with every button released.
        /// </summary>
        public NetController()
        {
            this.leftButton = false;
            this.rightButton = false;
            this.boostButton = false;
            this.shieldButton = false;
        }
        public NetController(bool leftButton, bool rightButton, bool boostButton, bool shieldButton)
        {
            this.leftButton = leftButton;
            this.rightButton = rightButton;
            this.boostButton = boostButton;
            this.shieldButton = shieldButton;
        }

        /// <summary>
        /// Overwrites all four flags together, so a caller must pass every button's state each
        /// time, not just the ones that changed.
        /// </summary>
        public void Update(bool leftButton, bool rightButton, bool boostButton, bool shieldButton)
        {
            this.leftButton = leftButton;
            this.rightButton = rightButton;
            this.boostButton = boostButton;
            this.shieldButton = shieldButton;
        }
    }
}
