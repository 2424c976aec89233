/*
 * Moves and zooms a Camera toward a target over a set span of progress. Start sets IsActive, and
 * each Advance call adds the elapsed factor to zoomLevel, clamped to Duration, then clears
 * IsActive on the call that reaches it. Apply writes the camera position according to MoveMode: it
 * either jumps to a point or interpolates from a remembered starting position by zoomLevel /
 * Duration. The point comes from a fixed vector, a passed-in position, a map object picked through
 * sectorDrawInfo, or another player's character found in GameSession.Match. Apply does nothing
 * while inactive, so once Advance has reported the end the camera is left where it is.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.SceneItems;
using AbroniumData;
using FloodedRenderEngine;

namespace Abronium {
    /// <summary>
    /// Camera class
    /// We use this class to control to view to a sector
    /// </summary>
    internal sealed class CameraMover {
        #region Fields

        /// <summary>
        /// End point for the PositionFixed and PositionToFixed modes; the first constructor leaves
        /// it at Vector2.Zero.
        /// </summary>
        public Vector2 TargetPosition;
        /// <summary>
        /// Chooses the switch branch in Apply that decides where the camera goes.
        /// </summary>
        public SpawnKind MoveMode;
        /// <summary>
        /// Built from a single float on both axes; any non-zero length makes Apply copy it straight
        /// to the camera.
        /// </summary>
        public Vector2 ZoomTarget;
        /// <summary>
        /// Only consulted by Apply when ZoomTarget has zero length.
        /// </summary>
        public Vector2 FallbackZoomTarget;

        /// <summary>
        /// FirstPair and SecondPair supply the row and column into the map objects for the chaser
        /// modes, and FirstPair[0] is the ordinal of the player to follow in the target modes.
        /// </summary>
        private SettingPair sectorDrawInfo;

        /// <summary>
        /// Total progress Advance must accumulate before the move ends; it is the divisor of every
        /// interpolation fraction.
        /// </summary>
        public float Duration;
        /// <summary>
        /// Gate for both Advance and Apply; set by Start and cleared by Advance when zoomLevel
        /// reaches Duration.
        /// </summary>
        public bool IsActive;

        /// <summary>
        /// Elapsed progress, kept between 0 and Duration by the clamp in Advance.
        /// </summary>
        private float zoomLevel;
        /// <summary>
        /// One remembered start position per camera occurrence, indexed by cameraOcurrances, so
        /// four slots allow indices 0 to 3.
        /// </summary>
        private Vector2[] sourcePositions;
        #endregion

        #region Properties

        #endregion

        #region Initialization

        /// <summary>
        /// Camera creator
        /// </summary>
        /// <param name="cameraTargetSetMode"></param>
        /// <param name="drawInfo"></param>
        /// <param name="Zoom1"></param>
        /// <param name="zoomSpeedValue"></param>
        public CameraMover(SpawnKind cameraTargetSetMode, SettingPair drawInfo, float Zoom1, float zoomSpeedValue) {
            // This overload has no target or fallback zoom, so both start at Vector2.Zero and the
            // fallback zoom branch in Apply only runs if Zoom1 is 0.
            TargetPosition = Vector2.Zero;
            MoveMode = cameraTargetSetMode;
            this.ZoomTarget = new Vector2(Zoom1);
            this.FallbackZoomTarget = Vector2.Zero;
            this.sectorDrawInfo = drawInfo;

            this.IsActive = false;
            this.Duration = zoomSpeedValue;

            this.zoomLevel = 0;
            // Vector2.One marks a slot as not yet recorded; Apply replaces it with the camera
            // position on first use.
            this.sourcePositions = new Vector2[]{
                Vector2.One,
                Vector2.One,
                Vector2.One,
                Vector2.One};
        }

        /// <summary>
        /// Camera creator
        /// </summary>
        /// <param name="targetPosition"></param>
        /// <param name="cameraTargetSetMode"></param>
        /// <param name="drawInfo"></param>
        /// <param name="Zoom1"></param>
        /// <param name="Zoom2"></param>
        /// <param name="zoomSpeedValue"></param>
        public CameraMover(Vector2 targetPosition, SpawnKind cameraTargetSetMode, SettingPair drawInfo, float Zoom1, float Zoom2, float zoomSpeedValue) {
            // Same setup as the first constructor, plus a fixed target and a fallback zoom built
            // from Zoom2 on both axes.
            this.TargetPosition = targetPosition;
            this.MoveMode = cameraTargetSetMode;
            this.ZoomTarget = new Vector2(Zoom1);
            this.FallbackZoomTarget = new Vector2(Zoom2);
            this.sectorDrawInfo = drawInfo;

            this.IsActive = false;
            this.Duration = zoomSpeedValue;

            this.zoomLevel = 0;
            this.sourcePositions = new Vector2[]{
                Vector2.One,
                Vector2.One,
                Vector2.One,
                Vector2.One};
        }
        #endregion

        #region Handle cameraMovements

        /// <summary>
        /// Starts the camera movement
        /// </summary>
        public void Start() {
            // Only sets the flag; zoomLevel is not reset here, so progress carries on from its
            // current value.
            this.IsActive = true;
        }

        /// <summary>
        /// Move the camera from a position to another position until the target
        /// is reached
        /// </summary>
        /// <param name="factor">Elapsed time</param>
        public Boolean Advance(float factor) {
            // Returns true only on the call that reaches Duration; after that IsActive is false
            // and every later call returns false.
            if (!this.IsActive) {
                return false;
            }

            bool targetReached = false;
            // Example: Duration 2 and factor 0.5 per call give 0.5, 1, 1.5, 2, so the fourth call
            // reports the target reached.
            this.zoomLevel = Math.Min(this.Duration, this.zoomLevel + factor);
            if (this.zoomLevel >= this.Duration) {
                targetReached = true;
                this.IsActive = false;
            }

            return targetReached;
        }

        /// <summary>
        /// Update the player's camera
        /// </summary>
        public Camera Apply(Camera camera, Vector2 bombPosition, int playerIndex, MapObject[][] mapObjects, int cameraOcurrances) {
            // Returns the camera as given while inactive, so nothing moves before Start or after
            // the move has finished.
            if (!this.IsActive) {
                return camera;
            }

            // Set the source position at the beginning
            if (this.sourcePositions[cameraOcurrances] == Vector2.One) {
                this.sourcePositions[cameraOcurrances] = camera.Position;
            }

            // The Position modes jump straight to the point each call; the PositionTo modes blend
            // from the recorded start by zoomLevel / Duration.
            switch (this.MoveMode) {
                case SpawnKind.PositionFixed:
                    camera.Position = this.TargetPosition;
                    break;
                case SpawnKind.PositionToFixed:
                    // Example: start (0, 0), target (100, 50), zoomLevel 0.5, Duration 2 gives
                    // fraction 0.25 and position (25, 12.5).
                    Vector2 movementVector = this.TargetPosition - this.sourcePositions[cameraOcurrances];
                    camera.Position = this.sourcePositions[cameraOcurrances] + (movementVector * (this.zoomLevel / this.Duration));
                    break;
                case SpawnKind.PositionDynamic:
                    // The position comes from the caller each frame, so the camera follows it as
                    // it moves.
                    camera.Position = bombPosition;
                    break;
                case SpawnKind.PositionToDynamic:
                    Vector2 movementVector2 = bombPosition - this.sourcePositions[cameraOcurrances];
                    camera.Position = this.sourcePositions[cameraOcurrances] + (movementVector2 * (this.zoomLevel / this.Duration));
                    break;
                case SpawnKind.PositionDynamicChaser:
                    // Math.Max maps playerIndex 0 and 1 both to entry 0 and playerIndex 3 to entry
                    // 2; FirstPair gives the row and SecondPair the column into mapObjects.
                    camera.Position = mapObjects[this.sectorDrawInfo.FirstPair[Math.Max(0, playerIndex - 1)]][this.sectorDrawInfo.SecondPair[Math.Max(0, playerIndex - 1)]].MapPosition;
                    break;
                case SpawnKind.PositionToDynamicChaser:
                    Vector2 movementVector3 = mapObjects[this.sectorDrawInfo.FirstPair[Math.Max(0, playerIndex - 1)]][this.sectorDrawInfo.SecondPair[Math.Max(0, playerIndex - 1)]].MapPosition - this.sourcePositions[cameraOcurrances];
                    camera.Position = this.sourcePositions[cameraOcurrances] + (movementVector3 * (this.zoomLevel / this.Duration));
                    break;
                case SpawnKind.PositionDynamicTarget:
                    // Recomputed every call, so the camera tracks the chosen character while it
                    // moves.
                    camera.Position = this.FollowingABombOfAPlayer(cameraOcurrances);
                    break;
                case SpawnKind.PositionToDynamicTarget:
                    Vector2 movementVector4 = this.FollowingABombOfAPlayer(cameraOcurrances) - this.sourcePositions[cameraOcurrances];
                    camera.Position = this.sourcePositions[cameraOcurrances] + (movementVector4 * (this.zoomLevel / this.Duration));
                    break;
                // The helper falls back to FollowingABombOfAPlayer outside team matches.
                case SpawnKind.PositionDynamicOpponentClosestToTarget:
                    camera.Position = this.FollowOpponentClosestToBomb(cameraOcurrances);
                    break;
                case SpawnKind.PositionToDynamicOpponentClosestToTarget:
                    Vector2 movementVector5 = this.FollowOpponentClosestToBomb(cameraOcurrances) - this.sourcePositions[cameraOcurrances];
                    camera.Position = this.sourcePositions[cameraOcurrances] + (movementVector5 * (this.zoomLevel / this.Duration));
                    break;
                // Position is left alone, but the zoom handling below still runs.
                case SpawnKind.PositionUnchanged:
                    break;
            }

            // If a TargetZoom is just set we will use this for the camera
            if (this.ZoomTarget.Length() > 0) {
                camera.ZoomTarget = this.ZoomTarget;
            }
            else if (this.FallbackZoomTarget.Length() > 0) {
                Vector2 zoomMovementVector = this.FallbackZoomTarget - camera.ZoomTarget;
                camera.ZoomTarget = this.FallbackZoomTarget + zoomMovementVector * this.zoomLevel / this.Duration;
            }

            return camera;
        }

        /// <summary>
        /// Walks the player list, skipping the given index and any null player or character, and
        /// counts the rest; the one whose count equals FirstPair[0] is chosen. Example: four
        /// players, index 1 skipped and FirstPair[0] of 1 picks player 2. Returns Vector2.Zero if
        /// no player matches.
        /// </summary>
        private Vector2 FollowingABombOfAPlayer(int playerIndex) {
            Vector2 bombTargetPosition = Vector2.Zero;
            int playerCount = 0;

            // Search the other player
            for (int i = 0; i < GameSession.Match.players.Length; i++) {
                // If PlayerCount is equal to the playerIndex, take this gamecharacter as target
                if (i != playerIndex && GameSession.Match.players[i] != null && GameSession.Match.players[i].Character() != null) {
                    // The count only grows for eligible players, so FirstPair[0] is an ordinal
                    // among them, not a raw array index.
                    if (playerCount == this.sectorDrawInfo.FirstPair[0]) {
                        bombTargetPosition = GameSession.Match.players[i].Character().Position;
                        break;
                    }
                    playerCount++;
                }
            }

            return bombTargetPosition;
        }

        /// <summary>
        /// Despite the name, no distance is measured: it applies the same ordinal pick as
        /// FollowingABombOfAPlayer, restricted to characters whose TeamIndex differs from that of
        /// the given player.
        /// </summary>
        private Vector2 FollowOpponentClosestToBomb(int playerIndex) {
            // Only if teams are enabled
            if (Map.currentTeamMatch && GameSession.Match.players[playerIndex] != null && GameSession.Match.players[playerIndex].Character() != null) {
                Vector2 bombTargetPosition = Vector2.Zero;
                int playerCount = 0;

                // Search the opponent closest to the bombtarget
                for (int i = 0; i < GameSession.Match.players.Length; i++) {
                    // Check is another player, player is available and player from a different team
                    if (i != playerIndex && GameSession.Match.players[i] != null && GameSession.Match.players[i].Character() != null
                        && GameSession.Match.players[i].Character().GameContext.TeamIndex != GameSession.Match.players[playerIndex].Character().GameContext.TeamIndex) {
                        // If PlayerCount is equal to the playerIndex, take this gamecharacter as target
                        if (playerCount == this.sectorDrawInfo.FirstPair[0]) {
                            bombTargetPosition = GameSession.Match.players[i].Character().Position;
                            break;
                        }
                        playerCount++;
                    }
                }

                return bombTargetPosition;
            }
            else {
                // Used when teams are off or the given player has no character.
                return this.FollowingABombOfAPlayer(playerIndex);
            }
        }
        #endregion
    }
}
