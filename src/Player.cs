/*
 * Models one drilling player. Update turns button states into speed each frame: it spends energy
 * on boost and shield, runs the recharge, stun and popup timers, and keeps X between 13 and 792.
 * It then moves Position by Speed, with Y subtracted. The second Update overload only places the
 * player at a given position and advances the trail and animation. Entity_EntityTouch reacts to
 * touches by changing Speed, collecting boost items, stunning, rumbling and damaging entities
 * whose hit box takes damage, using the currentTime cached by the last Update. Draw uses the comet
 * or drill look, chosen in the constructor, which also scales speed caps by skill and sets energy
 * by mode.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace MeteorMadness
{
    public class Player : Entity
    {
        /// <summary>
        /// Energy ceiling; the constructor raises it to 200 in Hard mode and then fills energy to
        /// it.
        /// </summary>
        private int maxEnergy = 100;
        /// <summary>
        /// Subtracted once per Update while boosting and again while shielding.
        /// </summary>
        private float energyDrain = 1.0f;

        /// <summary>
        /// Vertical speed limits while boosting and while not; the constructor multiplies both by
        /// the skill factor.
        /// </summary>
        private float boostCap = 300.0f;
        private float speedCap = 3.0f;
        private const float horizSpeedCap = 3.25f;

        /// <summary>
        /// Kept as a double so the 0.025 recharge step accumulates; EnergyGague truncates it to an
        /// int.
        /// </summary>
        private double energy = 0;

        private float accel = 0.75f;
        private float boost_accel = 1.0f;
        /// <summary>
        /// A multiplier, not a step: with no horizontal input Speed.X is scaled by it each Update,
        /// so 3.0 becomes 0.0375 in one frame.
        /// </summary>
        private const float decel = 0.0125f;

        /// <summary>
        /// Milliseconds between animation frames in ProcessAnim.
        /// </summary>
        private int frameDelay = 33;
        private TimeSpan lastAnimChange = new TimeSpan();

        // true if currently drilling
        private bool drilling = false;

        // sign for the boost popup
        private bool boostFlag = false;
        private bool shieldActiveFlag = false;
        /// <summary>
        /// Game time of the latest Update; the collision handler also reads it for the stun and
        /// comet timers.
        /// </summary>
        private TimeSpan currentTime;

        private int playerID = 0;

        /// <summary>
        /// CPU players skip statistics, achievements, sounds and rumble in the collision handler.
        /// </summary>
        private bool isCPU = false;

        public int PlayerID { get { return playerID; } }
        public int EnergyGague { get { return (int)energy; } }
        public int MaxEnergy { get { return maxEnergy; } }
        public bool BoostFlag { get { return boostFlag; } }
        public bool Recharge { get { return recharge; } }
        public bool IsCPU { get { return isCPU; } set { isCPU = value; } }

        /// <summary>
        /// While true, energy rises by 0.025 per Update until it reaches maxEnergy.
        /// </summary>
        private bool recharge = false;
        /// <summary>
        /// Delayed recharge: set when energy falls to 25 or less during use, and acted on once
        /// currentTime passes rechargeTimer.
        /// </summary>
        private bool checkRecharge = false;
        private TimeSpan rechargeTimer = new TimeSpan();

        /// <summary>
        /// A stun blocks horizontal steering and the shield until 400 ms after stunTimer.
        /// </summary>
        private bool stun = false;
        private TimeSpan stunTimer = new TimeSpan();

        /// <summary>
        /// Energy must exceed this to start a boost or shield, though once active either one
        /// continues down to zero; being static, it is shared by all players.
        /// </summary>
        public static int boostRequirement = 25;

        /// <summary>
        /// Comet head scale, redrawn every 33 ms as Next(80, 125) / 100, giving 0.80 to 1.24
        /// because the upper bound is exclusive.
        /// </summary>
        private float cometScale = 1.0f;
        private Random scalePicker = new Random();
        private TimeSpan lastScaleChange = new TimeSpan();

        /// <summary>
        /// Triggered-comet hits counted toward an achievement; the count resets when no new hit
        /// arrives before cometTimeOut.
        /// </summary>
        private int cometCount = 0;
        private TimeSpan cometHit = new TimeSpan();
        private TimeSpan cometTimeOut = new TimeSpan();

        /// <summary>
        /// Current and total frames of a horizontal strip of 64-pixel frames.
        /// </summary>
        private int currentFrame;
        private int totalFrames;

        private TimeSpan drillLastPlay = new TimeSpan(0, 0, 0);

        private bool isCometSkin;

        private ParticleEmitter playerTrail;
        private Color playerColor;

        private Texture2D boostPopUpTex;
        private Texture2D boostSmallPopTex;
        /// <summary>
        /// Popup timers count down one per Update, so they are frame-based; a value of 90 keeps a
        /// popup up for 90 Updates.
        /// </summary>
        private int boostPopTimer;
        private int boostSmallPopTimer;

        private Texture2D shieldPopUpTex;
        private int shieldPopTimer;

        private Texture2D shieldTex;
        private Texture2D cometTailTex;

        private SoundEffect drillingSound;
        private SoundEffect powerupCollectSound;

        // if this object has touched an obstacle
        private bool touchedObstacle = false;

        public bool TouchedObstacle { get { return touchedObstacle; } }

        public Player(Vector2 inputPosition, ContentManager contentManager, ContentManager soundContentManager, PlayerIndex ID, Color color)
            : base(inputPosition, new Vector2(64, 64))
        {
            Layer = RenderLayer.LAYER_MID;

            // PlayerIndex.One gives ID 0 and Two gives 1; later code tests playerID against these
            // values.
            playerID = (int)ID;

            HBox.ChangeType(CollisionType.COL_GIVEDMG);

            // Mass is set high, the largest value a byte holds, so the player outweighs the other
            // entities.
            Mass = 255;

            // The comet look needs both the unlock and that player's setting; otherwise
            // isCometSkin stays false.
            if (SaveFile.CometSkinUnlocked)
            {
                if (ID == PlayerIndex.One)
                {
                    isCometSkin = GameSettings.PlayerOneComet;
                }
                else if (ID == PlayerIndex.Two)
                {
                    isCometSkin = GameSettings.PlayerTwoComet;
                }
            }

            // Skill above 8 adds 0.35 per level. Skill 10 gives 1 + 0.35 × 2 = 1.7, so speedCap
            // becomes 5.1 and boostCap 510; skill 8 or lower leaves the factor at 1.0.
            float skill = 1.0f;

            if (GameSettings.Skill > 8)
            {
                skill += (0.35f * (GameSettings.Skill - 8));
            }

            boostCap *= skill;
            speedCap *= skill;

            // Hard mode doubles the energy pool and cuts drain to 0.3, Unchained raises drain to
            // 1.8, and other modes keep 100 and 1.0.
            if (GameSettings.Mode == GameMode.GAME_HARD)
            {
                maxEnergy = 200;

                energyDrain = 0.3f;
            }
            else if (GameSettings.Mode == GameMode.GAME_UNCHAINED)
            {
                energyDrain = 1.8f;
            }

            energy = maxEnergy;

            if (!isCometSkin)
            {
                MainTex = contentManager.Load<Texture2D>("gfx/player/drill");

                // Frames are counted from the sheet width, so a 256-pixel sheet gives 4 frames.
                totalFrames = MainTex.Width / 64;
            }
            else
            {
                MainTex = contentManager.Load<Texture2D>("gfx/obstacles/comethead");

                cometTailTex = contentManager.Load<Texture2D>("gfx/obstacles/comettail");

                totalFrames = 1;
            }

            drillingSound = soundContentManager.Load<SoundEffect>("snd/drill1");

            // The comet look leaves the trail list empty; its trail is also never updated or
            // drawn.
            List<Texture2D> trailTextures = new List<Texture2D>();

            if (!isCometSkin)
            {
                trailTextures.Add(contentManager.Load<Texture2D>("gfx/player/trail1"));
                trailTextures.Add(contentManager.Load<Texture2D>("gfx/player/trail2"));
                trailTextures.Add(contentManager.Load<Texture2D>("gfx/player/trail3"));
            }


            boostPopUpTex = contentManager.Load<Texture2D>("gfx/ui/game/boostpopup");
            boostSmallPopTex = contentManager.Load<Texture2D>("gfx/ui/game/boostpopup_sm");
            shieldPopUpTex = contentManager.Load<Texture2D>("gfx/ui/game/shieldpopup");

            powerupCollectSound = soundContentManager.Load<SoundEffect>("snd/item");

            shieldTex = contentManager.Load<Texture2D>("gfx/player/shield");

            playerColor = color;

            // Created after playerColor is set, since the emitter takes the color as well as the
            // starting position.
            playerTrail = new ParticleEmitter(trailTextures, Position, playerColor);
        }

        /// <summary>
        /// Steps one frame once more than frameDelay ms have passed and wraps from the last frame
        /// back to 0, e.g. 0, 1, 2, 3, 0 for four frames; a one-frame sheet stays on 0.
        /// </summary>
        protected void ProcessAnim(GameTime gameTime)
        {
            if (gameTime.TotalGameTime > lastAnimChange + new TimeSpan(0, 0, 0, 0, frameDelay))
            {
                if (currentFrame == totalFrames - 1)
                {
                    currentFrame = 0;
                }
                else
                {
                    currentFrame++;
                }

                lastAnimChange = gameTime.TotalGameTime;
            }
        }

        /// <summary>
        /// Runs in a fixed order: popup, combo, stun and scale timers; boost and energy; vertical
        /// speed; shield; delayed recharge; horizontal steering inside the X bounds; rumble; base
        /// update; then movement. The warp level bypasses energy and forces boost on.
        /// </summary>
        public void Update(GameTime             gameTime,
                           bool                 leftButton,
                           bool                 rightButon, 
                           bool                 boostButton,
                           bool                 shieldButton, 
                           List<Entity>         entityList)
        {
            // Changes are made on a copy of the starting position and written back after
            // base.Update, so any move base.Update makes to Position is overwritten.
            Vector2 tempPos = Position;

            // Cleared every frame; only the collision handler sets it again.
            drilling = false;

            // update the current time
            currentTime = gameTime.TotalGameTime;

            if (boostPopTimer > 0)
            {
                boostPopTimer--;
            }

            if (boostSmallPopTimer > 0)
            {
                boostSmallPopTimer--;
            }

            if (shieldPopTimer > 0)
            {
                shieldPopTimer--;
            }

            // Ends the comet combo three seconds after the last hit.
            if (cometCount > 0 && currentTime > cometTimeOut)
            {
                cometCount = 0;
            }

            if (stun && currentTime > stunTimer + new TimeSpan(0, 0, 0, 0, 400))
            {
                stun = false;
            }

            if (currentTime > lastScaleChange + new TimeSpan(0, 0, 0, 0, 33))
            {
                lastScaleChange = currentTime;
                cometScale = scalePicker.Next(80, 125);
                cometScale /= 100.0f;
            }

            if (!GameSettings.IsWarpLevel)
            {
                // A boost starts only with energy above boostRequirement, then lasts while the
                // button is held and energy stays above zero. At 20 energy pressing does nothing;
                // at 30 it boosts until energy runs out, the button is released or, in Hard mode,
                // a shield cancels it.
                if (boostButton == true && energy > 0.0d)
                {
                    if (boostFlag == false && energy > boostRequirement)
                    {
                        boostFlag = true;
                    }
                }
                else
                {
                    boostFlag = false;
                }

                // Checked before the clamp below, so a drain that overshoots to -0.5 is clamped to
                // 0 on the next Update, and this check starts recharge only on the Update after
                // that. In Hard mode empty energy starts no recharge here; only the delayed path
                // can.
                if (energy == 0.0d)
                {
                    if (GameSettings.Mode != GameMode.GAME_HARD)
                    {
                        recharge = true;
                    }

                    shieldActiveFlag = false;
                }

                if (energy >= maxEnergy)
                {
                    recharge = false;
                }

                if (energy < 0.0d)
                {
                    energy = 0.0d;
                }
                if (energy > maxEnergy)
                {
                    energy = maxEnergy;
                }

                // At 0.025 per Update, refilling 100 energy from empty takes 4,000 Updates.
                if (recharge == true)
                {
                    energy += 0.025d;
                }
            }
            else
            {
                boostFlag = true;
            }

            if (boostFlag == true)
            {
                // In Hard mode an active shield cancels the boost, so the two cannot drain
                // together.
                if (GameSettings.Mode == GameMode.GAME_HARD && shieldActiveFlag == true)
                {
                    boostFlag = false;
                }
                else
                {
                    // The cap is checked before adding, so Speed.Y can pass boostCap by up to one
                    // boost_accel step.
                    if (Speed.Y < boostCap)
                    {
                        Speed = new Vector2(Speed.X, Speed.Y + boost_accel);
                    }

                    if (!GameSettings.IsWarpLevel)
                    {
                        energy -= energyDrain;
                        recharge = false;

                        // Rescheduled every frame while energy stays at 25 or less, so the 800 ms
                        // delay counts from the last frame of use.
                        if (energy <= 25.0f)
                        {
                            checkRecharge = true;
                            rechargeTimer = currentTime + new TimeSpan(0, 0, 0, 0, 800);
                        }
                    }
                }
            }
            else
            {
                if (Speed.Y < speedCap)
                {
                    Speed = new Vector2(Speed.X, Speed.Y + accel);
                }
            }

            // Leaving boost snaps Speed.Y straight down to speedCap rather than easing it off.
            if (boostFlag == false && Speed.Y > speedCap)
            {
                Speed = new Vector2(Speed.X, speedCap);
            }

            // Unchained mode has no shield at all.
            if (!(GameSettings.Mode == GameMode.GAME_UNCHAINED))
            {
                if (shieldButton == true && energy > 0.0d)
                {
                    // Like boost, the shield needs energy above boostRequirement to start, and it
                    // cannot start or stay up while stunned.
                    if (shieldActiveFlag == false && energy > boostRequirement && !stun)
                    {
                        shieldActiveFlag = true;
                    }

                    if (stun)
                    {
                        shieldActiveFlag = false;
                    }
                }
                else
                {
                    shieldActiveFlag = false;
                }

                if (shieldActiveFlag == true)
                {
                    if (energy > 0.0d)
                    {
                        energy -= energyDrain;
                        recharge = false;

                        if (energy <= 25.0f)
                        {
                            checkRecharge = true;
                            rechargeTimer = currentTime + new TimeSpan(0, 0, 0, 0, 800);
                        }
                    }

                    if (energy <= 0.0d)
                    {
                        shieldActiveFlag = false;
                    }
                }
            }

            // Starts the delayed recharge 800 ms after the last low-energy drain, in every mode
            // including Hard.
            if (recharge == false && checkRecharge == true && currentTime > rechargeTimer)
            {
                checkRecharge = false;
                recharge = true;
            }

            // X is held between 13 and 792: past a bound the copy is snapped back and steering
            // toward it is ignored. At exactly 13 or 792 neither branch on that side runs.
            if (tempPos.X > 13.0f)
            {
                // The cap check comes before the step, so from -3.0 one step of 0.75 reaches
                // -3.75.
                if (leftButton == true && Speed.X > -horizSpeedCap && !stun)
                {
                    Speed = new Vector2(Speed.X - accel, Speed.Y);
                }
            }
            else if (tempPos.X < 13.0f)
            {
                tempPos.X = 13.0f;
            }

            if (tempPos.X < 792.0f)
            {
                if (rightButon == true && Speed.X < horizSpeedCap && !stun)
                {
                    Speed = new Vector2(Speed.X + accel, Speed.Y);
                }
            }
            else if(tempPos.X > 792.0f)
            {
                tempPos.X = 792.0f;
            }

            // No steering input, or a stun, brakes horizontal motion through the decel multiplier.
            if (!(leftButton || rightButon) || stun)
            {
                Speed = new Vector2(Speed.X * decel, Speed.Y);
            }

            // Stops rumble on the pad this player uses; in a network game every player ID follows
            // the player-one control setting and pad.
            if (!drilling)
            {
                if (playerID == 0 || GameSettings.isNetworkGame)
                {
                    if (GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
                    {
                        GamePadState tempState = GamePad.GetState(PlayerIndex.One);

                        if (tempState.IsConnected)
                        {
                            GamePad.SetVibration(PlayerIndex.One, 0, 0);
                        }
                    }
                }
                else if (playerID == 1)
                {
                    if (GameSettings.PlayerTwoControl == ControlInput.CONTROL_GAMEPAD)
                    {
                        GamePadState tempState = GamePad.GetState(PlayerIndex.Two);

                        if (tempState.IsConnected)
                        {
                            GamePad.SetVibration(PlayerIndex.Two, 0, 0);
                        }
                    }
                }
            }

            base.Update(gameTime, entityList);

            tempPos.X = tempPos.X + Speed.X;
            // Y is subtracted, so a positive Speed.Y moves the player toward smaller Y.
            tempPos.Y = tempPos.Y - Speed.Y;

            Position = tempPos;

            HBox.Move(Position);

            if (!isCometSkin)
            {
                // The trail is anchored 16 pixels below the player's position.
                playerTrail.Position = new Vector2(Position.X,
                                                   Position.Y + 16.0f);

                playerTrail.Update();

                ProcessAnim(gameTime);
            }
        }

        /// <summary>
        /// Places the player at a given position with no input, speed, energy or timer handling,
        /// then moves the hit box and advances the trail and animation as the main Update does.
        /// </summary>
        public void Update(GameTime gameTime, Vector2 newPosition)
        {
            Position = newPosition;

            HBox.Move(Position);

            if (!isCometSkin)
            {
                playerTrail.Position = new Vector2(Position.X,
                                                   Position.Y + 16.0f);

                playerTrail.Update();

                ProcessAnim(gameTime);
            }
        }

        /// <summary>
        /// Adds energy but caps it at maxEnergy: at 90, adding 25 gives 100, not 115.
        /// </summary>
        public void AddBoost(int amount)
        {
            if ((energy + amount) > maxEnergy)
            {
                energy = maxEnergy;
            }
            else
            {
                energy += amount;
            }
        }

        /// <summary>
        /// Lowers Speed.Y with no floor, so a large power can make it negative and move the player
        /// toward larger Y.
        /// </summary>
        public void Brake(float power)
        {
            Speed = new Vector2(Speed.X, Speed.Y - power);
        }

        /// <summary>
        /// Draws the comet look as a tail stretched vertically by Speed.Y × 0.32 (at Speed.Y 3 the
        /// tail is 0.96 of its height), then a color-tinted head at cometScale. A white head at 75%
        /// of that scale goes over it, followed by the popups and the shield.
        /// </summary>
        private void DrawComet(SpriteBatch spriteBatch, ref Vector2 screenPosition, ref Matrix viewMatrix)
        {
            if (MainTex != null)
            {
                if (cometTailTex != null)
                {
                    spriteBatch.Draw(cometTailTex,
                                     new Rectangle((int)(Position.X - (cometTailTex.Width / 2) - screenPosition.X),
                                                   (int)(Position.Y - 3 - screenPosition.Y),
                                                   cometTailTex.Width,
                                                   (int)(cometTailTex.Height * (Speed.Y * 0.32))),
                                     null,
                                     Color.White,
                                     0.0f,
                                     new Vector2(),
                                     SpriteEffects.FlipVertically,
                                     0.0f);
                }

                // The origin is the texture center, so Position marks the head's center rather
                // than its corner.
                spriteBatch.Draw(MainTex,
                                    new Vector2(Position.X - screenPosition.X, Position.Y - screenPosition.Y),
                                    null,
                                    playerColor,
                                    0.0f,
                                    new Vector2(MainTex.Width / 2, MainTex.Height / 2),
                                    cometScale,
                                    SpriteEffects.FlipVertically,
                                    0.0f);

                spriteBatch.Draw(MainTex,
                    new Vector2(Position.X - screenPosition.X, Position.Y - screenPosition.Y),
                    null,
                    Color.White,
                    0.0f,
                    new Vector2(MainTex.Width / 2, MainTex.Height / 2),
                    cometScale * 0.75f,
                    SpriteEffects.FlipVertically,
                    0.0f);
            }

            if (boostPopTimer > 0)
            {
                spriteBatch.Draw(boostPopUpTex,
                                 new Rectangle((int)(HBox.Volume.Right - screenPosition.X),
                                               (int)(HBox.Volume.Top - screenPosition.Y - 16),
                                               boostPopUpTex.Width,
                                               boostPopUpTex.Height),
                                 Color.White);
            }

            if (boostSmallPopTimer > 0)
            {
                spriteBatch.Draw(boostSmallPopTex,
                                 new Rectangle((int)(HBox.Volume.Right - screenPosition.X),
                                               (int)(HBox.Volume.Top - screenPosition.Y - 16),
                                               boostSmallPopTex.Width,
                                               boostSmallPopTex.Height),
                                 Color.White);
            }

            if (shieldPopTimer > 0)
            {
                spriteBatch.Draw(shieldPopUpTex,
                                 new Rectangle((int)(HBox.Volume.Right - screenPosition.X),
                                               (int)(HBox.Volume.Bottom - screenPosition.Y - 16),
                                               boostPopUpTex.Width,
                                               boostPopUpTex.Height),
                                 Color.White);
            }

            if (shieldActiveFlag == true)
            {
                spriteBatch.Draw(shieldTex,
                                 new Rectangle((int)(HBox.Volume.X - screenPosition.X),
                                               (int)(HBox.Volume.Y - screenPosition.Y - 16),
                                               HBox.Volume.Width,
                                               HBox.Volume.Height),
                                 Color.White);
            }
        }

        /// <summary>
        /// Ends the caller's sprite batch and restarts it with additive blending for the trail and
        /// drill, then restarts it with default blending for the popups and shield. The caller must
        /// already have begun a batch, and the batch is left begun for the caller to end.
        /// </summary>
        private void DrawRegular(SpriteBatch spriteBatch, ref Vector2 screenPosition, ref Matrix viewMatrix)
        {
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, viewMatrix);

            playerTrail.Draw(spriteBatch, screenPosition);

            if (MainTex != null)
            {
                // draw frame 1 (32x32 centered)
                spriteBatch.Draw(MainTex,
                                 new Rectangle((int)(HBox.Volume.X - screenPosition.X) + HBox.Volume.Width / 4,
                                               (int)(HBox.Volume.Y - screenPosition.Y) + HBox.Volume.Height / 4,
                                               HBox.Volume.Width / 2,
                                               HBox.Volume.Height / 2),
                                 new Rectangle(currentFrame * 64, 0, 64, 64),
                                 Color.White);

                // A stunned player draws its full-size frame white instead of in its player color.
                if (!stun)
                {
                    spriteBatch.Draw(MainTex,
                                    new Rectangle((int)(HBox.Volume.X - screenPosition.X),
                                                  (int)(HBox.Volume.Y - screenPosition.Y),
                                                  HBox.Volume.Width,
                                                  HBox.Volume.Height),
                                    new Rectangle(currentFrame * 64, 0, 64, 64),
                                    playerColor);
                }
                else
                {
                    spriteBatch.Draw(MainTex,
                                    new Rectangle((int)(HBox.Volume.X - screenPosition.X),
                                                  (int)(HBox.Volume.Y - screenPosition.Y),
                                                  HBox.Volume.Width,
                                                  HBox.Volume.Height),
                                    new Rectangle(currentFrame * 64, 0, 64, 64),
                                    Color.White);
                }
            }

            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, viewMatrix);

            if (boostPopTimer > 0)
            {
                spriteBatch.Draw(boostPopUpTex,
                                 new Rectangle((int)(HBox.Volume.Right - screenPosition.X),
                                               (int)(HBox.Volume.Top - screenPosition.Y - 16),
                                               boostPopUpTex.Width,
                                               boostPopUpTex.Height),
                                 Color.White);
            }

            if (boostSmallPopTimer > 0)
            {
                spriteBatch.Draw(boostSmallPopTex,
                                 new Rectangle((int)(HBox.Volume.Right - screenPosition.X),
                                               (int)(HBox.Volume.Top - screenPosition.Y - 16),
                                               boostSmallPopTex.Width,
                                               boostSmallPopTex.Height),
                                 Color.White);
            }

            if (shieldPopTimer > 0)
            {
                spriteBatch.Draw(shieldPopUpTex,
                                 new Rectangle((int)(HBox.Volume.Right - screenPosition.X),
                                               (int)(HBox.Volume.Bottom - screenPosition.Y - 16),
                                               boostPopUpTex.Width,
                                               boostPopUpTex.Height),
                                 Color.White);
            }

            if (shieldActiveFlag == true)
            {
                spriteBatch.Draw(shieldTex,
                                 new Rectangle((int)(HBox.Volume.X - screenPosition.X),
                                               (int)(HBox.Volume.Y - screenPosition.Y - 16),
                                               HBox.Volume.Width,
                                               HBox.Volume.Height),
                                 Color.White);
            }
       }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenPosition, Matrix viewMatrix)
        {
            if (!isCometSkin)
            {
                DrawRegular(spriteBatch, ref screenPosition, ref viewMatrix);
            }
            else
            {
                DrawComet(spriteBatch, ref screenPosition, ref viewMatrix);
            }
        }

        // collision handlers
        public override void Entity_EntityTouch(object thisEntity, object otherEntity, GameTime gameTime)
        {
            // Ignores self-touches; base handling runs before anything here, and inactive entities
            // get no response.
            if(thisEntity == otherEntity)
            {
                return;
            }

            base.Entity_EntityTouch(thisEntity, otherEntity, gameTime);

            Entity other = (Entity)otherEntity;

            if(!(other.Active))
            {
                return;
            }

            if(otherEntity is Player)
            {
                // Two players push apart: the one on the left gets Speed.X -3 and the other +3.
                if((other.Position.X - Position.X) > 0.0f)
                {
                    Speed = new Vector2(-3.0f, Speed.Y);
                }
                else
                {
                    Speed = new Vector2(3.0f, Speed.Y);
                }
            }

            if(otherEntity is SmallMeteor)
            {
                // Outside Unchained, an unshielded hit scales Speed.Y by 0.2 here, 0.3 for medium
                // and 0 for large meteors, so 3.0 becomes 0.6, 0.9 or 0; a shield leaves speed
                // unchanged.
                if (GameSettings.Mode != GameMode.GAME_UNCHAINED)
                {
                    if (!shieldActiveFlag)
                    {
                        Speed = new Vector2(Speed.X, Speed.Y * 0.2f);
                    }
                }
                else
                {
                    // In Unchained, a hit sets Speed.Y to -1, -3 or -5 by meteor size, reversing
                    // vertical motion, unless boosting, which only stops it at 0.
                    float tempSpeed = -1.0f;

                    if (boostFlag)
                    {
                        tempSpeed = 0.0f;
                    }

                    Speed = new Vector2(Speed.X, tempSpeed);
                }

                touchedObstacle = true;
            }

            if(otherEntity is MediumMeteor)
            {
                if (GameSettings.Mode != GameMode.GAME_UNCHAINED)
                {
                    if (!shieldActiveFlag)
                    {
                        Speed = new Vector2(Speed.X, Speed.Y * 0.3f);
                    }
                }
                else
                {
                    float tempSpeed = -3.0f;

                    if (boostFlag)
                    {
                        tempSpeed = 0.0f;
                    }

                    Speed = new Vector2(Speed.X, tempSpeed);
                }

                touchedObstacle = true;
            }

            if(otherEntity is LargeMeteor)
            {
                if (GameSettings.Mode != GameMode.GAME_UNCHAINED)
                {
                    if (!shieldActiveFlag)
                    {
                        Speed = new Vector2(Speed.X, Speed.Y * 0.0f);
                    }
                }
                else
                {
                    float tempSpeed = -5.0f;

                    if (boostFlag)
                    {
                        tempSpeed = 0.0f;
                    }

                    Speed = new Vector2(Speed.X, tempSpeed);
                }

                touchedObstacle = true;
            }

            if(otherEntity is BoostItemSmall)
            {
                // Gives 25 energy and a 90-Update small popup; the fill item below gives 100 and
                // the large popup.
                AddBoost(25);
                boostSmallPopTimer = 90;

                other.Remove();

                if (!isCPU)
                {
                    // Achievement 9 is requested every time the total is at or above 1000, so
                    // later orbs request it again.
                    GameStatistics.EnergyOrbsCollected++;
                    
                    if (GameStatistics.EnergyOrbsCollected >= 1000)
                    {
                        SaveFile.SetAchievement(9);
                    }
                    
                    powerupCollectSound.Play();
                }
            }

            if(otherEntity is BoostItemFill)
            {
                AddBoost(100);
                boostPopTimer = 90;

                other.Remove();

                if (!isCPU)
                {
                    GameStatistics.EnergyOrbsCollected++;

                    if (GameStatistics.EnergyOrbsCollected >= 1000)
                    {
                        SaveFile.SetAchievement(9);
                    }

                    powerupCollectSound.Play();
                }
            }

            if (otherEntity is Comet)
            {
                Comet comet = (Comet)other;

                if (comet.HasTriggered)
                {
                    // A triggered comet throws the player back with Speed.Y -20.
                    Speed = new Vector2(Speed.X, -20.0f);

                    touchedObstacle = true;

                    if (!isCPU && !SaveFile.AchievementList[3].Acquired)
                    {
                        cometCount++;

                        cometHit = currentTime;
                        // Each hit restarts the 3-second window, so three hits, each within 3
                        // seconds of the previous one, set achievement 3. The count only runs
                        // while that achievement is not yet acquired.
                        cometTimeOut = currentTime + new TimeSpan(0, 0, 3);

                        if (cometCount >= 3)
                        {
                            SaveFile.SetAchievement(3);
                        }
                    }
                }
                else
                {
                    // An untriggered comet ends handling here, so it never reaches the damage
                    // step.
                    return;
                }
            }

            // Touching an entity whose hit box takes damage means drilling it: damage, plus rumble
            // and a throttled drill sound for human players and a stun in Hard mode.
            if (other.HBox.Type == CollisionType.COL_TAKEDMG)
            {
                drilling = true;

                if (GameSettings.Mode == GameMode.GAME_HARD)
                {
                    // In Hard mode, drilling without shield or boost stuns the player for 400 ms.
                    if (shieldActiveFlag == false && boostFlag == false)
                    {
                        stun = true;
                        stunTimer = currentTime;
                    }
                }

                if (!isCPU)
                {
                    if (playerID == 0)
                    {
                        if (GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
                        {
                            GamePadState tempState = GamePad.GetState(PlayerIndex.One);

                            if (tempState.IsConnected)
                            {
                                GamePad.SetVibration(PlayerIndex.One, 1.0f, 1.0f);
                            }
                        }
                    }
                    else if (playerID == 1)
                    {
                        if (GameSettings.PlayerTwoControl == ControlInput.CONTROL_GAMEPAD)
                        {
                            GamePadState tempState = GamePad.GetState(PlayerIndex.Two);

                            if (tempState.IsConnected)
                            {
                                GamePad.SetVibration(PlayerIndex.Two, 1.0f, 1.0f);
                            }
                        }
                    }

                    // Limits the drill sound to one play every 60 ms, because touches can repeat
                    // every frame. Played fire-and-forget, so the framework reuses its instances.
                    if (gameTime.TotalGameTime > drillLastPlay + new TimeSpan(0, 0, 0, 0, 60))
                    {
                        drillingSound.Play();

                        drillLastPlay = gameTime.TotalGameTime;
                    }
                }

                // Any ID other than 0 counts as player two.
                bool isPlayerOne = true;

                if (playerID != 0)
                {
                    isPlayerOne = false;
                }

                if (GameSettings.Mode != GameMode.GAME_UNCHAINED)
                {
                    // Outside Unchained the first argument is true only while boosting or
                    // shielded; Unchained always passes true.
                    other.TakeDamage(boostFlag || shieldActiveFlag, !isCPU, isPlayerOne);
                }
                else
                {
                    other.TakeDamage(true, !isCPU, isPlayerOne);
                }
                
            }
        }
    }
}
