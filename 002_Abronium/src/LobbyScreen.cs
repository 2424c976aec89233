/*
 * Runs a network lobby in which the host seats humans and bots in a grid of slots (eight teams of
 * two when team mode is on, otherwise one row of sixteen) and then opens LobbyScreen3. The
 * constructor sizes settings and session limits; LoadContent starts a thread that loads textures,
 * fills the first slots with bots, subscribes to session events and calls UpdateBracket. Joins,
 * leaves and host input change lobbyPlayers and slots, and UpdateBracket re-derives indices,
 * names, counts and readiness from them. ActivateItem validates through CheckReady and fades into
 * CreateLobby.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Abronium;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using FloodedRenderEngine.Drawing;
using AbroniumData;

/// <summary>
/// Shared state is the slots grid (null for empty, a bot, or a human taken from lobbyPlayers) plus
/// each Player's anchor, which holds its (team, slot) coordinates or (-1, -1) when the player is
/// not seated; the input handlers, event handlers and UpdateBracket must keep slots and anchors in
/// step.
/// </summary>
public sealed class LobbyScreen : GameScreen2, IDisposable
{
	#region Другое

	/// <summary>
	/// Текущая сеть.
	/// </summary>
	NetworkSession NetworkSession;

	/// <summary>
	/// Writer используемый для записи данных в сеть.
	/// </summary>
	PacketWriter packetWriter = new PacketWriter();

	/// <summary>
	/// Reader используемый для считывания данных из сети.
	/// </summary>
	PacketReader packetReader = new PacketReader();

	#endregion

	/// <summary>
	/// Taken from GameHost.Config in the constructor; it is read through the integer keys below and
	/// written through SetGameSetting with GameSettingType values.
	/// </summary>
	private GameProgress gameSettings;

	/// <summary>
	/// Keys into gameSettings. TeamModeKey above 0 selects the team grid; SessionModeKey 4 switches
	/// the screen to numbered local slots with the None picture, and SessionModeKey 2 enables
	/// invites.
	/// </summary>
	const int MatchModeKey = 0;
	const int SessionModeKey = 1;
	const int TeamModeKey = 2;
	const int MapSelectionModeKey = 3;
	const int ControllingPlayerKey = 4;
	const int PlayersKey = 5;
	const int MatchesKey = 6;
	const int LobbySetupKey = 7;
	const int JoinInProgressKey = 8;
	const int KnockoutModeKey = 9;

	#region Граф. переменные

	/// <summary>
	/// Slide factor for the whole lobby: 1 is fully off screen and 0 is in place. Draw squares it,
	/// Update lowers it while isOpen and raises it again after a cancel.
	/// </summary>
	private float lobbyAlpha = 1f;
	/// <summary>
	/// Cleared by CancelItem; Update then fades lobbyAlpha back to 1 and exits the screen when it
	/// gets there.
	/// </summary>
	private bool isOpen = true;
	/// <summary>
	/// Pulse factor between 0 and 1 that enlarges the ready overlay in Draw; ready_g_time is the
	/// number of seconds the lineup has been ready.
	/// </summary>
	private float ready_hand_scale = 1f;
	private float ready_g_time;

	/// <summary>
	/// Loaded by load on its worker thread and released in UnloadContent; Draw and DrawSlot read
	/// them without null checks, so they depend on load having finished.
	/// </summary>
	private Texture2D panel;
	private Texture2D background;
	private Texture2D level;
	private Texture2D bracket1;
	private Texture2D player;
	private Texture2D None;
	private Texture2D emptySlot;
	private Texture2D bracket;
	private Texture2D ready;
	private Texture2D slot;

	#endregion

	/// <summary>
	/// Result of the last CheckReady call: false means the lineup passes every check. It drives the
	/// ready pulse, the fully opaque start prompt and whether ActivateItem continues.
	/// </summary>
	private bool notReady;
	private bool WindowActivation;

	/// <summary>
	/// Host cursor into slots as [selectedTeam][selectedSlot]; HandleInput moves it and DrawSlot
	/// draws brackets and full alpha on that slot.
	/// </summary>
	private int selectedTeam;
	private int selectedSlot;
	/// <summary>
	/// PlayerIndex of the controlling player when the screen was built; OnGamerJoined seats the
	/// local gamer on that controller in the first bot slot.
	/// </summary>
	private int isLoadedPlayerIndex;

	/// <summary>
	/// Jagged grid [team][slot], 8×2 in team mode or 1×16 otherwise. A null entry is an empty seat.
	/// </summary>
	private Player[][] slots;
	/// <summary>
	/// One palette per team row; UpdateBracket sets IsSelected when the row has any occupant, and
	/// CreateLobby gives selected rows a SortOrder from 1 upward.
	/// </summary>
	private PaletteSlot[] teams;
	/// <summary>
	/// Same shape as slots; VerifyVacantTeam sets an entry to true when that empty or bot slot may
	/// still take a local gamer in session mode 4.
	/// </summary>
	private bool[][] inTeamReady;
	/// <summary>
	/// One entry per gamer that joined the session, in join order; the index into this list also
	/// picks the marker column in DrawSlot.
	/// </summary>
	private List<Player> lobbyPlayers = new List<Player>();

	/// <summary>
	/// Filled in by UpdateBracket for session mode 4: selectCount is how many humans were kept,
	/// maxSlots is the number of occupied slots, teamCount1..3 count selected teams holding 0, 1 or
	/// 2 humans, and curTeamCount holds the human count for each team.
	/// </summary>
	private int selectCount;
	private int maxSlots;
	private int teamCount1;
	private int teamCount2;
	private int teamCount3;
	private int[] curTeamCount;

	/// <summary>
	/// The delegates are stored so that ExitScreen can unsubscribe the same instances that load
	/// subscribed.
	/// </summary>
	private EventHandler<NetworkSessionEndedEventArgs> OnSessionEndedHandler;
	private EventHandler<GamerJoinedEventArgs> OnGamerJoinedHandler;
	private EventHandler<SignedInEventArgs> OnSignedInHandler;

	/// <summary>
	/// Reads settings and session details, fixes the player count, sizes the slot grid, and binds
	/// the event handlers; subscribing to the events is left to load.
	/// </summary>
	public LobbyScreen(NetworkSession networkSession)
	{
		if (networkSession == null)
		{
			throw new ArgumentNullException("networkSession");
		}

		NetworkSession = networkSession;

		gameSettings = GameHost.Config;
		// Read before any settings are written, so it records the controlling player as it stood
		// when the lobby opened.
		isLoadedPlayerIndex = gameSettings[ControllingPlayerKey].SettingValue;

		//инициализация настроек
		if (!gameSettings.ContainsKey(LobbySetupKey))
		{
			gameSettings.SetGameSetting(GameSettingType.Matches, 3);
			gameSettings.SetGameSetting(GameSettingType.MapSelectionMode, 0);
			gameSettings.SetGameSetting(GameSettingType.AutoRearangeGroups, 0);
		}

		// Each team holds two slots, so team mode N from 2 to 8 fixes the player count at 2N (team
		// mode 3 gives 6). Any other value keeps the stored count, defaulting to 4 and raising
		// values below 2 up to 2.
		switch (gameSettings[TeamModeKey].SettingValue)
		{
			case 2:
				gameSettings.SetGameSetting(GameSettingType.Players, 4);

				break;

			case 3:
				gameSettings.SetGameSetting(GameSettingType.Players, 6);

				break;

			case 4:
				gameSettings.SetGameSetting(GameSettingType.Players, 8);

				break;

			case 5:
				gameSettings.SetGameSetting(GameSettingType.Players, 10);

				break;

			case 6:
				gameSettings.SetGameSetting(GameSettingType.Players, 12);

				break;

			case 7:
				gameSettings.SetGameSetting(GameSettingType.Players, 14);

				break;

			case 8:
				gameSettings.SetGameSetting(GameSettingType.Players, 16);

				break;

			default:
				if (!gameSettings.ContainsKey(PlayersKey))
				{
					gameSettings.SetGameSetting(GameSettingType.Players, 4);
				}
				else if (gameSettings[PlayersKey].SettingValue < 2)
				{
					gameSettings.SetGameSetting(GameSettingType.Players, 2);
				}

				break;
		}


		// On the host, MaxGamers is raised first when private slots exist so that
		// PrivateGamerSlots = players − 1 fits inside it; it is then set to the player count, with
		// a minimum of 1. With 6 players: MaxGamers ≥ 6, private slots 5, then MaxGamers 6.
		if (networkSession.IsHost)
		{
			networkSession.AllowJoinInProgress = true;

			if (networkSession.PrivateGamerSlots > 0)
			{
				if (networkSession.MaxGamers < gameSettings[PlayersKey].SettingValue)
				{
					networkSession.MaxGamers = gameSettings[PlayersKey].SettingValue;
				}

				networkSession.PrivateGamerSlots = gameSettings[PlayersKey].SettingValue - 1;
			}

			if (gameSettings[PlayersKey].SettingValue > 0)
			{
				networkSession.MaxGamers = gameSettings[PlayersKey].SettingValue;
			}
			else
			{
				networkSession.MaxGamers = 1;
			}
		}
		else
		{
			// A client takes the host's modes from the session properties: index 0 is team mode, 1
			// tournament, 2 game mode and 4 knockout. CreateLobby reads indices 4 to 6, and Update
			// watches index 3.
			NetworkSessionProperties properties = networkSession.SessionProperties;

			gameSettings.SetGameSetting(GameSettingType.TeamMode, properties[0].Value);
			gameSettings.SetGameSetting(GameSettingType.GameMode, properties[2].Value);
			gameSettings.SetGameSetting(GameSettingType.TournamentMode, properties[1].Value);
			gameSettings.SetGameSetting(GameSettingType.KnockoutMode, properties[4].Value);
		}

		if (!gameSettings.ContainsKey(JoinInProgressKey))
			gameSettings.SetGameSetting(GameSettingType.JoinInProgress, 1);

		if (!gameSettings.ContainsKey(KnockoutModeKey))
			gameSettings.SetGameSetting(GameSettingType.KnockoutMode, 0);

		// Both layouts give 16 seats. Team mode has eight rows of two, each row with its own
		// palette 0–7; otherwise there is one row of sixteen sharing palette 0.
		if (gameSettings[TeamModeKey].SettingValue > 0)
		{
			inTeamReady = new bool[8][];
			inTeamReady[0] = new bool[2];
			inTeamReady[1] = new bool[2];
			inTeamReady[2] = new bool[2];
			inTeamReady[3] = new bool[2];
			inTeamReady[4] = new bool[2];
			inTeamReady[5] = new bool[2];
			inTeamReady[6] = new bool[2];
			inTeamReady[7] = new bool[2];

			slots = new Player[8][];
			slots[0] = new Player[2];
			slots[1] = new Player[2];
			slots[2] = new Player[2];
			slots[3] = new Player[2];
			slots[4] = new Player[2];
			slots[5] = new Player[2];
			slots[6] = new Player[2];
			slots[7] = new Player[2];

			teams = new PaletteSlot[8];

			teams[0] = new PaletteSlot(0, false);
			teams[1] = new PaletteSlot(1, false);
			teams[2] = new PaletteSlot(2, false);
			teams[3] = new PaletteSlot(3, false);
			teams[4] = new PaletteSlot(4, false);
			teams[5] = new PaletteSlot(5, false);
			teams[6] = new PaletteSlot(6, false);
			teams[7] = new PaletteSlot(7, false);

		}
		else
		{
			inTeamReady = new bool[1][];

			inTeamReady[0] = new bool[16];

			slots = new Player[1][];

			slots[0] = new Player[16];

			teams = new PaletteSlot[1];

			teams[0] = new PaletteSlot(0, false);
		}



		// The screen's single menu entry is index 0, which HandleInput activates with A or Enter.
		GetMenuEntries().Add(new TextureSet(string.Empty));

		// These durations also pace lobbyAlpha in Update: 1.5 s to slide in and 1.0 s to slide out
		// after a cancel.
		SetTransitionOffTime(TimeSpan.FromSeconds(1.5));

		SetTransitionOnTime(TimeSpan.FromSeconds(1.0));

		OnGamerJoinedHandler = OnGamerJoined;
		OnSessionEndedHandler = OnSessionEnded;
		OnSignedInHandler = OnSignedIn;
	}

	/// <summary>
	/// Loading runs on a new thread. Textures, the initial bot fill, the event subscriptions, the
	/// first UpdateBracket and base.LoadContent all happen on that thread, in that order.
	/// </summary>
	public override void LoadContent()
	{
		new Thread(load).Start();
	}

	public override void UnloadContent()
	{
		panel = null;
		background = null;
		level = null;
		bracket1 = null;
		player = null;
		None = null;
		emptySlot = null;
		bracket = null;
		ready = null;
		slot = null;

		base.UnloadContent();
	}

	/// <summary>
	/// Each frame this pumps the session, watches session property 3, advances the slide, animates
	/// the ready pulse, and exits once the session is gone.
	/// </summary>
	public override void Update(float lastFrameDuration, bool windowActivation, bool hasFocus)
	{
		WindowActivation = windowActivation ? true : hasFocus;

		if (NetworkSession != null && !NetworkSession.IsDisposed)
		{
			// A NetworkException here disposes the session and sets it to null; the null check
			// further down then exits the screen.
			try
			{
				NetworkSession.Update();
			}
			catch (NetworkException NetworkEx)
			{
				System.Console.WriteLine("Update: " + NetworkEx);

				if (NetworkSession != null && !NetworkSession.IsDisposed)
				{
					NetworkSession.Dispose();
					NetworkSession = null;
				}
			}
		}

		if (!IsExiting() && NetworkSession != null)
		{
			// A nonzero value in session property 3 starts the fade into CreateLobby. It is
			// checked every frame while the screen is not exiting and a session exists.
			if (NetworkSession.SessionProperties[3] != 0)
			{
				FadeTransition.Show(GetScreenManager(), CreateLobby, true, true);
			}
		}

		if (isOpen)
		{
			// The step treats lastFrameDuration as seconds. At 0.016 s and a 1500 ms off time the
			// step is 0.016·1000/1500 ≈ 0.0107, so going from 1 to 0 takes about 94 frames.
			if (lobbyAlpha > 0)
				lobbyAlpha -= lastFrameDuration * 1000f / (float)GetTransitionOffTime().TotalMilliseconds;
			else
				lobbyAlpha = 0;
		}
		else
		{
			if (lobbyAlpha < 1f)
				lobbyAlpha += lastFrameDuration * 1000f / (float)GetTransitionOnTime().TotalMilliseconds;
			else
			{
				// The fade back has finished: exit, drop every slot reference and dispose the
				// session so nothing outlives the screen.
				if (!IsExiting())
				{
					ExitScreen();

					for (int i = 0; i < slots.Length; i++)
						for (int j = 0; j < slots[i].Length; j++)
							slots[i][j] = null;

					if (NetworkSession != null && !NetworkSession.IsDisposed)
					{
						NetworkSession.Dispose();
						NetworkSession = null;
					}
				}
			}
		}

		// The scale is 0.5 + 0.5·sin(t/0.3), which stays within 0 to 1 with a period of about 1.88
		// s. At t = 0 it is 0.5, and at t ≈ 0.471 it peaks at 1.
		if (notReady == false)
		{
			ready_hand_scale = 1f;

			ready_g_time += lastFrameDuration;

			ready_hand_scale *= (0.5f + 0.5f * (float)Math.Sin(ready_g_time / 0.3f));
		}
		else
		{
			ready_g_time = 0;

			ready_hand_scale = 0;
		}

		if (NetworkSession == null && !IsExiting())
		{
			ExitScreen();
		}

		base.Update(lastFrameDuration, windowActivation, hasFocus);
	}

	/// <summary>
	/// Берёт ввод с джойстика/клавиатуры\мыши и применяет его к экрану.
	/// </summary>
	/// <param name="controllerManager">Менеджер управления.</param>
	public override void HandleInput(InputState controllerManager)
	{
		// Any pad may open sign-in; only the controlling player's pad and the keyboard drive the
		// lobby itself.
		if (controllerManager == null)
		{
			throw new ArgumentNullException("controllerManager");
		}

		// A connected pad whose player is not signed in opens the sign-in guide (four panes, local
		// profiles allowed) on A, B, X or Y. A successful sign-in raises SignedIn, and OnSignedIn
		// adds that gamer to the session.
		for (int i = 0; i < controllerManager.CurrentGamePad.Length; i++)
		{
			if (controllerManager.CurrentGamePad[i].IsConnected)
			{
				PlayerIndex playerIndex = (PlayerIndex)i;

				if (Gamer.SignedInGamers[playerIndex] == null)
				{
					if (controllerManager.CurrentGamePad[i].IsButtonDown(Buttons.A) ||
						controllerManager.CurrentGamePad[i].IsButtonDown(Buttons.B) ||
						controllerManager.CurrentGamePad[i].IsButtonDown(Buttons.X) ||
						controllerManager.CurrentGamePad[i].IsButtonDown(Buttons.Y))
					{
						Guide.ShowSignIn(4, false);
					}
				}
			}
		}

		// Everything below needs a live session that has at least one local gamer.
		if (NetworkSession != null && !NetworkSession.IsDisposed && NetworkSession.LocalGamers.Count > 0)
		{
			// The pad state is read fresh for the controlling player, and ResetRepeat feeds it to
			// the repeat checks that the stick and d-pad tests use.
			PlayerIndex playerIndex = (PlayerIndex)gameSettings[ControllingPlayerKey].SettingValue;


			Player ourGamer = slots[selectedTeam][selectedSlot];

			InputState2 input = new InputState2(null, GamePad.GetState(playerIndex), Keyboard.GetState());

			controllerManager.ResetRepeat(playerIndex, input);

			if (NetworkSession.IsHost)
			{
				//выбор группы для игрока
				if (input.Move.Y > 0.4f && controllerManager.CheckUpRepeat(playerIndex, input))
				{
					if (selectedSlot > 0)
					{
						selectedSlot--;
					}
					else if (selectedTeam > 0)
					{
						selectedTeam--;
						selectedSlot = slots[selectedTeam].Length - 1;
					}
				}
				else if (input.Move.Y < -0.4f && controllerManager.CheckDownRepeat(playerIndex, input))
				{
					if (slots[selectedTeam].Length > selectedSlot + 1)
					{
						selectedSlot++;
					}
					else if (selectedTeam + 1 < slots.Length)
					{
						selectedTeam++;
						selectedSlot = 0;
					}
				}

				// Right on a human hands the slot to an earlier unseated lobby player, or to a new
				// bot if there is none. Right on a bot empties the slot, except at (0,0). A bot's
				// index is its slot number in free mode and its team number in team mode.
				if (controllerManager.CheckRightRepeat(playerIndex, input))
				{
					int index = selectedSlot;

					if (gameSettings[TeamModeKey].SettingValue > 0)
						index = selectedTeam;

					if (ourGamer != null)
					{
						if (ourGamer.IsComputer() == false)
						{
							int currentLobbyInSession = lobbyPlayers.IndexOf(ourGamer);

							int nextLobbyInSession = -1;

							// The search scans down from the highest index for an unseated player
							// before the current one. At i = Count the first test fails, and the
							// && skips the index that is out of range. With A, B, C where B is
							// unseated and C is current (2), B (1) is chosen.
							if (gameSettings[SessionModeKey].SettingValue != 4)
							{
								for (int i = lobbyPlayers.Count; i >= 0; i--)
								{
									if (currentLobbyInSession > i && lobbyPlayers[i].anchor == new Vector2(-1, -1))
									{
										nextLobbyInSession = i;

										break;
									}
								}
							}

							if (nextLobbyInSession == -1)
							{
								// With no candidate, the current human becomes unseated and a
								// fresh bot takes the slot.
								ourGamer.anchor = new Vector2(-1, -1);

								slots[selectedTeam][selectedSlot] = GenerateBot(index, new Vector2(-1, -1));
							}
							else
							{
								// Swap: the candidate inherits the current player's anchor, the
								// current player becomes unseated, and the slot now holds the
								// candidate.
								lobbyPlayers[nextLobbyInSession].anchor = lobbyPlayers[currentLobbyInSession].anchor;

								lobbyPlayers[currentLobbyInSession].anchor = new Vector2(-1, -1);

								slots[selectedTeam][selectedSlot] = lobbyPlayers[nextLobbyInSession];
							}
						}
						else if (ourGamer.IsComputer() == true)
						{
							// Slot (0,0) is excluded, so the grid keeps at least its first
							// occupant; DrawSlot dims the empty marker there to match.
							if (selectedSlot != 0 || selectedTeam != 0)
							{
								ourGamer = null;

								slots[selectedTeam][selectedSlot] = ourGamer;
							}
						}
					}

					UpdateBracket();
				}
				else if (controllerManager.CheckLeftRepeat(playerIndex, input))
				{
					int index = selectedSlot;

					if (gameSettings[TeamModeKey].SettingValue > 0)
						index = selectedTeam;

					if (ourGamer == null)
					{
						ourGamer = GenerateBot(index, new Vector2(-1, -1));

						slots[selectedTeam][selectedSlot] = ourGamer;
					}
					else if (ourGamer.IsComputer() == true)
					{
						// In session mode 4 a bot slot that VerifyVacantTeam marked free becomes a
						// local placeholder: a non-computer Player with an empty name and the None
						// picture, which UpdateBracket later names with a number. Otherwise, if
						// fewer than four gamers are in the lobby, sign-in is offered.
						if (gameSettings[SessionModeKey].SettingValue == 4)
						{
							if (inTeamReady[selectedTeam][selectedSlot])
							{
								Player bot = new Player(index, string.Empty, false);

								bot.anchor = new Vector2(selectedTeam, selectedSlot);

								bot.texture = None;

								slots[selectedTeam][selectedSlot] = bot;
							}
							else if (lobbyPlayers.Count < 4)
							{
								Guide.ShowSignIn(4, false);
							}
						}
						else
						{
							// Outside mode 4 the first unseated lobby player takes the bot's
							// place. GetLastReadyGamer may open sign-in when there is none.
							int lastReady = GetLastReadyGamer(-1);

							if (lastReady != -1)
							{
								lobbyPlayers[lastReady].anchor = new Vector2(selectedTeam, selectedSlot);

								slots[selectedTeam][selectedSlot] = lobbyPlayers[lastReady];
							}
						}
					}
					else if (ourGamer.IsComputer() == false)
					{
						// Humans in mode 4 are local placeholders and are not rotated.
						if (gameSettings[SessionModeKey].SettingValue == 4)
							return;

						// Rotate forward: the next unseated player after the current one takes
						// this anchor, and the current player is released to (-1, -1).
						int inSessionOurGamer = lobbyPlayers.IndexOf(ourGamer);

						int lastReady = GetLastReadyGamer(lobbyPlayers.IndexOf(ourGamer));

						if (lastReady != -1)
						{
							lobbyPlayers[lastReady].anchor = lobbyPlayers[inSessionOurGamer].anchor;

							lobbyPlayers[inSessionOurGamer].anchor = new Vector2(-1, -1);

							slots[selectedTeam][selectedSlot] = lobbyPlayers[lastReady];
						}
					}

					UpdateBracket();
				}

				// Y (host only) opens the settings screen, and A or Enter plays the start cue and
				// runs the readiness check through ActivateItem.
				if (controllerManager.IsNewKeyPress(Keys.Y, playerIndex) || controllerManager.IsNewButtonPress(Buttons.Y, playerIndex))
				{
					SettingsScreen confirmation = new SettingsScreen(StringDecoder.GetString(279180576));
					GetScreenManager().AddScreen(confirmation);
				}

				if (controllerManager.IsNewButtonPress(Buttons.A, playerIndex) || controllerManager.IsNewKeyPress(Keys.Enter, playerIndex))
				{
					SoundManager.PlayCue2(EventCategory.UI_menu, "menu_button_start");
					ActivateItem(0);
				}
			}

			// Any local gamer, not only the controlling one, can open the invite guide with X, but
			// only in session mode 2.
			foreach (LocalNetworkGamer gamer in NetworkSession.LocalGamers)
			{
				if (controllerManager.IsNewKeyPress(Keys.X, gamer.SignedInGamer.PlayerIndex) ||
					controllerManager.IsNewButtonPress(Buttons.X, gamer.SignedInGamer.PlayerIndex))
				{
					if (gameSettings[SessionModeKey].SettingValue == 2)
					{
						Guide.ShowGameInvite(gamer.SignedInGamer.PlayerIndex, null);
					}
				}
			}

			{
				// In a local session a back press closes at once. Otherwise it shows a message box
				// whose Cancelled event is wired to OnCancel, which starts the closing fade.
				if (controllerManager.IsNewButtonPress(Buttons.Back, playerIndex) ||
					controllerManager.IsNewButtonPress(Buttons.B, playerIndex) ||
					controllerManager.IsNewKeyPress(Keys.Escape, playerIndex))
				{
					if (NetworkSession.SessionType == NetworkSessionType.Local)
					{
						OnCancel(null, EventArgs.Empty);
						return;
					}

					string message = StringDecoder.GetString(279180594);

					MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(StringDecoder.GetString(279180537),
																				  message);

					confirmExitMessageBox.AddCancelled(OnCancel);

					GetScreenManager().AddScreen(confirmExitMessageBox);
				}
			}
		}
	}

	/// <summary>
	/// Event обработчик, который вызывается при отмене.
	/// </summary>
	/// <param name="sender">Экран, который послал вызов этого метода.</param>
	/// <param name="e">Данные для этого метода.</param>
	void OnCancel(object sender, EventArgs e)
	{
		CancelItem();
	}

	/// <summary>
	/// Only flips isOpen; Update then runs the fade back, and when lobbyAlpha reaches 1 it exits,
	/// clears the slots and disposes the session.
	/// </summary>
	protected override void CancelItem()
	{
		isOpen = false;
	}

	/// <summary>
	/// Ищет первого свободного игрока лобби после указанного индекса.
	/// </summary>
	int GetLastReadyGamer(int startIndex)
	{
		int result = -1;

		for (int i = 0; i < lobbyPlayers.Count; i++)
		{
			if (startIndex < i && lobbyPlayers[i].anchor == new Vector2(-1, -1))
			{
				result = i;

				break;
			}
		}

		if (result == -1 && lobbyPlayers.Count < 4)
		{
			Guide.ShowSignIn(4, false);
		}

		return result;
	}

	/// <summary>
	/// Создаёт бота для указанного слота.
	/// </summary>
	Player GenerateBot(int index, Vector2 position)
	{
		Player bot = new Player(index, AiController.GenerateRandomName(), true);

		bot.texture = player;
		bot.anchor = position;

		return bot;
	}

	/// <summary>
	/// Проверяет, готовы ли игроки и возвращает список кодов ошибок.
	/// </summary>
	List<int> CheckReady(bool ApplyValues)
	{
		notReady = false;

		int lastTeam = -1;
		int teams = 0;
		int gamers = 0;
		int gamersInTeams = 0;
		int prevSelectedTeam = -1;
		int prevSelectedSlot = -1;
		List<int> indexEmpty = new List<int>();
		int index = 0;

		for (int i = 0; i < slots.Length; i++)
		{
			for (int j = 0; j < slots[i].Length; j++)
			{
				// lastTeam makes each occupied row count once toward teams, however many of its
				// slots are filled.
				if (slots[i][j] != null && lastTeam != i)
				{
					lastTeam = i;
					teams++;
				}

				if (slots[i][j] != null)
				{
					gamers++;

					if (!slots[i][j].IsComputer())
					{
						gamersInTeams++;
					}
				}

				//имитируем группы, если в группе есть слоты
				if (gameSettings[TeamModeKey].SettingValue > 0 && prevSelectedTeam == i)
				{
					if (slots[i][j] == null && slots[i][prevSelectedSlot] != null ||
						slots[i][j] != null && slots[i][prevSelectedSlot] == null)
					{
						// If row 3 holds a human in slot 0 and nothing in slot 1, ApplyValues puts
						// a bot at anchor (3,1) with index 3. Code 1 and notReady are still set,
						// so ActivateItem reports it and then re-checks.
						if (ApplyValues)
						{
							if (prevSelectedTeam == i && slots[i][j] == null && slots[i][prevSelectedSlot] != null)
							{
								slots[i][j] = GenerateBot(index, new Vector2(i, j));

								gamers++;
							}
							else
							{
								slots[i][prevSelectedSlot] = GenerateBot(index, new Vector2(i, prevSelectedSlot));

								gamers++;
							}

							UpdateBracket();
						}

						if (!indexEmpty.Contains(1))
							indexEmpty.Add(1);

						notReady = true;
					}
				}

				prevSelectedTeam = i;
				prevSelectedSlot = j;
			}

			// index counts rows and becomes the index of any filler bot for that row.
			index++;
		}

		// Team mode needs an even number of occupied teams, at least two (3 teams gives code 2).
		// Free mode applies the same rule to occupied slots (5 players gives code 3).
		if (gameSettings[TeamModeKey].SettingValue > 0)
		{
			if (teams < 2)
			{
				if (!indexEmpty.Contains(4))
					indexEmpty.Add(4);

				notReady = true;
			}
			else if (teams < 1 || teams % 2 != 0)
			{
				if (!indexEmpty.Contains(2))
					indexEmpty.Add(2);

				notReady = true;
			}
		}
		else
		{
			if (gamers < 2)
			{
				if (!indexEmpty.Contains(5))
					indexEmpty.Add(5);

				notReady = true;
			}
			else if (gamers < 1 || gamers % 2 != 0)
			{
				if (!indexEmpty.Contains(3))
					indexEmpty.Add(3);

				notReady = true;
			}
		}

		if (gamersInTeams < 1)
		{
			if (!indexEmpty.Contains(6))
				indexEmpty.Add(6);

			notReady = true;
		}

		// On the host, a session holding more gamers than the Players setting is code 7. When
		// nothing else blocks the start, the session limits are resized to Players in the same
		// order as in the constructor.
		if (NetworkSession.IsHost)
		{
			if (gameSettings[PlayersKey].SettingValue < NetworkSession.AllGamers.Count)
			{
				if (!indexEmpty.Contains(7))
					indexEmpty.Add(7);

				notReady = true;
			}
			else if (!notReady)
			{
				if (NetworkSession.PrivateGamerSlots > 0)
				{
					if (NetworkSession.MaxGamers < gameSettings[PlayersKey].SettingValue)
					{
						NetworkSession.MaxGamers = gameSettings[PlayersKey].SettingValue;
					}

					NetworkSession.PrivateGamerSlots = gameSettings[PlayersKey].SettingValue - 1;
				}

				NetworkSession.MaxGamers = gameSettings[PlayersKey].SettingValue;
			}
		}

		return indexEmpty;
	}

	/// <summary>
	/// Экран выхода.
	/// </summary>
	public override void ExitScreen()
	{
		if (!IsExiting())
		{
			if (NetworkSession != null && !NetworkSession.IsDisposed)
			{
				NetworkSession.GamerJoined -= OnGamerJoinedHandler;
				NetworkSession.GamerLeft -= OnGamerLeft;

				SignedInGamer.SignedIn -= OnSignedInHandler;
				NetworkSession.SessionEnded -= OnSessionEndedHandler;
			}
		}

		base.ExitScreen();
	}

	/// <summary>
	/// Вызывается, когда этот экран должен быть отрисован на экране.
	/// </summary>
	/// <param name="timeLeft">Время игры.</param>
	public override void Draw(float timeLeft)
	{
		// Squaring eases the slide: lobbyAlpha 0.5 gives an offset of 0.25 of the full distance.
		float transitionOffset = (float)Math.Pow(lobbyAlpha, 2);

		int height = background.Height;
		int width = background.Width;

		//Вывод состовов групп и слотов

		Vector2 gamerPosition;

		Vector2 gamerBasePosition = new Vector2(582, 72);

		if (gameSettings[TeamModeKey].SettingValue > 0)
		{
			for (int i = 0; i < slots.Length; i++)
			{
				Rectangle position = new Rectangle();

				// Each team sits 66 px further left and two strip heights lower. With offset 0,
				// row 1 is at x = 516, y = 72 + 2·height. With offset 1, row i is pushed a further
				// 1200 + 1000i px left and 300 + 100(8 − i) px up.
				position.X = (int)(gamerBasePosition.X - (i * 66) - (1200 + (i * 1000)) * transitionOffset);
				position.Y = (int)(gamerBasePosition.Y + (i * height * 2) - (300 + (100 * (8 - i))) * transitionOffset);
				position.Width = width;
				position.Height = height;

				float teamIsPlayed = 0.5f;

				// Unoccupied teams are drawn at half opacity, for both the level marker and the
				// team tint.
				if (teams[i].IsSelected)
					teamIsPlayed = 1f;

				Color color = Color.White * teamIsPlayed;

				gamerPosition = new Vector2(position.X - level.Width, position.Y);

				DrawingManager.DrawOnHudLayer(level, gamerPosition, color, 1);

				DrawingManager.DrawOnHudLayer(bracket1, gamerPosition, teams[i].Tint * teamIsPlayed, 1);

				DrawingManager.DrawOnHudLayer(background, position, color, 1);

				position.Y = position.Y + height;

				DrawingManager.DrawOnHudLayer(background, position, color, 1);

				position.Y = position.Y - height;

				for (int j = 0; j < slots[i].Length; j++)
				{
					bool slotIsOccupied = false;

					// True when the slot is empty; DrawSlot receives it as slotIsEmpty and dims
					// that entry.
					if (slots[i][j] == null)
						slotIsOccupied = true;

					DrawSlot(timeLeft, i, j, slotIsOccupied, new Vector2(position.X, position.Y + j * height + height * 0.5f), GetScreenManager().GetSpriteBatch());
				}
			}
		}
		else
		{
			// Free mode gives every slot its own strip. index runs across all slots, so strips
			// step 32 px left and one height down, and the slide distance grows the same way as in
			// team mode.
			int index = 0;

			for (int i = 0; i < slots.Length; i++)
			{
				for (int j = 0; j < slots[i].Length; j++)
				{
					Rectangle position = new Rectangle();

					position.X = (int)(gamerBasePosition.X - (index * 32) - (1200 + (index * 1000)) * transitionOffset);
					position.Y = (int)(gamerBasePosition.Y + (index * height) - (300 + (100 * (8 - index))) * transitionOffset);
					position.Width = width;
					position.Height = height;

					float slotIsActive = 0.5f;

					if (slots[i][j] != null)
						slotIsActive = 1f;

					Color color = Color.White * slotIsActive;

					DrawingManager.DrawOnHudLayer(background, position, color, 1);

					bool slotIsOccupied = false;

					if (slots[i][j] == null)
						slotIsOccupied = true;

					DrawSlot(timeLeft, i, j, slotIsOccupied, new Vector2(position.X, position.Y + height * 0.5f), GetScreenManager().GetSpriteBatch());

					index++;
				}
			}
		}

		//отрисовка handa, сообщающего о том, что нужно нажать для продолжения
		if (NetworkSession != null && !NetworkSession.IsDisposed)
		{
			// Host-only prompt panel: icon with one label, button with a second label, then the
			// start overlay and label at one third alpha. When the lineup is ready, both are drawn
			// again at full strength, with the overlay pulsing.
			if (NetworkSession.IsHost)
			{
				Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
				Vector2 handPosition = new Vector2(viewport.Width - panel.Width - 67, GetScreenManager().GetGraphicsDevice().Viewport.Height - panel.Height - 60 + (1000 * transitionOffset));

				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						panel,
						handPosition,
						true,
						0,
						Vector2.One,
						Color.White),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);

				handPosition.X = handPosition.X + 27;
				handPosition.Y = handPosition.Y + 20;

				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						GetScreenManager().iconTexture,
						handPosition,
						true,
						0,
						new Vector2(0.4f),
						new Color(255, 255, 255) * GetTransitionAlpha()),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);

				handPosition.X = handPosition.X + 43;
				handPosition.Y = handPosition.Y - 3;

				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						GetScreenManager().GetFont(),
						LocalizedStrings.LocalizedText014(),
						handPosition,
						true,
						0,
						new Vector2(0.5f),
						new Color(0, 0, 0) * GetTransitionAlpha()),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);

				handPosition.X = handPosition.X + 99;
				handPosition.Y = handPosition.Y + 3;

				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						GetScreenManager().buttonTexture,
						handPosition,
						true,
						0,
						new Vector2(0.4f),
						new Color(255, 255, 255) * GetTransitionAlpha()),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);

				handPosition.X = handPosition.X + 43;
				handPosition.Y = handPosition.Y - 3;

				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						GetScreenManager().GetFont(),
						LocalizedStrings.LocalizedText030,
						handPosition,
						true,
						0,
						new Vector2(0.5f),
						new Color(0, 0, 0) * GetTransitionAlpha()),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);

				handPosition.X = handPosition.X + 109;
				handPosition.Y = handPosition.Y + 3;

				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						GetScreenManager().overlayTexture,
						handPosition,
						true,
						0,
						new Vector2(0.4f),
						new Color(255, 255, 255) * (GetTransitionAlpha() / 3)),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);

				if (!notReady)
				{
					// The overlay scale grows by 0.1·s, which is 0.1·s·W extra width; shifting
					// left and up by 0.05·s·W keeps it centred. At s = 1 the scale is 0.5 and the
					// shift is W/20.
					DrawingManager.DrawOnHudLayer(
						new DrawRequest(
							GetScreenManager().overlayTexture,
						handPosition - new Vector2(GetScreenManager().overlayTexture.Width * 0.05f * ready_hand_scale),
						true,
						0,
						new Vector2(0.4f + 0.1f * ready_hand_scale),
						new Color(255, 255, 255)),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);
				}

				handPosition.X = handPosition.X + 43;
				handPosition.Y = handPosition.Y - 3;

				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						GetScreenManager().GetFont(),
						LocalizedStrings.LocalizedText019,
						handPosition,
						true,
						0,
						new Vector2(0.5f),
						new Color(0, 0, 0) * (GetTransitionAlpha() / 3)),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);

				if (!notReady)
				{
					DrawingManager.DrawOnHudLayer(
						new DrawRequest(
							GetScreenManager().GetFont(),
							LocalizedStrings.LocalizedText019,
							handPosition,
							true,
							0,
							new Vector2(0.5f),
						new Color(0, 0, 0)),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);
				}
			}
		}

		if (NetworkSession != null && !NetworkSession.IsDisposed)
		{
			// Session modes 2 and 5 list lobbyPlayers down the right edge; mode 2 also draws the
			// invite hint 220 px right of and 95 px above the prompt panel.
			if (gameSettings[SessionModeKey].SettingValue == 2 || gameSettings[SessionModeKey].SettingValue == 5)
			{
				//сообщение о том, что нужно нажать для приглашения друзей
				if (gameSettings[SessionModeKey].SettingValue == 2)
				{
					Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
					Vector2 invitePosition_Xbox = new Vector2(viewport.Width - panel.Width - 67,
						GetScreenManager().GetGraphicsDevice().Viewport.Height - panel.Height - 60 + (1000 * transitionOffset));

					invitePosition_Xbox.X = invitePosition_Xbox.X + 220;
					invitePosition_Xbox.Y = invitePosition_Xbox.Y - 95;

					DrawingManager.DrawOnHudLayer(
						new DrawRequest(
							GetScreenManager().panelTexture,
							invitePosition_Xbox,
							true,
							0,
							new Vector2(0.4f),
							new Color(255, 255, 255) * GetTransitionAlpha()),
							1,
							DrawingBlendingType.SpriteBatch_AlphaBlend);

					invitePosition_Xbox.X = invitePosition_Xbox.X + 43;
					invitePosition_Xbox.Y = invitePosition_Xbox.Y - 3;

					DrawingManager.DrawOnHudLayer(
						new DrawRequest(
							GetScreenManager().GetFont(),
							LocalizedStrings.LocalizedText023,
							invitePosition_Xbox,
							true,
							0,
							new Vector2(0.5f),
							new Color(0, 0, 0) * GetTransitionAlpha()),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);
				}

				Vector2 position = new Vector2(
					(GetScreenManager().GetGraphicsDevice().Viewport.Width - 250),
					100 - (1000 * transitionOffset));

				foreach (Player item in lobbyPlayers)
				{
					// The picture is scaled to 25×25 px whatever its size (a 64-px-wide picture
					// gets 25/64), and rows are 30 px apart.
					DrawingManager.DrawOnHudLayer(
						new DrawRequest(
							item.texture,
							new Vector2(position.X - 30, position.Y + 5),
							true,
							0,
							new Vector2(25f / item.texture.Width, 25f / item.texture.Height),
							new Color(255, 255, 255) * GetTransitionAlpha()),
							1,
							DrawingBlendingType.SpriteBatch_AlphaBlend);

					DrawingManager.DrawOnHudLayer(
						new DrawRequest(
							GetScreenManager().GetFont(),
							item.name,
							position,
							true,
							0,
							new Vector2(0.5f),
							new Color(255, 255, 255) * GetTransitionAlpha()),
							1,
							DrawingBlendingType.SpriteBatch_AlphaBlend);

					position.Y += 30;
				}
			}
		}
	}

	/// <summary>
	/// Отображает слоты.
	/// </summary>
	public void DrawSlot(float playTime, int TeamIndex, int PlayerIndex, bool slotIsEmpty, Vector2 gamerPosition, SpriteBatch spriteBatch)
	{
		if (spriteBatch == null)
		{
			throw new ArgumentNullException("spriteBatch");
		}

		Player gamer = slots[TeamIndex][PlayerIndex];

		float lobbyFontScale = 0.4f;

		string gamerName = LocalizedStrings.LocalizedText212;

		if (gamer != null)
		{
			gamerName = gamer.name;

			gamerName = string.Format(StringDecoder.GetString(279180422), gamerName);
		}

		float alpha = 1;
		if (slotIsEmpty)
		{
			alpha = 0.4f;
		}

		Color nameColor = new Color(255, 255, 255) * alpha;

		Vector2 backgroundScale = new Vector2(0.8f);

		Vector2 gamerHead = new Vector2(gamerPosition.X + 18, gamerPosition.Y);

		Vector2 size = GetScreenManager().GetFont().MeasureString(gamerName) * lobbyFontScale;

		Vector2 fontPosition = new Vector2(gamerPosition.X + 45, gamerPosition.Y - (int)(size.Y / 2));

		// The head icon depends on the occupant. A bot gets the player picture in black. A human
		// gets their own picture scaled to None's size, or None in black in mode 4 or when there
		// is no picture. An empty slot gets emptySlot, dimmed.
		if (gamer != null && gamer.IsComputer())
		{
			DrawingManager.DrawOnHudLayer(
				new DrawRequest(
					player,
					gamerHead,
					new Vector2(0.5f),
					true,
					true,
					0,
					backgroundScale,
					Color.Black),
					1,
					DrawingBlendingType.SpriteBatch_AlphaBlend);
		}
		else if (gamer != null && !gamer.IsComputer())
		{
			if (gameSettings[SessionModeKey].SettingValue != 4 && gamer.texture != null)
			{
				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						gamer.texture,
						gamerHead,
						new Vector2(0.5f),
						true,
						true,
						0,
						new Vector2((float)None.Width / (float)gamer.texture.Width,
									(float)None.Height / (float)gamer.texture.Height),
						Color.White),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);
			}
			else
			{
				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						None,
						gamerHead,
						new Vector2(0.5f),
						true,
						true,
						0,
						backgroundScale,
						Color.Black),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);
			}
		}
		else
		{
			DrawingManager.DrawOnHudLayer(
				new DrawRequest(
					emptySlot,
					gamerHead,
					new Vector2(0.5f),
					true,
					true,
					0,
					Vector2.One,
					Color.Black * alpha),
				1,
				DrawingBlendingType.SpriteBatch_AlphaBlend);
		}

		//слоты игроков

		if (PlayerIndex == selectedSlot && TeamIndex == selectedTeam)
		{
			// The selected slot is drawn at full alpha even when it is empty.
			alpha = 1;

			nameColor = new Color(255, 255, 255) * alpha;
		}

		gamerHead.X = gamerPosition.X + 365;

		//отрисовка готовности игроков в общем меню
		for (int i = 0; i < 6; i++)
		{
			bool haveMouse = false;

			Color color = nameColor;

			// Marks the marker that matches the occupant. Marker 0 is for an empty slot and marker
			// 1 for a bot. Markers 2–5 each stand for one lobby player; outside mode 4, any whose
			// Controller equals the occupant's is marked, while mode 4 marks only marker 2.
			if ((i == 0 && gamer == null) || //если слот пуст
				(gamer != null && i == 1 && gamer.IsComputer()) || // если слот занят ботом
				(gamer != null && gameSettings[SessionModeKey].SettingValue != 4 && i > 1
				&& i - 2 < lobbyPlayers.Count && !gamer.IsComputer() && gamer.Controller == lobbyPlayers[i - 2].Controller) || // в обычном режиме выделить курсором всех игроков в слоте
				(gameSettings[SessionModeKey].SettingValue == 4 && i == 2 && gamer != null && !gamer.IsComputer())) // в 1 вс 3 выделить в слоте только одного игрока
			{
				haveMouse = true;
			}

			if (i == 0)
			{
				Color outcolor = color;

				// Slot (0,0) cannot be emptied from HandleInput, so its empty marker is drawn
				// faded.
				if (TeamIndex == 0 && PlayerIndex == 0)
				{
					outcolor = Color.White * 0.2f;
				}

				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						emptySlot,
						gamerHead,
						new Vector2(0.5f),
						true,
						true,
						0,
						Vector2.One,
						outcolor),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);
			}
			else if (i == 1)
			{
				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						player,
						gamerHead,
						new Vector2(0.5f),
						true,
						true,
						0,
						backgroundScale,
						color),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);
			}
			else if (gameSettings[SessionModeKey].SettingValue == 4)
			{
				Color outcolor = color;

				// In mode 4 the marker fades unless it is marked or VerifyVacantTeam left this
				// slot open for a local gamer.
				if (!haveMouse && !inTeamReady[TeamIndex][PlayerIndex])
				{
					outcolor = Color.White * 0.2f;
				}

				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						None,
						gamerHead,
						new Vector2(0.5f),
						true,
						true,
						0,
						backgroundScale,
						outcolor * alpha),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);
			}
			else if (i - 2 < lobbyPlayers.Count)
			{
				Color outcolor = color;

				Player playerGamer = lobbyPlayers[i - 2];

				// A lobby player already seated somewhere else is drawn faded, so the unseated
				// players that left and right would pick stand out.
				if (playerGamer.anchor != new Vector2(-1, -1) && haveMouse == false)
				{
					outcolor = Color.White * 0.2f;
				}

				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						playerGamer.texture,
						gamerHead,
						new Vector2(0.5f),
						true,
						true,
						0,
						new Vector2((float)None.Width / (float)playerGamer.texture.Width,
									(float)None.Height / (float)playerGamer.texture.Height) * 0.9f,
						outcolor * alpha),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);
			}
			else
			{
				// Marker columns beyond the number of lobby players show the plain slot texture.
				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						this.slot,
						gamerHead,
						new Vector2(0.5f),
						true,
						true,
						0,
						Vector2.One,
						color),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);
			}

			if (haveMouse)
			{
				DrawingManager.DrawOnHudLayer(
					new DrawRequest(
						this.ready,
						gamerHead,
						new Vector2(0.5f),
						true,
						true,
						0,
						Vector2.One,
						color),
						1,
						DrawingBlendingType.SpriteBatch_AlphaBlend);
			}

			// Mode 4 draws only three markers: empty, bot and local.
			if (gameSettings[SessionModeKey].SettingValue == 4 && i == 2)
				break;

			gamerHead.X = gamerHead.X + 30;
		}

		if (PlayerIndex == selectedSlot && TeamIndex == selectedTeam)
		{
			nameColor = Color.CornflowerBlue;

			// The two brackets use the first 16 px of the bracket texture and sit at 328 and 557
			// px, around the markers that run from 365 to 515 px.
			DrawingManager.DrawOnHudLayer(
				new DrawRequest(
					bracket,
					Vector2.Add(gamerPosition, new Vector2(328, -8)),
					true,
					new Rectangle(0, 0, 16, this.bracket.Height),
					0,
					Vector2.One,
					Vector2.Zero,
					false,
					Color.Black,
					false, false,
					null),
					1,
					DrawingBlendingType.SpriteBatch_AlphaBlend);

			DrawingManager.DrawOnHudLayer(
				new DrawRequest(
					bracket,
					Vector2.Add(gamerPosition, new Vector2(557, -8)),
					true,
					new Rectangle(0, 0, 16, this.bracket.Height),
					0,
					Vector2.One,
					Vector2.Zero,
					false,
					Color.Black,
					true,
					false,
					null),
					1,
					DrawingBlendingType.SpriteBatch_AlphaBlend);
		}

		DrawingManager.DrawOnHudLayer(
			new DrawRequest(
				GetScreenManager().GetFont(),
				gamerName,
				fontPosition,
				true,
				0,
				new Vector2(lobbyFontScale),
				nameColor),
				1,
				DrawingBlendingType.SpriteBatch_AlphaBlend);
	}


	protected override void ActivateItem(int menuEntry)
	{
		// The first pass fills half-filled teams with bots and returns the blocking codes; codes
		// appear in the order the checks found them, and their messages are joined into a single
		// box.
		List<int> indexEmpty = CheckReady(true);
		if (indexEmpty.Count > 0)
		{
			string NotReadyMsg = string.Empty;
			foreach (int i in indexEmpty)
			{
				switch (i)
				{
					case 1:
						NotReadyMsg += LocalizedStrings.LocalizedText053;
						break;

					case 2:
						NotReadyMsg += LocalizedStrings.LocalizedText052;
						break;

					case 3:
						NotReadyMsg += LocalizedStrings.LocalizedText051;
						break;

					case 4:
						NotReadyMsg += LocalizedStrings.LocalizedText056;
						break;

					case 5:
						NotReadyMsg += LocalizedStrings.LocalizedText055;
						break;

					case 6:
						NotReadyMsg += LocalizedStrings.LocalizedText054;
						break;

					case 7:
						NotReadyMsg += LocalizedStrings.LocalizedText060;
						break;

				}
			}

			if (indexEmpty.Count > 0)
			{
				SoundManager.PlayCue2(EventCategory.UI_menu, "menu_button_error");
				MessageBoxScreen fade1 = new MessageBoxScreen(LocalizedStrings.LocalizedText062, NotReadyMsg);

				GetScreenManager().AddScreen(fade1);
			}
		}

		// A failed check runs CheckReady(false) again on the now-filled grid. If the bot fill was
		// the only problem, notReady clears, and the next press goes through.
		if (!notReady)
		{
			FadeTransition.Show(GetScreenManager(), CreateLobby, true, true);
		}
		else
		{
			CheckReady(false);
		}
	}

	/// <summary>
	/// Реагирует на завершение сети.
	/// </summary>
	/// <param name="sender">Сообщающий сеть.</param>
	/// <param name="e">Аргументы сообщения.</param>
	void OnSessionEnded(object sender, NetworkSessionEndedEventArgs e)
	{
		// Exits first so the handlers are unsubscribed while the session still exists, then clears
		// the grid and disposes the session.
		if (!IsExiting())
		{
			ExitScreen();
		}

		for (int i = 0; i < slots.Length; i++)
			for (int j = 0; j < slots[i].Length; j++)
				slots[i][j] = null;

		if (NetworkSession != null && !NetworkSession.IsDisposed)
		{
			NetworkSession.Dispose();
			NetworkSession = null;
		}
	}

	/// <summary>
	/// Реагирует на выход игрока из сети.
	/// </summary>
	/// <param name="sender">Сообщающий сеть.</param>
	/// <param name="e">Аргументы сообщения.</param>
	void OnGamerLeft(object sender, GamerLeftEventArgs e)
	{
		// Matches on Slot, which OnGamerJoined set to the gamer's Id. A removed player can still
		// sit in slots; UpdateBracket then finds no lobby player at that anchor and puts a bot
		// there.
		for (int i = 0; i < lobbyPlayers.Count; i++)
		{
			if (lobbyPlayers[i].Slot == e.Gamer.Id)
			{
				lobbyPlayers.Remove(lobbyPlayers[i]);
			}
		}

		UpdateBracket();
	}

	/// <summary>
	/// Реагирует на присоединение игрока к сети.
	/// </summary>
	/// <param name="sender">Сообщающий сеть.</param>
	/// <param name="e">Аргументы сообщения.</param>
	void OnGamerJoined(object sender, GamerJoinedEventArgs e)
	{
		// Index −1 and computer flag false; IsActive marks a local gamer, and only local gamers
		// get a Controller.
		Player gamer = new Player(-1, e.Gamer.Gamertag, false);

		gamer.IsActive = e.Gamer.IsLocal;

		//если приватный слот
		if (gameSettings[SessionModeKey].SettingValue == 4)
		{
			gamer.texture = None;
		}
		else
		{
			// Any failure to read or decode the profile picture falls back to the None texture;
			// the using block disposes the stream either way.
			try
			{
				using (System.IO.Stream stream = e.Gamer.GetProfile().GetGamerPicture())
				{
					gamer.texture = Texture2D.FromStream(GetScreenManager().GetGraphicsDevice(), stream);

					stream.Close();
				}
			}
			catch
			{
				gamer.texture = None;
			}
		}

		gamer.Slot = e.Gamer.Id;

		if (gamer.IsActive)
		{
			gamer.Controller = ((LocalNetworkGamer)e.Gamer).SignedInGamer.PlayerIndex;
		}

		//сохранение данных о игроке в массиве выбора группы/слота
		lobbyPlayers.Add(gamer);

		// The controlling player's gamer replaces the first bot found in row-major order and takes
		// that position as its anchor; other gamers are only added to lobbyPlayers and left
		// unseated.
		if (e.Gamer.IsLocal && (int)((LocalNetworkGamer)e.Gamer).SignedInGamer.PlayerIndex == isLoadedPlayerIndex)
		{
			bool fieldEmpty = false;

			for (int i = 0; i < slots.Length; i++)
			{
				if (fieldEmpty)
					break;

				for (int j = 0; j < slots[i].Length; j++)
				{
					if(slots[i][j] != null)
					{
						if (slots[i][j].IsComputer())
						{
							gamer.anchor = new Vector2(i, j);

							slots[i][j] = gamer;

							fieldEmpty = true;

							break;
						}
					}
				}
			}

			if (fieldEmpty)
			{
				UpdateBracket();

				return;
			}
		}
		else
		{
			UpdateBracket();
		}
	}

	void OnSignedIn(object sender, SignedInEventArgs e)
	{
		try
		{
			// Updates before and after AddLocalGamer let the session process pending work and then
			// raise GamerJoined for the new gamer. Any exception, including the one raised when
			// NetworkSession is null, is swallowed.
			NetworkSession.Update();

			NetworkSession.AddLocalGamer(e.Gamer);

			NetworkSession.Update();
		}
		catch
		{

		}
	}

	/// <summary>
	/// Recomputes inTeamReady from UpdateBracket's counters, so it must run after UpdateBracket has
	/// allocated curTeamCount. Outside session mode 4 every entry stays false. Inside it, an empty
	/// or bot slot is marked with the same acceptance tests UpdateBracket applies, without changing
	/// any counts.
	/// </summary>
	void VerifyVacantTeam()
	{
		int i, j;

		for (i = 0; i < slots.Length; i++)
		{
			for (j = 0; j < slots[i].Length; j++)
			{
				inTeamReady[i][j] = false;
			}
		}

		for (i = 0; i < slots.Length; i++)
		{
			for (j = 0; j < slots[i].Length; j++)
			{
				Player gamerBot = slots[i][j];

				if (gamerBot == null || gamerBot.IsComputer())
				{
					if (gameSettings[SessionModeKey].SettingValue == 4)
					{
						if (gameSettings[TeamModeKey].SettingValue == 0)
						{
							if (gameSettings[MatchModeKey].SettingValue == 2)
							{
								// Free mode with match mode 2 allows signedIn·maxSlots/4 humans in
								// integer arithmetic: 2 signed in and 8 occupied slots give 4.
								// Match mode 1 allows one per signed-in gamer, or any number when
								// four or more are signed in; other match modes leave the slot
								// false.
								if (selectCount < Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count * maxSlots / 4)
								{
									inTeamReady[i][j] = true;
								}
								else
								{
									inTeamReady[i][j] = false;
								}
							}
							else if (gameSettings[MatchModeKey].SettingValue == 1)
							{
								if (selectCount < Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count ||
									Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count >= 4)
								{
									inTeamReady[i][j] = true;
								}
								else
								{
									inTeamReady[i][j] = false;
								}
							}
						}
						else
						{
							teamCount1 = 0;
							teamCount2 = 0;
							teamCount3 = 0;

							for (int k = 0; k < curTeamCount.Length; k++)
							{
								if (teams[k].IsSelected)
								{
									if (curTeamCount[k] == 0)
									{
										teamCount1++;
									}
									else if (curTeamCount[k] == 1)
									{
										teamCount2++;
									}
									else if (curTeamCount[k] == 2)
									{
										teamCount3++;
									}
								}
							}

							// A signed-in count outside 1–4 matches no case and leaves the slot
							// false. TeamMode here holds the count of occupied teams that
							// UpdateBracket wrote, so TeamMode/2 is half of them; with 4 teams, 3
							// empty teams (more than 2) allow a slot in match mode 2.
							switch (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count)
							{
								case 4:
									inTeamReady[i][j] = true;

									break;

								case 3:
									if ((teamCount3 == 0 && curTeamCount[i] < 2) || (teamCount3 > 0 && curTeamCount[i] < 1))
									{
										inTeamReady[i][j] = true;
									}
									else if (curTeamCount[i] < 2 && gameSettings[MatchModeKey].SettingValue == 2 &&
													 teamCount2 + teamCount1 > teamCount3)
									{
										inTeamReady[i][j] = true;
									}
									else
									{
										inTeamReady[i][j] = false;
									}

									break;

								case 2:
									if (teamCount3 == 0 && curTeamCount[i] < 1)
										inTeamReady[i][j] = true;
									else if (teamCount3 == 0 && teamCount2 < 2 && curTeamCount[i] < 2)
										inTeamReady[i][j] = true;
									else if (curTeamCount[i] < 2 && gameSettings[MatchModeKey].SettingValue == 2)
									{
										if (teamCount1 > gameSettings[TeamModeKey].SettingValue / 2
											|| (teamCount1 == gameSettings[TeamModeKey].SettingValue / 2 && curTeamCount[i] > 0)
											)
											inTeamReady[i][j] = true;
										else
											inTeamReady[i][j] = false;
									}
									else
										inTeamReady[i][j] = false;

									break;

								case 1:
									if (selectCount < 1)
										inTeamReady[i][j] = true;
									else if (curTeamCount[i] < 1 && gameSettings[MatchModeKey].SettingValue == 2
										&& teamCount1 > gameSettings[TeamModeKey].SettingValue / 2)
										inTeamReady[i][j] = true;
									else
										inTeamReady[i][j] = false;

									break;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Используется на сервере для обновления скобок при входе-выходе игрока.
	/// </summary>
	void UpdateBracket()
	{
		//Если мы находимся на сервере
		if (NetworkSession.IsHost)
		{
			selectCount = 0;
			// A fresh zeroed array each call; VerifyVacantTeam reads it later, after this pass has
			// filled it.
			curTeamCount = new int[slots.Length];

			int NetworkGamersIndex = 0;
			int Y = 0;

			int i, j;

			for (i = 0; i < teams.Length; i++)
			{
				teams[i].IsSelected = false;
			}

			for (i = 0; i < slots.Length; i++)
			{
				for (j = 0; j < slots[i].Length; j++)
				{
					if (slots[i][j] != null)
					{
						teams[i].IsSelected = true;
					}
				}
			}

			maxSlots = 0;

			for (i = 0; i < slots.Length; i++)
			{
				for (j = 0; j < slots[i].Length; j++)
				{
					if (slots[i][j] != null)
					{
						maxSlots++;
					}
				}
			}

			int gamerCount = 0;

			//заполняем слоты
			for (int x = 0; x < slots.Length; x++)
			{
				for (int y = 0; y < slots[x].Length; y++)
				{
					Player isBot = slots[x][y];

					// Team mode gives every occupant its team's palette. In free mode, an occupant
					// whose index is below 1 takes Y, the running slot number, which counts empty
					// slots too: the sixth slot gives 5.
					if (isBot != null && gameSettings[TeamModeKey].SettingValue != 0)
					{
						isBot.SetIndex(teams[x].GetPaletteIndex());
					}
					else if (isBot != null && isBot.GetIndex() < 1)
					{
						isBot.SetIndex(Y);
					}

					if (isBot != null && !isBot.IsComputer())
					{
						if (gameSettings[SessionModeKey].SettingValue == 4)
						{
							if (gameSettings[TeamModeKey].SettingValue == 0)
							{
								if (gameSettings[MatchModeKey].SettingValue == 2)
								{
									// Humans beyond the allowance become bots that keep the same
									// index and anchor. With 1 signed-in gamer and 4 occupied
									// slots the allowance is 1·4/4 = 1, so a second human is
									// replaced.
									if (selectCount < Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count * maxSlots / 4)
									{
										selectCount++;
									}
									else
									{
										isBot = GenerateBot(isBot.GetIndex(), isBot.anchor);

										slots[x][y] = isBot;
									}
								}
								else if (gameSettings[MatchModeKey].SettingValue == 1)
								{
									if (selectCount < Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count ||
										Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count >= 4)
									{
										selectCount++;
									}
									else
									{
										isBot = GenerateBot(isBot.GetIndex(), isBot.anchor);

										slots[x][y] = isBot;
									}
								}
							}
							else
							{
								// The team counts are rebuilt before each human, using
								// curTeamCount as filled so far, so earlier rows in row-major
								// order are accepted first.
								teamCount1 = 0;
								teamCount2 = 0;
								teamCount3 = 0;

								for (i = 0; i < curTeamCount.Length; i++)
								{
									if (teams[i].IsSelected)
									{
										if (curTeamCount[i] == 0)
										{
											teamCount1++;
										}
										else if (curTeamCount[i] == 1)
										{
											teamCount2++;
										}
										else if (curTeamCount[i] == 2)
										{
											teamCount3++;
										}
									}
								}

								// Same tests as VerifyVacantTeam, but acceptance raises
								// curTeamCount (except with four signed in, where only selectCount
								// grows). With two signed in and match mode 1, two humans in team
								// 0 are both accepted; a third in team 1 then meets teamCount3 = 1
								// and becomes a bot.
								switch (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count)
								{
									case 4:
										selectCount++;

										break;

									case 3:
										if ((teamCount3 == 0 && curTeamCount[x] < 2) || (teamCount3 > 0 && curTeamCount[x] < 1))
										{
											curTeamCount[x]++;
											selectCount++;
										}
										else if (curTeamCount[x] < 2 && gameSettings[MatchModeKey].SettingValue == 2 &&
														 teamCount2 + teamCount1 > teamCount3)
										{
											curTeamCount[x]++;
											selectCount++;
										}
										else
										{
											isBot = GenerateBot(isBot.GetIndex(), isBot.anchor);

											slots[x][y] = isBot;
										}

										break;

									case 2:
										//двое игроков разных групп
										if (teamCount3 == 0 && curTeamCount[x] < 1)
										{
											curTeamCount[x]++;
											selectCount++;
										}
										else if (teamCount3 == 0 && teamCount2 < 2 && curTeamCount[x] < 2)
										{
											curTeamCount[x]++;
											selectCount++;
										}
										else if (curTeamCount[x] < 2 && gameSettings[MatchModeKey].SettingValue == 2)
										{
											if (teamCount1 > gameSettings[TeamModeKey].SettingValue / 2
												|| (teamCount1 == gameSettings[TeamModeKey].SettingValue / 2
												&& curTeamCount[x] > 0))
											{
												curTeamCount[x]++;
												selectCount++;
											}
											else
											{
												isBot = GenerateBot(isBot.GetIndex(), isBot.anchor);

												slots[x][y] = isBot;
											}
										}
										else
										{
											isBot = GenerateBot(isBot.GetIndex(), isBot.anchor);

											slots[x][y] = isBot;
										}
										break;

									case 1:
										if (selectCount < 1)
										{
											curTeamCount[x]++;
											selectCount++;
										}
										else if (curTeamCount[x] < 1 && gameSettings[MatchModeKey].SettingValue == 2 &&
											teamCount1 > gameSettings[TeamModeKey].SettingValue / 2)
										{
											selectCount++;
											curTeamCount[x]++;
										}
										else
										{
											isBot = GenerateBot(isBot.GetIndex(), isBot.anchor);

											slots[x][y] = isBot;
										}
										break;
								}
							}
						}
						else //в иных случаях...
						{
							// Outside mode 4 a human stays only while some lobby player's anchor
							// still points at this cell; the lobby player is put back and its
							// index reapplied, and a cell with no matching lobby player gets a
							// bot.
							Player lobbyPlayer = null;

							for (i = 0; i < lobbyPlayers.Count; i++)
							{
								if (lobbyPlayers[i].anchor == new Vector2(x, y))
								{
									lobbyPlayer = lobbyPlayers[i];

									break;
								}
							}

							if (lobbyPlayer == null)//если такого игрока ещё нету в сессии
							{
								isBot = GenerateBot(isBot.GetIndex(), isBot.anchor);

								slots[x][y] = isBot;
							}
							else//если такой игрок уже есть
							{
								slots[x][y] = lobbyPlayer;

								lobbyPlayer.anchor = new Vector2(x, y);

								if (slots[x][y] != null && gameSettings[TeamModeKey].SettingValue != 0)
								{
									slots[x][y].SetIndex(teams[x].GetPaletteIndex());
								}
								else if (slots[x][y] != null)
								{
									slots[x][y].SetIndex(Y);
								}
							}
						}
					}


					//модификация bot или GamerTag
					if (isBot != null)
					{
						// In mode 4 every occupant is renamed to a localized label plus its
						// 1-based slot number (the third slot gets 3). In other modes only empty
						// names are filled: bots with a random name, humans with a gamertag from
						// the session.
						if (isBot.name == string.Empty || gameSettings[SessionModeKey].SettingValue == 4)
						{
							if (gameSettings[SessionModeKey].SettingValue == 4)
							{
								if (isBot.IsComputer())
									isBot.name = LocalizedStrings.LocalizedText038 + " " + (Y + 1);
								else
									isBot.name = LocalizedStrings.LocalizedText040 + " " + (Y + 1);
							}
							else
							{
								if (isBot.IsComputer())
									isBot.name = AiController.GenerateRandomName();
								else
									isBot.name = NetworkSession.AllGamers[NetworkGamersIndex].Gamertag;
							}
						}
					}

					Y++;

					if (isBot != null)
					{
						gamerCount++;
					}
				}
			}

			// TeamMode is overwritten with the number of occupied teams; the vacancy tests above
			// and later calls read this value.
			if (gameSettings[TeamModeKey].SettingValue > 0)
			{
				int maxGroups = 0;
				for (i = 0; i < teams.Length; i++)
				{
					if (teams[i].IsSelected)
					{
						maxGroups++;
					}
				}

				gameSettings.SetGameSetting(GameSettingType.TeamMode, maxGroups);
			}

			// Players becomes the number of occupied slots; CheckReady compares it with the
			// session's gamer count and uses it to size the session.
			gameSettings.SetGameSetting(GameSettingType.Players, gamerCount);

			CheckReady(false);

			VerifyVacantTeam();
		}
	}

	/// <summary>
	/// Fade callback. The host turns the grid into Team and PlayerProfile objects, resizes the
	/// session to them and publishes the round settings; a client only reads those settings. Both
	/// then open LobbyScreen3 with the session, the profiles and the teams.
	/// </summary>
	void CreateLobby(object sender, EventArgs e)
	{
		gameSettings.SetPlayerIndex(0);

		List<PlayerProfile> players = new List<PlayerProfile>();

		Teams teams = new Teams();

		int slot;

		//заполнение настроек сессии под server->client
		//ниже описана генерация gamesessions в случае, когда игроки готовы и их состав разбит по группам
		if (NetworkSession.IsHost)
		{
			// Selected teams get consecutive numbers from 1 in row order, stored as SortOrder so
			// each profile can find its Team.
			slot = 0;

			for (int i = 0; i < this.teams.Length; i++)
			{
				if (this.teams[i].IsSelected)
				{
					teams.Add(new Team(slot + 1, this.teams[i].Tint));
					this.teams[i].SortOrder = slot + 1;
					slot++;
				}
			}

			int id = 0;

			for (int i = 0; i < this.slots.Length; i++)
			{
				for (int j = 0; j < this.slots[i].Length; j++)
				{
					if (this.slots[i][j] != null)
					{
						PlayerProfile player = new PlayerProfile();

						player.Order = gameSettings.GetPlayerIndex();
						// IsActive is true for bots. A bot whose label contains either mode-4 slot
						// label gets a random name instead.
						player.IsActive = this.slots[i][j].IsComputer();
						player.Label(this.slots[i][j].name);
						player.Texture = this.slots[i][j].texture;

						if (player.IsActive)
						{
							if (player.Label().ToLower().Contains(LocalizedStrings.LocalizedText040.ToLower()) ||
								player.Label().ToLower().Contains(LocalizedStrings.LocalizedText038.ToLower()))
							{
								player.Label(AiController.GenerateRandomName());
							}
						}

						player.Player = this.slots[i][j].Controller;
						player.Skin = (byte)this.slots[i][j].GetIndex();
						player.Character().SetTeamColor(this.slots[i][j].tint);
						player.Character().GameContext = teams.GetTeam(this.teams[i].SortOrder);
						player.Shade = this.slots[i][j].Slot;

						// In mode 4 every human is bound to the first local gamer's Id as
						// connected leader. Otherwise the flags come from the session gamer with
						// the stored Id, and that gamer's Tag is set to the profile.
						if (this.slots[i][j].IsComputer() == false)
						{
							if (gameSettings[SessionModeKey].SettingValue == 4)
							{
								player.IsConnected = true;
								player.IsLeader = true;
								player.Shade = NetworkSession.LocalGamers[0].Id;
							}
							else
							{
								player.IsConnected =
									NetworkSession.FindGamerById(this.slots[i][j].Slot).IsHost;

								player.IsLeader =
									NetworkSession.FindGamerById(this.slots[i][j].Slot).IsLocal;

								NetworkSession.FindGamerById(this.slots[i][j].Slot).Tag = player;
							}
						}

						players.Add(player);

						// Each slot is cleared once copied, so the grid is empty after the host
						// pass.
						this.slots[i][j].texture = null;
						this.slots[i][j] = null;

						id++;
					}
				}
			}

			// The session is resized to the profile count in the same order as in the constructor,
			// and Players is set to match.
			if (NetworkSession.PrivateGamerSlots > 0)
			{
				if (NetworkSession.MaxGamers < id)
				{
					NetworkSession.MaxGamers = id;
				}

				NetworkSession.PrivateGamerSlots = id - 1;
			}

			NetworkSession.MaxGamers = id;

			gameSettings.SetGameSetting(GameSettingType.Players, id);

			if (gameSettings[JoinInProgressKey].SettingValue == 1)
				NetworkSession.AllowJoinInProgress = true;
			else
			{
				NetworkSession.AllowJoinInProgress = false;
			}

			// Indices 4, 5 and 6 carry knockout mode, match count and map selection mode; the
			// client branch reads the same indices.
			NetworkSessionProperties Properties = NetworkSession.SessionProperties;

			Properties[4] = gameSettings[KnockoutModeKey].SettingValue;
			Properties[5] = gameSettings[MatchesKey].SettingValue;
			Properties[6] = gameSettings[MapSelectionModeKey].SettingValue;
		}
		else //заполнение настроек сессии под client->server
		{
			NetworkSessionProperties Properties = NetworkSession.SessionProperties;

			gameSettings.SetGameSetting(GameSettingType.KnockoutMode, Properties[4].Value);
			gameSettings.SetGameSetting(GameSettingType.Matches, Properties[5].Value);
			gameSettings.SetGameSetting(GameSettingType.MapSelectionMode, Properties[6].Value);
		}

		LobbyScreen3 gameScreen = new LobbyScreen3(NetworkSession, players, teams);
		gameScreen.SetScreenManager(GetScreenManager());
		GetScreenManager().AddScreen(gameScreen);
	}

	#region Перегруженные методы рантайма

	/// <summary>
	/// Финализатор этого класса.
	/// </summary>
	~LobbyScreen()
	{
		// The finalizer passes false, and Dispose then closes nothing.
		Dispose(false);
	}

	/// <summary>
	/// Освобождает все ресурсы, используемые этим Lobby.
	/// </summary>
	public new void Dispose()
	{
		// Hides the base Dispose, closes the packet reader and writer, and skips finalization.
		this.Dispose(true);

		// подавляет финализацию

		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Освобождает все занятые ресурсы, используемые этим Lobby.
	/// </summary>
	protected void Dispose(bool Overrise)
	{
		if (Overrise)
		{
			// Both fields are set to null after Close, so a second call passes the null checks and
			// does nothing.
			lock (this)
			{
				if (this.packetWriter != null)
				{
					this.packetWriter.Close();
					this.packetWriter = null;
				}

				if (this.packetReader != null)
				{
					this.packetReader.Close();
					this.packetReader = null;
				}
			}
		}
	}

	#endregion

	/// <summary>
	/// Runs base.LoadContent from the worker thread as the last step of load.
	/// </summary>
	void LoadBaseContent()
	{
		base.LoadContent();
	}

	/// <summary>
	/// Загрузить контент. Только через поток.
	/// </summary>
	void load()
	{
		GetScreenManager().GetActiveScreen().SetState(MainMenuScene.SceneState.PanelsHidden);

		panel = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279180444));
		background = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279180471));
		this.level = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279180397));
		this.bracket1 = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279180292));
		player = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279167761));
		None = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279182277));
		emptySlot = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279180347));
		bracket = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279171605));
		ready = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279180253));
		slot = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279180283));

		selectCount = 0;

		int normal;
		int column;

		// Team mode seats players in pairs: column i/2, row i mod 2, index = column, so with 6
		// players, i = 5 goes to (2,1) with index 2. Free mode uses (0, i) with index i.
		for (int i = 0; i < gameSettings[PlayersKey].SettingValue; i++)
		{
			normal = i;
			column = 0;
			int row = i;

			if (gameSettings[TeamModeKey].SettingValue > 0)
			{
				column = i / 2;
				row = i - column * 2;
				normal = column;
			}

			Player gamer = GenerateBot(normal, new Vector2(column, row));

			gamer.texture = player;

			slots[column][row] = gamer;
		}

		// Subscribing after the bot fill means a joining controlling player finds a bot to replace
		// in OnGamerJoined.
		NetworkSession.GamerJoined += OnGamerJoinedHandler;
		NetworkSession.GamerLeft += OnGamerLeft;
		SignedInGamer.SignedIn += OnSignedInHandler;
		NetworkSession.SessionEnded += OnSessionEndedHandler;

		// The first recalculation sets indices, names, counts and readiness before base loading
		// finishes.
		UpdateBracket();

		LoadBaseContent();
	}
}
