/*
 * Tracks keyboard input across frames by keeping this frame's and the previous frame's snapshots.
 * Update must run once per frame before any query.
 */
using Microsoft.Xna.Framework.Input;

namespace MeteorMadness {
  public class KeyWrapper {
    KeyboardState currentKeyState = new KeyboardState();
    KeyboardState oldKeyState = new KeyboardState();

    public void Update() {
      oldKeyState = currentKeyState;

      currentKeyState = Keyboard.GetState();
    }

    #region Key Utilities

    /// <summary>
    /// True only in the single frame in which a key goes from down to up.
    /// </summary>
    public bool KeyReleased(Keys inputKey) {
      return (currentKeyState.IsKeyUp(inputKey) && oldKeyState.IsKeyDown(inputKey));
    }

    public bool KeyDown(Keys inputKey) {
      return (currentKeyState.IsKeyDown(inputKey));
    }

    public bool KeyHeld(Keys inputKey) {
      return (currentKeyState.IsKeyDown(inputKey) && oldKeyState.IsKeyDown(inputKey));
    }
    #endregion
  }
}
