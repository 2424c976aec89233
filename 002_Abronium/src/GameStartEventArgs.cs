// Type: GameStartEventArgs

using System;


/// <summary>
/// Carries the gameplay screen to a start handler; LobbyScreen2 raises it with the screen it built
/// while loading the map.
/// </summary>
public sealed class GameStartEventArgs : EventArgs
{
    GameplayScreen gameScreen;

    public GameStartEventArgs(GameplayScreen gameScreen)
    {
        this.gameScreen = gameScreen;
    }

    public GameplayScreen GetGameScreen()
    {
        return this.gameScreen;
    }

    public void SetGameScreen(GameplayScreen gameScreen)
    {
        this.gameScreen = gameScreen;
    }
}
