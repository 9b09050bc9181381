/*
 * Runs one play-through as a single static instance. StartNewSession builds it, binds bullet
 * callbacks and the "rank" and "boss" script variables, and starts a coroutine script chosen by
 * game mode that steps through the stages. ChangeStage loads each stage by tearing down the
 * previous stage's entities, and the coroutine then waits on that stage script's command;
 * UseContinue and EndStage finish that command early. Each frame, Update reads input, moves the
 * player, advances the scripts and the boss timer, and then updates bullets. The bullet callbacks
 * resolve hits, grazes, bombs and deaths according to the game mode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Game;
using IxteTia.Escapement.Input;
using IxteTia.Escapement.Particles;
using IxteTia.Escapement.Rendering;
using IxteTia.Escapement.Scripting;
using IxteTia.Escapement.Utility;
using Range = IxteTia.Escapement.Utility.Range;
using IxteTia.Escapement.Audio;
using CommandInstruction = IxteTia.Escapement.Scripting.WaitForCommand;

namespace IxteTia.Aeternum {

	class Session {
		#region Constants

		/// <summary>
		/// X coordinate of the line whose left-to-right crossing by the player makes the HUD flash
		/// in UpdatePlayer.
		/// </summary>
		public const float PointOfCollection = 9.0f;
		/// <summary>
		/// Upper bound enforced by the Lives setter; Extend relies on it to cap extra lives.
		/// </summary>
		public const int LivesMax = 8;
		/// <summary>
		/// Length of the expanding bullet-clearing wave after a death, counted down by
		/// UpdateDeathBomb in scene.Elapsed units.
		/// </summary>
		private const float DeathBombTimespan = 0.75f;

		#endregion

		#region Properties

		/// <summary>
		/// The other static accessors dereference instance without a check, so callers should test
		/// this first outside a running session.
		/// </summary>
		public static bool IsActive {
			get { return ( instance != null ); }
		}

		public static Player Player {
			get { return instance.player; }
		}

		public static int Continues {
			get { return instance.continues; }
		}

		public static string CharacterName {
			get { return instance.characterName; }
		}

		public static string StageString {
			get { return instance.currentStageString; }
		}

		/// <summary>
		/// Unlike most accessors, Graze tolerates having no session: reads return 0 and writes are
		/// ignored.
		/// </summary>
		public static int Graze {
			get { return ( instance != null ? instance.graze : 0 ); }
			set {
				if ( instance != null ) {
					instance.graze = value;
					HudLayer.SetGraze( instance.graze );
				}
			}
		}

		/// <summary>
		/// Clamps to 0..LivesMax before updating the HUD, so Lives-- at 0 stays at 0 and Extend at
		/// 8 stays at 8.
		/// </summary>
		public static int Lives {
			get { return instance.lives; }
			set {
				instance.lives = value;
				if ( instance.lives < 0 ) instance.lives = 0;
				if ( instance.lives > LivesMax ) instance.lives = LivesMax;
				HudLayer.SetLives( instance.lives );
			}
		}
		
		public static GameMode Mode {
			get { return instance.mode; }
		}

		public static GameDifficulty Difficulty {
			get { return instance.difficulty; }
		}

		public static Boss CurrentBoss {
			get { return ( instance != null ? instance.currentBoss : null ); }
		}

		public static float BossTimer {
			get { return instance.bossTimer; }
		}

		/// <summary>
		/// Fraction of the current boss phase time left: 1 when SetBossPhase has just run, falling
		/// to 0 as bossTimer reaches zero.
		/// </summary>
		public static float BossTimeNormal {
			get { return ( instance.bossTimer / instance.bossTimespan ); }
		}

		/// <summary>
		/// True only after BeginBoss; StartBossBattle alone adds the boss but does not start the
		/// timer or collision-free boss logic in Update.
		/// </summary>
		public static bool IsBossBattle {
			get { return ( instance != null && instance.currentBoss != null && instance.isBossBattle ); }
		}

		public static GameplayScene Scene {
			get { return instance.scene; }
		}

		public static ScriptManager ScriptManager {
			get { return instance.scriptManager; }
		}

		public static float Rank {
			get { return instance.rank; }
		}

		#endregion

		#region Fields

		/// <summary>
		/// The one live session; null between EndSession and the next StartNewSession.
		/// </summary>
		private static Session instance;

		private GameplayScene scene;
		private ScriptManager scriptManager;
		private GameStartDescription gameStartDescription;
		private GameMode mode;
		private GameDifficulty difficulty;
		private Stages startStage;
		private float rank;

		private string characterName = "Ellica";
		private int lives;
		private int graze;
		private int continues;
		/// <summary>
		/// Set by UseContinue and read by the stage loops in GameMain and PracticeMain to decide
		/// whether to replay the same stage.
		/// </summary>
		private bool usingContinue;

		private string currentStageString;
		/// <summary>
		/// Command of the running stage script, kept so UseContinue and EndStage can mark it
		/// complete and end the coroutine's wait.
		/// </summary>
		private Command currentStageCommand;

		private Stage stage;
		private Player player;
		/// <summary>
		/// Remaining time of the post-death bullet-clearing wave; 0 means no wave is active.
		/// </summary>
		private float deathBombTimer;
		private Vector2 deathBombPosition = Vector2.Zero;

		private Boss currentBoss;
		private bool isBossBattle;
		private Dialogue bossFailDialogue;
		private float bossTimer;
		private float bossTimespan;
		/// <summary>
		/// Set when the player bombs or is hit during a boss phase, and reset by SetBossPhase; a
		/// set flag makes EndBossPhase(int, bool) deny the spell bonus.
		/// </summary>
		private bool isBonusFailed;

		private List<Enemy> enemies;

		private Entity particles;
		private ParticleEffect enemyOnHit;
		private ParticleEffect enemyOnDeath;

		#endregion

		#region Constructor

		private Session( GameStartDescription gameStartDescription, GameplayScene gameplayScene ) {
			scene = gameplayScene;
			enemies = new List<Enemy>( 50 );
			scriptManager = new ScriptManager( gameplayScene );

			this.gameStartDescription = gameStartDescription;
			currentStageString = "";

			mode = gameStartDescription.Mode;
			startStage = gameStartDescription.StartStage;
			difficulty = gameStartDescription.Difficulty;
			// Maps difficulty to the rank that scripts read through GetRank. Normal gives 0 and
			// Golden gives 1.618; the same rank also scales the spell bonus.
			switch ( difficulty ) {
				case GameDifficulty.Normal: rank = 0; break;
				case GameDifficulty.Hard: rank = 0.2f; break;
				case GameDifficulty.Demonic: rank = 0.5f; break;
				case GameDifficulty.Lunatic: rank = 1.0f; break;
				case GameDifficulty.Golden: rank = 1.618f; break;
			}

			// Scripted expressions resolve "rank" and "boss" through these delegates, which are
			// bound to this new instance.
			ExpressionVariable variable;
			variable = new ExpressionVariable( GetRank );
			Expression.SetVariable( "rank", variable );
			variable = new ExpressionVariable( GetBossValue );
			Expression.SetVariable( "boss", variable );

			// The bullet manager calls back into this instance for aiming, per-bullet collision
			// handling and destruction drops.
			BulletManager.TargetPosition = GetTargetPosition;
			BulletManager.OnBulletUpdate = BulletUpdated;
			BulletManager.OnBulletDestroy = BulletDestroyed;

			// One entity holds both hit and death effects. ChangeStage re-adds them after each
			// scene wipe, and BulletUpdated emits them at enemy or boss positions.
			particles = new Entity();
			particles.Add( enemyOnHit = new ParticleEffect {
				Depth = 10,
				Emitters = new List<Emitter> {
					new CircleEmitter {
						MaxTime = 1.5f,
						EmitRate = 0.04f,
						EmitQuantity = 1,
						BlendState = BlendState.Additive,
						Texture = AeternumGame.GlobalContent.Load<Texture2D>( @"Textures\Particles\star" ),
						Speed = new Range( 0.0f ),
						Scale = new Range( 0.6f ),
						Rotation = new Range( 0, MathHelper.Pi ),
						RotationVelocity = new Range( 0.2f, 0.4f ),
						Radius = 0.4f,
						Shell = false,
						Radiate = false,
						Modifiers = new ModifierCollection {
							new ColorInterpolator( 
								new Vector3( 1.0f, 0.5f, 1.0f ),
								new Vector3( 0.25f, 0.2f, 0.8f ), 
								Ease.If ),
							new AlphaInterpolator( 0.85f, 0.0f, Ease.Linear ),
							new LinearGravityModifier( new Vector2( 9.0f, 0.5f ) )
						}
					},
					new PointEmitter {
						MaxTime = 2.0f,
						EmitRate = 0.1f,
						EmitQuantity = 1,
						BlendState = BlendState.Additive,
						Texture = AeternumGame.GlobalContent.Load<Texture2D>( @"Textures\Particles\star" ),
						Speed = new Range( 4.0f, 5.0f ),
						Scale = new Range( 0.4f ),
						Modifiers = new ModifierCollection {
							new ColorInterpolator( 
								new Vector3( 0.5f, 0.5f, 1.0f ),
								Vector3.Zero,
								Ease.If ),
							new AlphaInterpolator( 0.75f, 0.0f, Ease.If ),
							new DampingModifier( 4.0f )
						}
					}
				}
			} );
			// Death burst: stars, blast waves and a ring. The zero EmitRate emitters rely on
			// EmitQuantity for their one-shot count.
			particles.Add( enemyOnDeath = new ParticleEffect {
				Depth = -100,
				Emitters = new List<Emitter> {
					new PointEmitter {
						MaxTime = 2.0f,
						EmitRate = 0.01f,
						EmitQuantity = 10,
						BlendState = BlendState.Additive,
						Texture = AeternumGame.GlobalContent.Load<Texture2D>( @"Textures\Particles\star" ),
						Speed = new Range( 2.0f, 4.0f ),
						Scale = new Range( 0.25f, 0.35f ),
						Rotation = new Range( 0, MathHelper.Pi ),
						RotationVelocity = new Range( -MathHelper.Pi, MathHelper.Pi ),
						Modifiers = new ModifierCollection {
							new ColorInterpolator( 
								Vector3.One,
								new Vector3( 0.75f, 0.75f, 1.0f ) ),
							new AlphaInterpolator( 0.85f, 0.0f, Ease.Linear ),
							new DampingModifier( 3.0f ),
							new LinearGravityModifier( 0.0f, 5.0f )
						}
					},
					new PointEmitter {
						MaxTime = 0.6f,
						EmitRate = 0.0f,
						EmitQuantity = 2,
						BlendState = BlendState.AlphaBlend,
						Texture = AeternumGame.GlobalContent.Load<Texture2D>( @"Textures\Particles\blastwave" ),
						Speed = new Range( 0.0f ),
						Rotation = new Range( 0, MathHelper.Pi ),
						Modifiers = new ModifierCollection {
							new ScaleInterpolator( 
								new Vector2( 0.1f, 0.1f ), 
								new Vector2( 1.0f, 1.0f ), 
								Ease.Il ),
							new ColorInterpolator( 
								new Vector3( 0.8f, 0.3f, 0.3f ),
								new Vector3( 0.6f, 0.2f, 0.2f ), 
								Ease.If ),
							new AlphaInterpolator( 1.0f, 0.0f, Ease.Lf ),
						}
					},
					new CircleEmitter {
						MaxTime = 3.0f,
						EmitRate = 0.0f,
						EmitQuantity = 1,
						BlendState = BlendState.Additive,
						Texture = AeternumGame.GlobalContent.Load<Texture2D>( @"Textures\Particles\bevelring" ),
						Speed = new Range( 0.0f ),
						Rotation = new Range( 0, MathHelper.TwoPi ),
						RotationVelocity = new Range( 2.0f, 6.0f ),
						Radius = 0.3f,
						Shell = true,
						Radiate = false,
						Modifiers = new ModifierCollection {
							new ScaleInterpolator( 
								new Vector2( 0.25f ), 
								new Vector2( 1.0f ), 
								Ease.If ),
							new ColorInterpolator( 
								new Vector3( 0.65f, 0.7f, 0.8f ),
								Color.Aquamarine.ToVector3(), 
								Ease.Qf ),
							new AlphaInterpolator( 0.65f, 0.0f, Ease.Linear ),
						}
					}
				}
			} );

			// The player character is fixed here, matching the default characterName used for
			// score records.
			player = new Ellica( AeternumGame.GlobalContent );
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Both arguments are required. Any previous session is torn down before the new instance
		/// becomes current.
		/// </summary>
		public static void StartNewSession( GameStartDescription gameStartDescription, GameplayScene gameplayScene ) {
			if ( gameStartDescription == null )
				throw new ArgumentNullException( "gameStartDescription" );
			if ( gameplayScene == null )
				throw new ArgumentNullException( "gameplayScene" );

			// Clears powerups, bullets and particles left by an older session, so nothing carries
			// over into the new one.
			EndSession();
			instance = new Session( gameStartDescription, gameplayScene );
			gameplayScene.TimeMultiplier = 1.0f;

			// These setters also push their values to the HUD, so they must run after instance is
			// assigned.
			Session.Graze = 0;
			Session.Lives = gameStartDescription.StartLives;
			AudioManager.SetVal( "SongLowPass", 0.0f );
			ScoreManager.Reset( gameStartDescription.Mode, gameStartDescription.Difficulty );
			HudLayer.ResetStage();

			// Picks the starting power and the coroutine script for the mode. Pacifist and
			// Practice start at power 400, Fast and Slow change the scene time scale, and Tutorial
			// leaves power as the player was built.
			switch ( gameStartDescription.Mode ) {
				case GameMode.Normal:
				case GameMode.Arcade:
				case GameMode.Progressive:
					Session.Player.Power = 0;
					Session.ScriptManager.Execute( new Script( instance.GameMain ) );
					break;
				case GameMode.Pacifist:
					Session.Player.Power = 400;
					Session.ScriptManager.Execute( new Script( instance.GameMain ) );
					break;
				case GameMode.Practice:
					Session.Player.Power = 400;
					Session.ScriptManager.Execute( new Script( instance.PracticeMain ) );
					break;
				case GameMode.Tutorial:
					Session.ScriptManager.Execute( new Script( instance.TutorialMain ) );
					break;
				case GameMode.Fast:
					Session.Scene.TimeMultiplier = 1.5f;
					Session.ScriptManager.Execute( new Script( instance.GameMain ) );
					break;
				case GameMode.Slow:
					Session.Scene.TimeMultiplier = 0.5f;
					Session.ScriptManager.Execute( new Script( instance.GameMain ) );
					break;
			}

			HudLayer.SetPower( Player.Power );
		}

		/// <summary>
		/// Restarts the current stage from scratch. It resets lives, graze, score and power, counts
		/// the continue, and completes the stage command so the do-while loop in GameMain or
		/// PracticeMain runs the same stage again.
		/// </summary>
		public static void UseContinue() {
			instance.usingContinue = true;
			Graze = 0;
			Lives = instance.gameStartDescription.StartLives;
			instance.continues++;

			instance.scene.SetFade();
			instance.player.Bomb.Reset();
			instance.player.Respawn();
			instance.player.ClearImmune();
			AudioManager.SetVal( "SongLowPass", 0.0f );

			PowerupManager.Clear();
			HudLayer.ResetStage();
			ScoreManager.Reset( instance.mode, instance.difficulty );

			// Ends the wait on the running stage script; because usingContinue is now true, the
			// loop re-enters ChangeStage for the same stage.
			instance.currentStageCommand.IsComplete = true;

			switch ( instance.gameStartDescription.Mode ) {
				case GameMode.Normal:
				case GameMode.Arcade:
				case GameMode.Progressive:
					Session.Player.Power = 0;
					break;
				case GameMode.Pacifist:
					Session.Player.Power = 400;
					break;
				case GameMode.Practice:
					Session.Player.Power = 400;
					break;
				case GameMode.Fast:
					Session.Player.Power = 0;
					Session.Scene.TimeMultiplier = 1.5f;
					break;
				case GameMode.Slow:
					Session.Player.Power = 0;
					Session.Scene.TimeMultiplier = 0.5f;
					break;
			}

			HudLayer.SetPower( Player.Power );
		}

		/// <summary>
		/// Leaves the static managers empty and drops the instance; after this, IsActive is false
		/// and most static accessors cannot be used.
		/// </summary>
		public static void EndSession() {
			PowerupManager.Clear();
			BulletManager.Clear();
			ParticleManager.Reclaim();
			instance = null;
		}

		/// <summary>
		/// Swaps in stage T. It resets the camera and clears bullets, removes the old stage's
		/// enemies, boss, player and layers, and unloads the old stage. It then re-adds the shared
		/// particle effects, adds the player only for stages that show it, and starts the stage
		/// script. The returned command is what the main coroutines wait on.
		/// </summary>
		private Command ChangeStage<T>() where T : Stage, new() {
			scene.MainCamera.Position = Global.PixelsToMeters( 640, 0 );

			BulletManager.Clear();
			ParticleManager.Reclaim();

			// Teardown runs only when a stage already exists, so the first call on a fresh session
			// skips it.
			if ( stage != null ) {
				if ( enemies.Count > 0 ) {
					foreach ( var enemy in enemies ) {
						enemy.RemoveSelf();
					}
					enemies.Clear();
				}
				if ( currentBoss != null ) {
					EndBossBattle();
				}

				player.RemoveSelf();
				scene.RemoveAll();
				scene.BackgroundLayer.Clear();
				scene.OverlayLayer.Clear();
				scene.SpriteLayer.Clear();
				scene.HitviewLayer.Clear();
				// Applies the pending removals now, before the same particle entity and player are
				// added back below.
				scene.ResolveEntityChanges();

				stage.Unload();
			}

			// The shared effects must be re-added every time, because RemoveAll and the layer
			// clears above took them out.
			Session.Scene.Add( particles );
			Session.Scene.MainLayer.Add( enemyOnHit );
			Session.Scene.MainLayer.Add( enemyOnDeath );

			stage = Activator.CreateInstance<T>();
			if ( stage.ShowPlayer ) {
				scene.Add( player );
			}

			currentStageCommand = scriptManager.Execute( new Script( stage.Script ) );
			return currentStageCommand;
		}

		/// <summary>
		/// Main story flow. Each stage sits in a do-while that replays it while UseContinue has set
		/// usingContinue during that stage. Later stages are unlocked in Options as they are
		/// reached, and the run ends with the end scene, the credits and a return to the menu.
		/// </summary>
		private IEnumerator<IInstruction> GameMain() {
			currentStageString = "Stage 1";
			continues = 0;
			do {
				usingContinue = false;
				yield return new CommandInstruction( ChangeStage<Stage01>() );
			} while ( usingContinue );

			// Trial builds return to the main menu after Stage 1 without unlocking anything
			// further.
			if ( AeternumGame.IsTrialMode ) {
				LoadingScene.Load( instance.scene.PlayerIndex.Value, true, new MainMenuBackgroundScene(), new LogoScene(), new MainMenu() );
				yield break;
			}

			if ( !Options.Stage02Unlocked ) {
				Options.Stage02Unlocked = true;
				Options.Save();
			}
			currentStageString = "Stage 2";
			do {
				usingContinue = false;
				yield return new CommandInstruction( ChangeStage<Stage02>() );
			} while ( usingContinue );

			if ( !Options.Stage03Unlocked ) {
				Options.Stage03Unlocked = true;
				Options.Save();
			}
			currentStageString = "Stage 3";
			do {
				usingContinue = false;
				yield return new CommandInstruction( ChangeStage<Stage03>() );
			} while ( usingContinue );
			
			if ( !Options.Stage04Unlocked ) {
				Options.Stage04Unlocked = true;
				Options.Save();
			}
			currentStageString = "Stage 4";
			do {
				usingContinue = false;
				yield return new CommandInstruction( ChangeStage<Stage04>() );
			} while ( usingContinue );

			currentStageString = "Clear";
			// Extra is unlocked only by a clear with no continues used; continues was zeroed at
			// the start of this coroutine and raised by UseContinue.
			if ( !Options.ExtraUnlocked && continues == 0 ) {
				Options.ExtraUnlocked = true;
				Options.Save();
			}
			// The record is inserted before the ending scenes run. A non-negative place makes the
			// menu also open the records view at that place.
			int scorePlace = ScoreManager.InsertRecord( Scene.PlayerIndex.Value, characterName, mode, difficulty, currentStageString );
			yield return new CommandInstruction( ChangeStage<StageEndScene>() );
			yield return new CommandInstruction( ChangeStage<StageCredits>() );
			if ( scorePlace >= 0 ) {
				LoadingScene.Load( scene.PlayerIndex.Value, true, new MainMenuBackgroundScene(), new LogoScene(), new MainMenu(), new RecordsScene( mode, difficulty, scorePlace ) );
			} else {
				LoadingScene.Load( scene.PlayerIndex.Value, true, new MainMenuBackgroundScene(), new LogoScene(), new MainMenu() );
			}
		}

		/// <summary>
		/// Replays the single chosen stage while continues are used, then returns to the menu.
		/// StageTest runs the end scene.
		/// </summary>
		private IEnumerator<IInstruction> PracticeMain() {
			do {
				usingContinue = false;
				switch ( instance.startStage ) {
					case Stages.Stage1:
						yield return new CommandInstruction( ChangeStage<Stage01>() );
						break;
					case Stages.Stage2:
						yield return new CommandInstruction( ChangeStage<Stage02>() );
						break;
					case Stages.Stage3:
						yield return new CommandInstruction( ChangeStage<Stage03>() );
						break;
					case Stages.Stage4:
						yield return new CommandInstruction( ChangeStage<Stage04>() );
						break;
					case Stages.StageTest:
						yield return new CommandInstruction( ChangeStage<StageEndScene>() );
						break;
				}
			} while ( instance.usingContinue );
			LoadingScene.Load( instance.scene.PlayerIndex.Value, true, new MainMenuBackgroundScene(), new LogoScene(), new MainMenu() );
		}

		/// <summary>
		/// Runs the tutorial stage once and then returns to the main menu; there is no continue
		/// loop here.
		/// </summary>
		private IEnumerator<IInstruction> TutorialMain() {
			yield return new CommandInstruction( ChangeStage<StageTutorial>() );
			LoadingScene.Load( instance.scene.PlayerIndex.Value, true, new MainMenuBackgroundScene(), new LogoScene(), new MainMenu() );
		}

		#endregion

		#region Update Methods

		/// <summary>
		/// Per-frame driver with a fixed order. Player input and the death wave come first, then
		/// stage input, then enemy cleanup with scripts, then the boss timer, and bullets come
		/// last. The bullet update fires BulletUpdated, so collisions see this frame's player
		/// position.
		/// </summary>
		public static void Update() {
			if ( instance == null ) throw new ArgumentNullException( "instance" );
			if ( instance.stage.ShowPlayer ) {
				instance.UpdatePlayer();
				instance.UpdateDeathBomb();
			}
			instance.stage.HandleInput();
			instance.UpdateSession();
			if ( Session.IsBossBattle ) {
				instance.UpdateBoss();
			}
			PowerupManager.Update( instance.scene.Elapsed );
			BulletManager.Update( instance.scene.Elapsed );
		}

		/// <summary>
		/// Grows a circular bullet clear around the death position. Example: with 0.375 left of
		/// 0.75, the eased value of 0.5 is scaled by 14 to get the radius. Only neutral and hostile
		/// bullets are cleared. On the frame the timer drops below zero, it is pinned to 0 and
		/// nothing is cleared.
		/// </summary>
		private void UpdateDeathBomb() {
			if ( this.deathBombTimer > 0.0f ) {
				this.deathBombTimer -= this.scene.Elapsed;
				if ( this.deathBombTimer < 0.0f ) {
					this.deathBombTimer = 0.0f;
				} else {
					float normal = Easing.Transform( Ease.Qf, 1.0f - ( this.deathBombTimer / DeathBombTimespan ) );
					BulletManager.Clear( this.deathBombPosition, normal * 14.0f, Owner.Neutral | Owner.Hostile, false );
				}
			}
		}

		/// <summary>
		/// Counts the phase timer down and marks the boss TimedOut at zero. Below 11 it plays a
		/// tick whenever a whole number is crossed. Example: going from 10.05 to 9.95, the fraction
		/// rises from 0.05 to 0.95, which triggers the cue.
		/// </summary>
		private void UpdateBoss() {
			// The fraction is taken before subtracting, so a rise in it afterwards means the timer
			// wrapped past an integer.
			float timeOld = bossTimer % 1.0f;
			bossTimer -= scene.Elapsed;
			if ( bossTimer < 0.0f ) {
				bossTimer = 0.0f;
				currentBoss.State = CharacterState.TimedOut;
			} else if ( bossTimer < 11.0f ) {
				if ( timeOld < bossTimer % 1.0f ) {
					AudioManager.PlayCue( "Timer" );
				}
			}
		}

		private void UpdatePlayer() {
			Vector2 move = InputManager.LeftStick( scene.PlayerIndex.Value );
			move.Y *= -1.0f;
			// A dead zone of squared length 0.0625 (length 0.25) drops small stick drift before
			// the digital directions are added.
			if ( move.LengthSquared() < 0.0625f ) move = Vector2.Zero;
			player.IsFocused = InputManager.IsActionPressed( "Focus", scene.PlayerIndex.Value );
			if ( InputManager.IsActionPressed( "Up", scene.PlayerIndex.Value ) ) move.Y -= 1.0f;
			if ( InputManager.IsActionPressed( "Down", scene.PlayerIndex.Value ) ) move.Y += 1.0f;
			if ( InputManager.IsActionPressed( "Left", scene.PlayerIndex.Value ) ) move.X -= 1.0f;
			if ( InputManager.IsActionPressed( "Right", scene.PlayerIndex.Value ) ) move.X += 1.0f;
			// Normalizing gives unit length in every direction, so diagonals are not faster and
			// stick tilt does not change speed.
			player.Move( move != Vector2.Zero ? Vector2.Normalize( move ) : Vector2.Zero );

			// Keeps twice the player radius inside the horizontal range 0..12.8 and the vertical
			// range -3.6..3.6.
			player.X = MathHelper.Clamp( player.X, player.Radius * 2.0f, 12.8f - player.Radius * 2.0f );
			player.Y = MathHelper.Clamp( player.Y, -3.6f + player.Radius * 2.0f, 3.6f - player.Radius * 2.0f );

			if ( player.BulletPositionOld.X <= PointOfCollection && player.X > PointOfCollection ) {
				HudLayer.SetFlash( Color.Plum * 0.75f, 1.0f );
			}

			// Pacifist mode disables both firing and bombing.
			if ( Session.Mode != GameMode.Pacifist ) {
				if ( InputManager.IsActionPressed( "Fire1", scene.PlayerIndex.Value ) ) {
					player.Fire();
				}
				if ( InputManager.IsActionTriggered( "Fire2", scene.PlayerIndex.Value ) ) {
					// A bomb costs 50 power, needs more than 50 to start and can't overlap an
					// active bomb. Using one also forfeits the current spell bonus.
					if ( player.Bomb != null && !player.Bomb.IsActive &&
						Session.Player.Power > 50 && !player.Bomb.IsActive ) {
						Session.Player.Power -= 50;
						player.SetBomb();
						isBonusFailed = true;
					}
				}
			}
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not skip the element after each removed enemy. Dead or
		/// timed-out enemies leave both the list and the scene before the scripts advance.
		/// </summary>
		private void UpdateSession() {
			for ( int i = enemies.Count - 1; i >= 0; i-- ) {
				Enemy enemy = enemies[ i ];
				if ( enemy.State == CharacterState.Dead || enemy.State == CharacterState.TimedOut ) {
					enemies.RemoveAt( i );
					enemy.RemoveSelf();
				}
			}
			scriptManager.Update();
		}

		/// <summary>
		/// A hostile, enabled, non-immune bullet that is destroyed with triggerPowerup set drops
		/// one Bullet-type powerup at its position.
		/// </summary>
		private void BulletDestroyed( Bullet bullet, bool triggerPowerup ) {
			if ( triggerPowerup && bullet.IsEnabled && 
					!bullet.Definition.Immune && 
					bullet.Definition.Owner == Owner.Hostile ) {
				PowerupManager.Emit( bullet.BulletPosition, PowerupType.Bullet, true, 1 );
			}
		}

		/// <summary>
		/// Collision handler run by the bullet manager for each bullet; it is skipped on stages
		/// without the player. Player bullets are tested against the boss first and otherwise
		/// against the enemies. Hostile and neutral bullets are tested against the bomb area and
		/// then the player.
		/// </summary>
		private void BulletUpdated( Bullet bullet ) {
			if ( !instance.stage.ShowPlayer ) return;
			switch ( bullet.Definition.Owner ) {
				case Owner.Player:
					if ( currentBoss != null && currentBoss.State == CharacterState.Active && 
							currentBoss.CollideWith( bullet ) == Collision.Hit ) {
						ScoreManager.EnemyHit();
						bullet.Deactivate();
						if ( currentBoss.State == CharacterState.Dying ) {
							PowerupManager.Emit( currentBoss.Position, PowerupType.Power, false, 10 );
							enemyOnDeath.Emit( currentBoss.Position );
						} else {
							enemyOnHit.Emit( currentBoss.Position );
						}
					} else {
						// If the boss was not hit, enemies are scanned; the break makes one bullet
						// damage at most one enemy.
						for ( int i = enemies.Count - 1; i >= 0; i-- ) {
							Enemy enemy = enemies[ i ];
							if ( enemy.State == CharacterState.Active && enemy.CollideWith( bullet ) == Collision.Hit ) {
								ScoreManager.EnemyHit();
								bullet.Deactivate();
								// The hit that pushes an enemy into Dying counts as a kill and
								// drops one power item; a boss hit that does this drops 10.
								if ( enemy.State == CharacterState.Dying ) {
									ScoreManager.EnemyKilled();
									PowerupManager.Emit( enemy.Position, PowerupType.Power, false, 1 );
									enemyOnDeath.Emit( enemy.Position );
								} else {
									enemyOnHit.Emit( enemy.Position );
								}
								break;
							}
						}
					}
					break;
				case Owner.Neutral:
				case Owner.Hostile:
					// An active bomb kills any non-immune bullet inside it before it can hit or
					// graze the player.
					if ( !bullet.Definition.Immune && player.Bomb != null && player.Bomb.IsActive && player.Bomb.Contains( bullet ) ) {
						bullet.Kill();
						break;
					}
					switch ( player.CollideWith( bullet ) ) {
						case Collision.Hit:
							bullet.Deactivate();
							OnPlayerCollide();
							break;
						case Collision.Graze:
							// IsGrazed makes each bullet count toward graze and score at most
							// once, however many frames it stays in graze range.
							if ( !bullet.IsGrazed ) {
								ScoreManager.Graze();
								bullet.IsGrazed = true;
								Session.Graze++;
							}
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Mode-specific outcome of a hit. In Normal and Practice, lives act as automatic bombs,
		/// then remaining power buys a death wave, and only after that comes game over. Arcade and
		/// Pacifist spend a life per death. Tutorial only resets graze, and Progressive, Slow and
		/// Fast ignore hits.
		/// </summary>
		private void OnPlayerCollide() {
			if ( !instance.stage.ShowPlayer ) return;
			switch ( mode ) {
				case GameMode.Normal:
				case GameMode.Practice:
					if ( Lives > 0 ) {
						isBonusFailed = true;
						if ( !player.Bomb.IsActive ) player.SetBomb();
						Lives--;
					} else if ( Session.Player.Power > 0 ) {
						AudioManager.PlayCue( "PlayerDeath" );
						isBonusFailed = true;
						deathBombTimer = DeathBombTimespan;
						deathBombPosition = player.Position;
						// Half the power becomes dropped items. Example: power 400 gives 400 ×
						// 0.025 = 10, so 20 items. Power 100 gives 2.5, which the int cast
						// truncates to 2 before doubling, so 4 items.
						float power = Session.Player.Power * 0.25f * 0.10f;
						Session.Player.Power = 0;
						PowerupManager.Emit( player.Position, PowerupType.Power, false, (int) power * 2 );
						player.Respawn();
					} else {
						player.Respawn();
						int scorePlace = -1;
						// Only Normal mode records a score here; Practice keeps -1 for the game
						// over scene.
						switch ( mode ) {
							case GameMode.Normal:
								scorePlace = ScoreManager.InsertRecord( scene.PlayerIndex.Value, characterName, mode, difficulty, currentStageString );
								break;
						}
						Engine.AddScene( new GameOverScene( scorePlace ), scene.PlayerIndex );
						// If the player dies during a boss fight that registered a fail dialogue,
						// that dialogue is queued after the game over scene.
						if ( bossFailDialogue != null ) ShowDialogue( bossFailDialogue );
					}
					break;
				case GameMode.Arcade: {
					if ( Lives > 0 ) {
						AudioManager.PlayCue( "PlayerDeath" );
						isBonusFailed = true;
						deathBombTimer = DeathBombTimespan;
						deathBombPosition = player.Position;
						Lives--;
						if ( Session.Player.Power > 0 ) {
							float power = Session.Player.Power * 0.25f * 0.10f;
							Session.Player.Power = 0;
							PowerupManager.Emit( player.Position, PowerupType.Power, false, (int) power * 2 );
						}
						player.Respawn();
					} else {
						player.Respawn();
						int scorePlace = ScoreManager.InsertRecord( scene.PlayerIndex.Value, characterName, mode, difficulty, currentStageString );
						Engine.AddScene( new GameOverScene( scorePlace ), scene.PlayerIndex );
						if ( bossFailDialogue != null ) ShowDialogue( bossFailDialogue );
					}
					break;
				}
				case GameMode.Pacifist:
					if ( Lives > 0 ) {
						AudioManager.PlayCue( "PlayerDeath" );
						isBonusFailed = true;
						deathBombTimer = DeathBombTimespan;
						deathBombPosition = player.Position;
						Lives--;
						player.Respawn();
					} else {
						player.Respawn();
						int scorePlace = ScoreManager.InsertRecord( scene.PlayerIndex.Value, characterName, mode, difficulty, currentStageString );
						Engine.AddScene( new GameOverScene( scorePlace ), scene.PlayerIndex );
						if ( bossFailDialogue != null ) ShowDialogue( bossFailDialogue );
					}
					break;
				case GameMode.Tutorial:
					Graze = 0;
					player.Respawn();
					break;
				case GameMode.Progressive:
				case GameMode.Slow:
				case GameMode.Fast:
					break;
			}
		}

		#endregion

		#region Enemy Methods

		/// <summary>
		/// These overloads create the plain Enemy type. Each enemy joins both the scene and the
		/// session list, so UpdateSession and BulletUpdated can find it.
		/// </summary>
		public static Enemy AddEnemy( int health ) {
			return AddEnemy<Enemy>( health, null );
		}

		public static Enemy AddEnemy( int health, Path path ) {
			return AddEnemy<Enemy>( health, path );
		}

		public static Enemy AddEnemy( int health, Vector2 position ) {
			return AddEnemy<Enemy>( health, position );
		}

		public static T AddEnemy<T>( int health ) where T : Enemy, new() {
			return AddEnemy<T>( health, null );
		}

		public static T AddEnemy<T>( int health, Vector2 position ) where T : Enemy, new() {
			// The enemy is positioned before it is added to the scene, and health is set before
			// Spawn.
			T enemy = Activator.CreateInstance<T>();
			enemy.Position = position;
			instance.scene.Add<T>( enemy );
			instance.enemies.Add( enemy );
			enemy.SetHealth( health );
			enemy.Spawn();
			return enemy;
		}

		public static T AddEnemy<T>( int health, Path path ) where T : Enemy, new() {
			T enemy = Activator.CreateInstance<T>();
			instance.scene.Add<T>( enemy );
			instance.enemies.Add( enemy );
			enemy.Path = path;
			enemy.SetHealth( health );
			enemy.Spawn();
			return enemy;
		}

		/// <summary>
		/// Removes from the scene and the list without touching its state; UpdateSession would also
		/// drop it once it is Dead or TimedOut.
		/// </summary>
		public static void RemoveEnemy( Enemy enemy ) {
			instance.scene.Remove( enemy );
			instance.enemies.Remove( enemy );
		}

		#endregion

		#region Boss Battle Methods

		/// <summary>
		/// Adds the boss with the background swipe disabled; BeginBoss must still be called for the
		/// timer and IsBossBattle to take effect.
		/// </summary>
		public static void StartBossBattle( Boss boss ) {
			instance.currentBoss = boss;
			instance.scene.Add( boss );
			instance.scene.BossBgComposite.TransitionTexture = null;
			instance.scene.BossBgComposite.IsEnabled = false;
			instance.scene.BossBgComposite.Amount = 0.0f;
		}

		/// <summary>
		/// Same as above, but enables the boss background composite with the given texture,
		/// starting at Amount 0.
		/// </summary>
		public static void StartBossBattle( Boss boss, Texture2D swipe ) {
			instance.currentBoss = boss;
			instance.scene.Add( boss );
			instance.scene.BossBgComposite.TransitionTexture = swipe;
			instance.scene.BossBgComposite.IsEnabled = true;
			instance.scene.BossBgComposite.Amount = 0.0f;
		}

		/// <summary>
		/// Turns on boss timing and stores the dialogue that OnPlayerCollide shows if the player
		/// gets a game over during this fight.
		/// </summary>
		public static void BeginBoss( string bossName, Dialogue failDialogue ) {
			instance.isBossBattle = true;
			instance.bossFailDialogue = failDialogue;
			HudLayer.SetBossName( bossName );
		}

		public static void EndBoss() {
			instance.isBossBattle = false;
		}

		/// <summary>
		/// Starts a phase. It clears the bonus-failed flag, makes the boss collidable, and refills
		/// health; time seeds both bossTimer and bossTimespan, so BossTimeNormal restarts at 1.
		/// </summary>
		public static void SetBossPhase( int health, float time, bool special = false ) {
			instance.isBonusFailed = false;
			instance.currentBoss.NoClip = false;
			instance.currentBoss.SetHealth( health );
			instance.currentBoss.Spawn();
			instance.bossTimer = instance.bossTimespan = time;
			if ( special ) AudioManager.PlayCue( "BossPhase" );
		}

		/// <summary>
		/// Gives the boss one health point and turns off its collision, a state that the next
		/// SetBossPhase undoes.
		/// </summary>
		public static void SetBossDummy() {
			instance.currentBoss.SetHealth( 1 );
			instance.currentBoss.NoClip = true;
			instance.currentBoss.Spawn();
		}

		/// <summary>
		/// Stops boss fire and removes displaced and hostile bullets. A timed-out boss clears
		/// hostile bullets with the second flag false even when clearBullets is set.
		/// </summary>
		public static void EndBossPhase( bool clearBullets = true ) {
			Session.CurrentBoss.ClearAutoFire();
			BulletManager.Clear( Owner.Displaced, false );
			BulletManager.Clear( Owner.Hostile, clearBullets && ( instance.currentBoss.State != CharacterState.TimedOut ) );
			if ( clearBullets && Mode == GameMode.Pacifist ) {
				PowerupManager.Emit( CurrentBoss.Position, PowerupType.Point, false, 10 );
			}
		}

		/// <summary>
		/// Also scores the phase. Example: stage 2 on Hard (rank 0.2) gives a multiplier of 2.6;
		/// with a 60 timespan and 27.5 left, 27.5/55 = 0.5, so the bonus is 1,300,000. Time above
		/// timespan minus 5 clamps to the full factor.
		/// </summary>
		public static void EndBossPhase( int stage, bool clearBullets = true ) {
			// No bonus if the player bombed or was hit this phase, or the boss ran out of time.
			if ( instance.isBonusFailed || instance.currentBoss.State == CharacterState.TimedOut ) {
				HudLayer.SetBonus( "Bonus Failed" );
			} else {
				uint bonus = (uint) ( 1000000.0f * ( stage + Session.Rank * 3.0f ) * MathHelper.Clamp( ( instance.bossTimer / ( instance.bossTimespan - 5.0f ) ), 0.0f, 1.0f ) );
				ScoreManager.BonusAcquired( bonus );
				HudLayer.SetBonus( string.Format( CultureInfo.InvariantCulture, "Spell Bonus +{0:###,###,##0}", bonus ) );
			}
			if ( clearBullets && Mode == GameMode.Pacifist ) {
				PowerupManager.Emit( CurrentBoss.Position, PowerupType.Point, false, 10 );
			}
			Session.CurrentBoss.ClearAutoFire();
			BulletManager.Clear( Owner.Displaced, false );
			BulletManager.Clear( Owner.Hostile, clearBullets && ( instance.currentBoss.State != CharacterState.TimedOut ) );
		}

		/// <summary>
		/// Resets the boss background, removes the boss, and clears every boss field, so
		/// IsBossBattle is false and no fail dialogue remains.
		/// </summary>
		public static void EndBossBattle() {
			instance.scene.BossBgComposite.TransitionTexture = null;
			instance.scene.BossBgComposite.IsEnabled = false;
			instance.scene.BossBgComposite.Amount = 0.0f;
			instance.currentBoss.RemoveSelf();
			instance.currentBoss = null;
			instance.isBossBattle = false;
			instance.bossFailDialogue = null;
		}

		#endregion

		#region Stage Methods

		/// <summary>
		/// Finishes the waiting stage command, so the running main coroutine moves to its next
		/// step.
		/// </summary>
		public static void EndStage() {
			instance.currentStageCommand.IsComplete = true;
		}

		/// <summary>
		/// The HUD announces an extend only when a life can still be added; the increment itself is
		/// capped by the Lives setter.
		/// </summary>
		public static void Extend() {
			if ( Session.Lives < Session.LivesMax ) {
				HudLayer.SetExtend();
			}
			Session.Lives++;
		}

		#endregion

		#region Callback Methods

		public float GetRank() {
			return rank;
		}

		/// <summary>
		/// Value of the "boss" script variable. It is the lower of boss health and time remaining,
		/// so whichever runs out first drives it. It is 0 outside a boss battle.
		/// </summary>
		public float GetBossValue() {
			if ( isBossBattle && currentBoss != null ) {
				return Math.Min( currentBoss.HealthAmount, BossTimeNormal );
			}
			return 0;
		}

		/// <summary>
		/// Aim point for every bullet, whatever the source: the player's current position.
		/// </summary>
		public Vector2 GetTargetPosition( IBullet source ) {
			return player.Position;
		}

		#endregion

		#region Dialogue Related Methods

		/// <summary>
		/// Same as ShowDialogue but ignores the player's option to hide dialogues; null or empty
		/// dialogues are still skipped.
		/// </summary>
		public static void ForceShowDialogue( Dialogue dialogue ) {
			if ( dialogue != null && dialogue.Entries.Count > 0 ) {
				Engine.AddScene( new DialogueScene( dialogue ), instance.scene.PlayerIndex.Value );
			}
		}

		public static void ShowDialogue( Dialogue dialogue ) {
			if ( Options.ShowDialogues && dialogue != null && dialogue.Entries.Count > 0 ) {
				Engine.AddScene( new DialogueScene( dialogue ), instance.scene.PlayerIndex.Value );
			}
		}

		/// <summary>
		/// The music cue plays only if the dialogue will actually be shown.
		/// </summary>
		public static void ShowDialogue( Dialogue dialogue, string musicCue ) {
			if ( Options.ShowDialogues && dialogue != null && dialogue.Entries.Count > 0 ) {
				if ( !string.IsNullOrEmpty( musicCue ) ) {
					AudioManager.PlayCue( musicCue );
				}
				Engine.AddScene( new DialogueScene( dialogue ), instance.scene.PlayerIndex.Value );
			}
		}

		#endregion

	}
}
