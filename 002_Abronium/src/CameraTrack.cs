// Type: CameraTrack

using AbroniumData;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Abronium;


/// <summary>
/// Runs a list of camera moves alongside a list of banners; once the current move and the current
/// banner have both stopped, it enters a return phase that pins the camera to the target at its
/// original zoom for a few frames and then reports itself finished.
/// </summary>
internal class CameraTrack
{
    int cameraIndex;
    int bannerIndex;
    float totalDuration;
    protected List<CameraMover> CameraSteps;
    protected List<Banner> DrawSteps;
    Vector2 baseZoom;
    public bool IsReturning;
    bool finished;
    Vector2[] offsets;
    float[] weights;
    /// <summary>
    /// Counts the frames the return phase still holds the camera; starting from 8, ApplyCamera
    /// decrements it on eight calls and sets finished on the ninth.
    /// </summary>
    int returnFrames = 8;

    public CameraTrack()
    {
    }

    public CameraTrack(List<CameraMover> cameraSteps, List<Banner> drawSteps)
    {
        this.CameraSteps = cameraSteps;
        this.DrawSteps = drawSteps;
        // Reset indexes element 0 of both lists, so each list must hold at least one step before
        // this constructor runs.
        this.Reset();
    }

    /// <summary>
    /// Rewinds both sequences to their first step and starts it; IsReturning and finished are left
    /// as they are.
    /// </summary>
    public void Reset()
    {
        cameraIndex = 0;
        bannerIndex = 0;
        this.totalDuration = this.GetTotalDuration();
        this.offsets = new Vector2[4];
        this.weights = new float[4];
        this.CameraSteps[this.cameraIndex].Start();
        this.DrawSteps[this.bannerIndex].Show();
        this.returnFrames = 8;
    }

    public void Release()
    {
        foreach (Banner banner in this.DrawSteps)
            banner.ClearPicture();
    }

    /// <summary>
    /// Sums each list on its own and returns the larger sum; for example, camera steps of 1.5 and 2
    /// with banners of 1 and 1 give 3.5 rather than the 5.5 total.
    /// </summary>
    float GetTotalDuration()
    {
        float bannerDuration = 0.0f;
        float cameraDuration = 0.0f;
        foreach (CameraMover mover in this.CameraSteps)
            cameraDuration += mover.Duration;
        foreach (Banner banner in this.DrawSteps)
            bannerDuration += banner.Duration;
        if (cameraDuration > bannerDuration)
            bannerDuration = cameraDuration;
        return bannerDuration;
    }

    /// <summary>
    /// Advances every banner and camera step on each call, not only the current one, so several
    /// index steps can happen in one call; Advance returns false only after ApplyCamera has set
    /// finished.
    /// </summary>
    public bool Advance(float elapsed)
    {
        foreach (Banner banner in this.DrawSteps)
        {
            // Banners keep advancing during the return phase with IsReturning passed in, but the
            // banner index moves forward only outside it.
            if (banner.Advance(elapsed, this.IsReturning) && this.bannerIndex < this.DrawSteps.Count - 1 && !this.IsReturning)
            {
                this.bannerIndex++;
                this.DrawSteps[this.bannerIndex].Show();
            }
        }
        if (!this.IsReturning)
        {
            foreach (CameraMover mover in this.CameraSteps)
            {
                if (mover.Advance(elapsed) && this.cameraIndex < this.CameraSteps.Count - 1)
                {
                    this.cameraIndex++;
                    this.CameraSteps[this.cameraIndex].Start();
                }
            }
            // The return phase begins only when the current banner and the current camera step are
            // both inactive.
            if (!this.DrawSteps[this.bannerIndex].IsActive && !this.CameraSteps[this.cameraIndex].IsActive)
                this.IsReturning = true;
        }
        return !this.finished;
    }

    public void Draw(SpriteBatch spriteBatch, Camera camera, SpriteFont font)
    {
        foreach (Banner banner in this.DrawSteps)
            banner.Draw(spriteBatch, camera, font, this.baseZoom);
    }

    /// <summary>
    /// Each mover is applied in list order to the camera returned by the one before, so later steps
    /// override earlier ones.
    /// </summary>
    public Camera ApplyCamera(Camera camera, Vector2 target, int focusIndex, MapObject[][] mapObjects, int tileSize)
    {
        // Captures the camera's zoom on the first call (while baseZoom is still zero) so that the
        // return phase can restore it.
        if (this.baseZoom == Vector2.Zero)
            this.baseZoom = camera.BaseZoom;
        if (!this.IsReturning)
        {
            foreach (CameraMover mover in this.CameraSteps)
                camera = mover.Apply(camera, target, focusIndex, mapObjects, tileSize);
        }
        else if (!this.DrawSteps[this.bannerIndex].IsActive)
        {
            // In the return phase, which waits for the current banner to end, the current step is
            // stopped and the camera is forced to the target and the saved zoom on every call
            // until the frame count runs out.
            this.CameraSteps[this.cameraIndex].IsActive = false;
            camera.Position = target;
            camera.ZoomTarget = this.baseZoom;
            if (this.returnFrames <= 0)
            {
                this.IsReturning = false;
                this.finished = true;
            }
            else
            {
                --this.returnFrames;
            }
        }
        return camera;
    }
}
