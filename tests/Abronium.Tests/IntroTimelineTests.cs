/*
 * Drives CameraTrack and Banner with fixed time steps. The tests check where the camera is and
 * what it zooms to, when the track starts returning, and when banners report and fade. Move builds
 * one camera step of a given length, and Show builds an empty banner of a given length. The worked
 * times below come from counting the Advance calls.
 */
using System.Collections.Generic;
using Abronium;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework;
using Xunit;

public class IntroTimelineTests
{
    static CameraMover Move(Vector2 target, SpawnKind mode, float seconds)
    {
        // The fourth argument, 2f, shows up as ZoomTarget while the step runs (see the first
        // test).
        return new CameraMover(target, mode, SettingPair.Empty(), 2f, 0f, seconds);
    }

    static Banner Show(float seconds)
    {
        return new Banner(new List<int>(), "", seconds);
    }

    [Fact]
    public void TrackMovesCameraThenReturnsToTargetAndBaseZoom()
    {
        Camera camera = new Camera { BaseZoom = new Vector2(1.5f) };
        // One 2 s step toward (100,0) with a 1 s banner, advanced in 0.5 s frames.
        CameraTrack track = new CameraTrack(new List<CameraMover> { Move(new Vector2(100, 0), SpawnKind.PositionToFixed, 2f) }, new List<Banner> { Show(1f) });
        Vector2 target = new Vector2(7, 7);
        int frames = 0;
        while (track.Advance(0.5f))
        {
            camera = track.ApplyCamera(camera, target, 0, null, 0);
            frames++;
            // After two frames, 1 s into the 2 s step, the camera is halfway from (0,0) to
            // (100,0).
            if (frames == 2)
            {
                Assert.Equal(new Vector2(50, 0), camera.Position);
                Assert.Equal(new Vector2(2f), camera.ZoomTarget);
            }
        }
        // Advance stays true for 12 frames, that is 6 s. After that the camera sits on the target
        // passed in and zooms back to BaseZoom.
        Assert.Equal(12, frames);
        Assert.Equal(target, camera.Position);
        Assert.Equal(new Vector2(1.5f), camera.ZoomTarget);
    }

    [Fact]
    public void ReturnWaitsForTheLongerOfCameraAndBanners()
    {
        // The first track has camera steps of 2 + 3 = 5 s against a 4 s banner. The second has a 1
        // s camera step against banners of 1 + 1 = 2 s, shown one after the other.
        CameraTrack cameraLonger = new CameraTrack(new List<CameraMover> { Move(Vector2.Zero, SpawnKind.PositionUnchanged, 2f), Move(Vector2.Zero, SpawnKind.PositionUnchanged, 3f) }, new List<Banner> { Show(4f) });
        CameraTrack bannerLonger = new CameraTrack(new List<CameraMover> { Move(Vector2.Zero, SpawnKind.PositionUnchanged, 1f) }, new List<Banner> { Show(1f), Show(1f) });
        for (int i = 0; i < 18; i++)
        {
            cameraLonger.Advance(0.25f);
        }
        for (int i = 0; i < 6; i++)
        {
            bannerLonger.Advance(0.25f);
        }
        // At 18 × 0.25 = 4.5 s and at 6 × 0.25 = 1.5 s, neither track is returning yet.
        Assert.False(cameraLonger.IsReturning);
        Assert.False(bannerLonger.IsReturning);

        for (int i = 0; i < 4; i++)
        {
            cameraLonger.Advance(0.25f);
            bannerLonger.Advance(0.25f);
        }
        // One more second, at 5.5 s and 2.5 s, puts both past their longer part, and both return.
        Assert.True(cameraLonger.IsReturning);
        Assert.True(bannerLonger.IsReturning);
    }

    [Fact]
    public void OnlyTheRunningCameraStepMovesTheCamera()
    {
        Camera camera = new Camera();
        CameraTrack track = new CameraTrack(new List<CameraMover> { Move(new Vector2(10, 0), SpawnKind.PositionFixed, 1f), Move(new Vector2(20, 0), SpawnKind.PositionFixed, 1f) }, new List<Banner> { Show(5f) });
        track.Advance(0.5f);
        // At 0.5 s the first step holds (10,0). At 1 s the second step has taken over and holds
        // (20,0).
        Assert.Equal(new Vector2(10, 0), track.ApplyCamera(camera, Vector2.Zero, 0, null, 0).Position);
        track.Advance(0.5f);
        Assert.Equal(new Vector2(20, 0), track.ApplyCamera(camera, Vector2.Zero, 0, null, 0).Position);
    }

    [Fact]
    public void BannerFadesInReportsOnceThenFadesOut()
    {
        Banner banner = Show(1f);
        // Before Show, Advance reports nothing.
        Assert.False(banner.Advance(2f, false));
        banner.Show();
        // In a 1 s banner, only the step that reaches 1 s returns true. The banner is still active
        // then, and the next 0.25 s fades it out.
        Assert.False(banner.Advance(0.25f, false));
        Assert.False(banner.Advance(0.25f, false));
        Assert.False(banner.Advance(0.25f, false));
        Assert.True(banner.Advance(0.25f, false));
        Assert.True(banner.IsActive);
        Assert.False(banner.Advance(0.25f, false));
        Assert.False(banner.IsActive);
    }

    [Fact]
    public void ReturningBannerSkipsToFadeOut()
    {
        Banner banner = Show(5f);
        banner.Show();
        banner.Advance(0.5f, false);
        // With returning set, a 5 s banner 0.5 s in reports at once and fades out on the next
        // step.
        Assert.True(banner.Advance(0.25f, true));
        Assert.True(banner.IsActive);
        banner.Advance(0.25f, true);
        Assert.False(banner.IsActive);
    }
}
