/*
 * Tracks one gamepad across frames and turns each button reading into held, just-pressed and
 * just-released queries. Update reads the pad chosen by the stored id and keeps the previous raw
 * reading. It copies each current flag into its matching Old flag and then refills the current
 * flags from the new reading. Every query compares an Old flag with its current flag, so they only
 * report transitions when Update is called once per frame before the queries are read. Before the
 * first Update every flag is false, so no query returns true.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MeteorMadness
{
    public class Controller
    {
        /// <summary>
        /// Raw snapshots: playerPadState is the latest reading and playerOldState is the one from
        /// the previous Update, used for the analog stick properties.
        /// </summary>
        GamePadState playerPadState, playerOldState;
        private int id;
        /// <summary>
        /// Current-frame flags, rewritten by DumpState on every Update; each has an Old partner
        /// below that holds the value from the Update before.
        /// </summary>
        private bool AButtonState, YButtonState, XButtonState, BButtonState;
        private bool AButtonOld, YButtonOld, XButtonOld, BButtonOld;
        private bool upButtonState, downButtonState, leftButtonState, rightButtonState;
        private bool upButtonOld, downButtonOld, leftButtonOld, rightButtonOld;
        /// <summary>
        /// Directional flags for the left stick treated as digital buttons, so stick movement can
        /// drive the same Down, Held and Released queries as the D-pad.
        /// </summary>
        private bool leftThumbstickUpState, leftThumbstickDownState, leftThumbstickLeftState, leftThumbstickRightState;
        private bool leftThumbstickUpOld, leftThumbstickDownOld, leftThumbstickLeftOld, leftThumbstickRightOld;
        private bool leftBumperState, rightBumperState;
        private bool leftBumperOld, rightBumperOld;
        /// <summary>
        /// Triggers have no Old partners, so they support only level checks and no press or release
        /// edges.
        /// </summary>
        private bool leftTriggerState, rightTriggerState;
        private bool startButtonState, backButtonState;
        private bool startButtonOld, backButtonOld;

        /// <summary>
        /// Read-only id set by the constructor; Update maps values 1 to 4 to the matching player
        /// slot.
        /// </summary>
        public int ID {
            get { return id; }
        }
        /// <summary>
        /// Exposes the raw analog sticks of the latest reading, for callers that need the actual
        /// deflection rather than the digital direction flags.
        /// </summary>
        public GamePadThumbSticks ThumbSticksState{
            get { return playerPadState.ThumbSticks; }
        }
		/// <summary>
		/// The sticks from the previous Update, so a caller can compare the two readings to measure
		/// stick movement between frames.
		/// </summary>
		public GamePadThumbSticks ThumbSticksOld{
			get { return playerOldState.ThumbSticks; }
		}
		/// <summary>
		/// True while the left trigger reading from the last Update is above the 0.25 threshold set
		/// in DumpState.
		/// </summary>
		public bool LeftTrigger(){
			return leftTriggerState;
		}
		public bool RightTrigger(){
			return rightTriggerState;
		}
        public Boolean IsConnected {
            get { return playerPadState.IsConnected; }
        }
		/// <summary>
		/// Held means the button was pressed on both of the last two Updates, so it is false on the
		/// first frame of a press, when only Down is true.
		/// </summary>
		public bool YButtonHeld(){
			if ((YButtonOld)&&(YButtonState)){
				return true;
			}
			return false;
		}
		
		public bool AButtonHeld(){
			if ((AButtonOld)&&(AButtonState)){
				return true;
			}
			return false;
		}
		
		public bool XButtonHeld(){
			if ((XButtonOld)&&(XButtonState)){
				return true;
			}
			return false;
		}
		
		public bool BButtonHeld(){
			if ((BButtonOld)&&(BButtonState)){
				return true;
			}
			return false;
		}
		
		public bool DLeftHeld(){
			if ((leftButtonOld)&&(leftButtonState)){
				return true;
			}
			return false;
		}
		
		public bool DRightHeld(){
			if ((rightButtonOld)&&(rightButtonState)){
				return true;
			}
			return false;
		}
		
		public bool DUpHeld(){
			if ((upButtonOld)&&(upButtonState)){
				return true;
			}
			return false;
		}
		
		public bool DDownHeld(){
			if ((downButtonOld)&&(downButtonState)){
				return true;
			}
			return false;
		}
		
		public bool LeftBumperHeld(){
			if ((leftBumperOld)&&(leftBumperState)){
				return true;
			}
			return false;
		}
		
		public bool RightBumperHeld(){
			if ((rightBumperOld)&&(rightBumperState)){
				return true;
			}
			return false;
		}

		public bool StartButtonHeld(){
			if ((startButtonOld)&&(startButtonState)){
				return true;
			}
			return false;
		}
		
		public bool BackButtonHeld(){
			if ((backButtonOld)&&(backButtonState)){
				return true;
			}
			return false;
		}
		
		public bool LStickLeftHeld(){
			if ((leftThumbstickLeftOld)&&(leftThumbstickLeftState)){
				return true;
			}
			return false;
		}
		
		public bool LStickRightHeld(){
			if ((leftThumbstickRightOld)&&(leftThumbstickRightState)){
				return true;
			}
			return false;
		}
		
		public bool LStickUpHeld(){
			if ((leftThumbstickUpOld)&&(leftThumbstickUpState)){
				return true;
			}
			return false;
		}
		
		public bool LStickDownHeld(){
			if ((leftThumbstickDownOld)&&(leftThumbstickDownState)){
				return true;
			}
			return false;
		}
		/// <summary>
		/// Down is true only on the first Update that sees the press: pressing Y after it was
		/// released gives old false and new true, so this returns true once, and on the next frame
		/// the old value is also true, so Held takes over.
		/// </summary>
		public bool YButtonDown(){
			if ((YButtonOld == false)&&(YButtonState)){
				return true;
			}
			return false;
		}
		
		public bool AButtonDown(){
			if ((AButtonOld == false)&&(AButtonState)){
				return true;
			}
			return false;
		}
		
		public bool XButtonDown(){
			if ((XButtonOld == false)&&(XButtonState)){
				return true;
			}
			return false;
		}
		
		public bool BButtonDown(){
			if ((BButtonOld == false)&&(BButtonState)){
				return true;
			}
			return false;
		}
		
		public bool DLeftDown(){
			if ((leftButtonOld == false)&&(leftButtonState)){
				return true;
			}
			return false;
		}
		
		public bool DRightDown(){
			if ((rightButtonOld == false)&&(rightButtonState)){
				return true;
			}
			return false;
		}
		
		public bool DUpDown(){
			if ((upButtonOld == false)&&(upButtonState)){
				return true;
			}
			return false;
		}
		
		public bool DDownDown(){
			if ((downButtonOld == false)&&(downButtonState)){
				return true;
			}
			return false;
		}
		
		public bool LeftBumperDown(){
			if ((leftBumperOld == false)&&(leftBumperState)){
				return true;
			}
			return false;
		}
		
		public bool RightBumperDown(){
			if ((rightBumperOld == false)&&(rightBumperState)){
				return true;
			}
			return false;
		}

		public bool StartButtonDown(){
			if ((startButtonOld == false)&&(startButtonState)){
				return true;
			}
			return false;
		}
		
		public bool BackButtonDown(){
			if ((backButtonOld == false)&&(backButtonState)){
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Stick directions use the same edge rule as buttons, so nudging the stick left past the
		/// library's direction threshold fires this once per push.
		/// </summary>
		public bool LStickLeftDown(){
			if ((leftThumbstickLeftOld == false)&&(leftThumbstickLeftState)){
				return true;
			}
			return false;
		}
		
		public bool LStickRightDown(){
			if ((leftThumbstickRightOld == false)&&(leftThumbstickRightState)){
				return true;
			}
			return false;
		}
		
		public bool LStickUpDown(){
			if ((leftThumbstickUpOld == false)&&(leftThumbstickUpState)){
				return true;
			}
			return false;
		}
		
		public bool LStickDownDown(){
			if ((leftThumbstickDownOld == false)&&(leftThumbstickDownState)){
				return true;
			}
			return false;
		}
		/// <summary>
		/// Released is true only on the single Update where the old value was pressed and the new
		/// one is not; for example, Y held for three frames and then let go gives true on the
		/// fourth frame only.
		/// </summary>
		public bool YButtonReleased(){
			if ((YButtonOld)&&(YButtonState == false)){
				return true;
			}
			return false;
		}
		public bool AButtonReleased(){
			if ((AButtonOld)&&(AButtonState == false)){
				return true;
			}
			return false;
		}
		
		public bool XButtonReleased(){
			if ((XButtonOld)&&(XButtonState == false)){
				return true;
			}
			return false;
		}
		public bool BButtonReleased(){
			if ((BButtonOld)&&(BButtonState == false)){
				return true;
			}
			return false;
		}
		
		public bool DLeftReleased(){
			if ((leftButtonOld)&&(leftButtonState == false)){
				return true;
			}
			return false;
		}
		
		public bool DRightReleased(){
			if ((rightButtonOld)&&(rightButtonState == false)){
				return true;
			}
			return false;
		}
		
		public bool DUpReleased(){
			if ((upButtonOld)&&(upButtonState == false)){
				return true;
			}
			return false;
		}
		
		public bool DDownReleased(){
			if ((downButtonOld)&&(downButtonState == false)){
				return true;
			}
			return false;
		}
		
		public bool LeftBumperReleased(){
			if ((leftBumperOld)&&(leftBumperState == false)){
				return true;
			}
			return false;
		}
		
		public bool RightBumperReleased(){
			if ((rightBumperOld)&&(rightBumperState == false)){
				return true;
			}
			return false;
		}

		public bool StartButtonReleased(){
			if ((startButtonOld)&&(startButtonState == false)){
				return true;
			}
			return false;
		}
		
		public bool BackButtonReleased(){
			if ((backButtonOld)&&(backButtonState == false)){
				return true;
			}
			return false;
		}
		
		public bool LStickLeftReleased(){
			if ((leftThumbstickLeftOld)&&(leftThumbstickLeftState == false)){
				return true;
			}
			return false;
		}
		
		public bool LStickRightReleased(){
			if ((leftThumbstickRightOld)&&(leftThumbstickRightState == false)){
				return true;
			}
			return false;
		}
		
		public bool LStickUpReleased(){
			if ((leftThumbstickUpOld)&&(leftThumbstickUpState == false)){
				return true;
			}
			return false;
		}
		
		public bool LStickDownReleased(){
			if ((leftThumbstickDownOld)&&(leftThumbstickDownState == false)){
				return true;
			}
			return false;
		}
		/// <summary>
		/// Converts the latest raw reading into the current boolean flags; it overwrites only the
		/// current flags, so it must run after CopyToPrevious has saved them.
		/// </summary>
		private void DumpState()
		{
			if (playerPadState.DPad.Left == ButtonState.Pressed) {
				leftButtonState = true;
			} else {
				leftButtonState = false;
			}
			if (playerPadState.DPad.Right == ButtonState.Pressed) {
				rightButtonState = true;
			} else {
				rightButtonState = false;
			}
			if (playerPadState.DPad.Up == ButtonState.Pressed) {
				upButtonState = true;
			} else {
				upButtonState = false;
			}
			if (playerPadState.DPad.Down == ButtonState.Pressed) {
				downButtonState = true;
			} else {
				downButtonState = false;
			}
			// IsButtonDown maps stick deflection to a pressed or not-pressed direction, so these
			// flags are digital even though the stick is analog.
			leftThumbstickLeftState = playerPadState.IsButtonDown(Buttons.LeftThumbstickLeft);
			leftThumbstickRightState = playerPadState.IsButtonDown(Buttons.LeftThumbstickRight);
			leftThumbstickUpState = playerPadState.IsButtonDown(Buttons.LeftThumbstickUp);
			leftThumbstickDownState = playerPadState.IsButtonDown(Buttons.LeftThumbstickDown);
			if (playerPadState.Buttons.A == ButtonState.Pressed) {
				AButtonState = true;
			} else {
				AButtonState = false;
			}
			if (playerPadState.Buttons.Y == ButtonState.Pressed) {
				YButtonState = true;
			} else {
				YButtonState = false;
			}
			if (playerPadState.Buttons.X == ButtonState.Pressed) {
				XButtonState = true;
			} else {
				XButtonState = false;
			}
			if (playerPadState.Buttons.B == ButtonState.Pressed) {
				BButtonState = true;
			} else {
				BButtonState = false;
			}
			if (playerPadState.Buttons.LeftShoulder == ButtonState.Pressed) {
				leftBumperState = true;
			} else {
				leftBumperState = false;
			}
			if (playerPadState.Buttons.RightShoulder == ButtonState.Pressed) {
				rightBumperState = true;
			} else {
				rightBumperState = false;
			}
			if (playerPadState.Buttons.Back == ButtonState.Pressed) {
				backButtonState = true;
			} else {
				backButtonState = false;
			}
			if (playerPadState.Buttons.Start == ButtonState.Pressed) {
				startButtonState = true;
			} else {
				startButtonState = false;
			}
			// A trigger counts as pressed only when pulled past a quarter of its range: a reading
			// of 0.2 gives false, and 0.3 gives true.
			if (playerPadState.Triggers.Left > 0.25) {
				leftTriggerState = true;
			} else {
				leftTriggerState = false;
			}
			if (playerPadState.Triggers.Right > 0.25) {
				rightTriggerState = true;
			} else {
				rightTriggerState = false;
			}
		}
		
		/// <summary>
		/// Saves the current flags as the previous frame before DumpState replaces them; without
		/// this step the Old and current flags would always match, and no Down or Released query
		/// could return true.
		/// </summary>
		private void CopyToPrevious()
		{
			AButtonOld = AButtonState;
			YButtonOld = YButtonState;
			XButtonOld = XButtonState;
			BButtonOld = BButtonState;
			upButtonOld = upButtonState;
			downButtonOld = downButtonState;
			leftButtonOld = leftButtonState;
			rightButtonOld = rightButtonState;
			leftBumperOld = leftBumperState;
			rightBumperOld = rightBumperState;
			startButtonOld = startButtonState;
			backButtonOld = backButtonState;
			leftThumbstickLeftOld = leftThumbstickLeftState;
			leftThumbstickRightOld = leftThumbstickRightState;
			leftThumbstickUpOld = leftThumbstickUpState;
			leftThumbstickDownOld = leftThumbstickDownState;
		}

		/// <summary>
		/// Each call advances the comparison window by one frame, so calling it twice before
		/// reading the queries would drop any edge that the first call saw.
		/// </summary>
		public void Update()
		{
			// The last reading becomes the old state before the new one is taken.
			playerOldState = playerPadState;
			// For an id outside 1 to 4 no new reading is taken, so the raw state keeps its earlier
			// value and the old and new readings are the same.
			switch (id) {
				case 1:
					playerPadState = GamePad.GetState (PlayerIndex.One);
					break;
				case 2:
					playerPadState = GamePad.GetState (PlayerIndex.Two);
					break;
				case 3:
					playerPadState = GamePad.GetState (PlayerIndex.Three);
					break;
				case 4:
					playerPadState = GamePad.GetState (PlayerIndex.Four);
					break;
			}

			// The order matters: the previous flags are saved first, then the new reading is
			// converted, so each query compares this frame with the last.
			CopyToPrevious ();
			DumpState ();
		}
		
		/// <summary>
		/// Only stores the id; no pad is read until the first Update, so IsConnected and every
		/// query report false until then.
		/// </summary>
		public Controller(int controllerID)
		{
			id = controllerID;
		}
    }
}
