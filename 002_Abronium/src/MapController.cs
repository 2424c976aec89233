/*
 * Picks one CameraTrack subclass from the map's MapType and forwards the per-frame update, camera,
 * draw, activate and finish calls to it. The isEnabled flag is static, so every controller shares
 * it. Constructing a controller sets it back to true. Update overwrites it with the track's
 * Advance result, so once Advance returns false, Update and Draw do nothing for any controller
 * until another one is constructed. UpdateCamera ignores the flag and keeps delegating.
 * LoadContent and UnloadContent manage Banner's static content.
 */
using AbroniumData;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public sealed class MapController
{
    private MapTypes mapType;
    private CameraTrack cameraTrack;

    public MapController(Map map, ContentManager content) 
    {
        mapType=map.MapType;
        isEnabled=true;
        // Some track constructors also need the map, others only the content manager. Any MapType
        // not listed here falls through to LevelScreen.
        switch (mapType)
        {
            case MapTypes.CTF:
                this.cameraTrack = new StageTwoScreen(content);
                break;
            case MapTypes.COLLECT:
                this.cameraTrack = new ArenaMap(content);
                break;
            case MapTypes.RACE:
                this.cameraTrack = new RaceLevel(content, map);
                break;
            case MapTypes.LAPRACE:
                this.cameraTrack = new RaceMap2(content, map);
                break;
            case MapTypes.FB:
                this.cameraTrack = new LoadingScreen(content);
                break;
            case MapTypes.CHASE:
                this.cameraTrack = new SpawnSet(content);
                break;
            case MapTypes.CLEAN:
                this.cameraTrack = new RaceHud(content, map);
                break;
            case MapTypes.DM:
                this.cameraTrack = new MainMenuScreen3(content);
                break;
            case MapTypes.CLAIM:
                this.cameraTrack = new StandardHud(content, map);
                break;
            case MapTypes.RECLAIM:
                this.cameraTrack = new StageOneScreen(content, map);
                break;
            case MapTypes.CHECKPOINTFREE:
                this.cameraTrack = new OpeningScreen(content, map);
                break;
            case MapTypes.FETCH:
                this.cameraTrack = new LevelSetup(content, map);
                break;
            case MapTypes.DEFENSE:
                this.cameraTrack = new RaceLevel2(content, map);
                break;
            case MapTypes.FLEE:
                this.cameraTrack = new RaceMap(content, map);
                break;
            case MapTypes.BOSS:
                this.cameraTrack = new PlatformMap(content, map);
                break;
            default:
                this.cameraTrack = new LevelScreen(content, map);
                break;
        }
    }

    /// <summary>
    /// Static, so one finished track also silences Update and Draw of any other live controller.
    /// </summary>
    public static bool isEnabled = true;
    public void Update(float elapsed)
    {
        if(!isEnabled) return;
        // Advance's return decides whether later frames keep running; a false result stops updates
        // without releasing the track.
        isEnabled=this.cameraTrack.Advance(elapsed);
    }

    public Camera UpdateCamera(Camera camera, Vector2 position, int index, MapObject[][] mapObjects, int layer)
    {
        // The track may return a different Camera value than it received, so callers must use the
        // returned one.
        camera = this.cameraTrack.ApplyCamera(camera, position, index, mapObjects, layer);
        return camera;
    }

    public void Draw(SpriteBatch spriteBatch, Camera camera, SpriteFont font)
    {
        if(!isEnabled) return;
        this.cameraTrack.Draw(spriteBatch, camera, font);
    }

    public void Activate()
    {
        // Only raises the track's IsReturning flag; any effect shows up in the track's later
        // Advance or ApplyCamera calls.
        this.cameraTrack.IsReturning=true;
    }

    public void Finish()
    {
        this.cameraTrack.Release();
    }

    public static void LoadContent(ContentManager content)
    {
        Banner.LoadContent(content);
    }

    public static void UnloadContent()
    {
        Banner.Unload();
    }
}
