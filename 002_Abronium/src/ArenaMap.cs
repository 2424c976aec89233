/*
 * Builds a fixed sequence on a CameraTrack: seven camera moves go into CameraSteps and six banners
 * into DrawSteps, and the first banner uses a texture loaded through an externally stored asset
 * key. Both lists are created fresh in the constructor, and Reset is called only after both are
 * filled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
using Abronium;

sealed class ArenaMap : CameraTrack
{
    public ArenaMap(ContentManager content)
    {
        // The texture is loaded before the lists are built because the opening banner needs it, so
        // a missing asset makes content.Load throw before either list is created.
        Texture2D vectorInitialTexture = content.Load<Texture2D>(ExternalStringStorage.GetStringValue(ExternalStorageKeys.ANIMATED_LOADING_VECTOR_FRAMES_ASSET));

        #region Creating AnimationData.

        CameraSteps = new List<CameraMover>();
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.6f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.3f, 2f));

        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicChaser, new SettingPair(0, 0, 0, 0), 1.3f, 2.5f));

        CameraSteps.Add(new CameraMover(SpawnKind.PositionDynamicChaser, new SettingPair(0, 0, 0, 0), 1.3f, 5.875f));



        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.3f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.3f, 2.5f));

        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.6f, 4f));
        #endregion

        #region Creating AnimationFrames data.

        DrawSteps = new List<Banner>();

        DrawSteps.Add(new Banner(Banner.BannerStyle.Race, string.Empty, vectorInitialTexture, 2.5f));


        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1.375f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText091, 5.125f));

        // The same list instance, holding a single 0, is passed to the next two banners.
        List<int> invisibleVector = new List<int>();
        invisibleVector.Add(0);
        DrawSteps.Add(new Banner(invisibleVector, LocalizedStrings.LocalizedText103, 3.75f));
        DrawSteps.Add(new Banner(invisibleVector, LocalizedStrings.LocalizedText067, 5f));

        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 4f));
        #endregion


        // Reset runs last, so it sees both completed lists.
        Reset();
    }
}
