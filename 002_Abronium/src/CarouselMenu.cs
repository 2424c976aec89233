/*
 * Keeps a horizontal menu of MenuItem entries, with optional wrapping, and tracks the focused item
 * and a row inside it in selection and a slide animation in slideOffset. ProcessInput moves the
 * focus only once the previous slide has finished, and Tick runs the slide down to zero.
 * DrawCarousel draws the side arrows, then has each item draw itself from the shared selection and
 * slide state. The arrow texture and request are static, so LoadArrowAssets must run before any
 * instance draws.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

/// <summary>
/// A horizontally sliding list of menu entries with arrows on both sides.
/// </summary>
public sealed class CarouselMenu : List<MenuItem>
{
    /// <summary>
    /// Direction of the last move, passed to the items so they slide in from the correct side.
    /// </summary>
    private bool movingBackward;
    /// <summary>
    /// Set to 1 right after a move and lowered to 0 by Tick; input is ignored while it is above 0.
    /// </summary>
    private float slideOffset;
    private bool wrapAround;
    private static DrawRequest arrowRequest;
    private static Texture2D arrowTexture;

    /// <summary>
    /// Element 0 is the focused item index. Element 1 is 0 for the item itself or 1 for its detail
    /// row, and it is forced back to 0 on items without hasDetail.
    /// </summary>
    public int[] selection = new int[2];

    public CarouselMenu(bool wrapAround, int selectedIndex)
    {
        this.wrapAround = wrapAround;
        selection[0] = selectedIndex;
        // Resets the static item counter; DrawCarousel sets it to Count before each draw.
        MenuItem.instanceCount = 0;
    }

    public static void LoadArrowAssets(ContentManager content)
    {
        arrowTexture = content.Load<Texture2D>(StringDecoder.GetString(279168214));
        MenuItem.LoadContent(content);
        arrowRequest.texture = arrowTexture;
        arrowRequest.scaleRatio = Vector2.One;
        arrowRequest.IgnoreCamera = true;
    }

    public static void UnloadArrowAssets()
    {
        arrowTexture = null;
        arrowRequest.texture = null;
        MenuItem.UnloadContent();
    }

    public void ProcessInput(InputState input, object sender)
    {
        ProcessInput(input, sender, PlayerIndex.One, true);
    }

    public void ProcessInput(InputState input, object sender, PlayerIndex playerIndex)
    {
        ProcessInput(input, sender, playerIndex, false);
    }

    private void ProcessInput(InputState input, object sender, PlayerIndex playerIndex, bool anyPlayer)
    {
        // Moves register only once a slide ends. Moving right from the last of 5 items gives index
        // 5; with wrapping it becomes 0, otherwise it goes back to 4 and the slide is cancelled,
        // so no animation plays.
        if (slideOffset == 0f)
        {
            if (anyPlayer && input.IsRight() || !anyPlayer && input.IsRight(playerIndex))
            {
                selection[0]++;
                slideOffset = 1f;
                movingBackward = false;

                if (selection[0] > Count - 1)
                {
                    if (wrapAround)
                    {
                        selection[0] = 0;
                    }
                    else
                    {
                        selection[0]--;
                        slideOffset = 0f;
                    }
                }
            }
            else if (anyPlayer && input.IsLeft() || !anyPlayer && input.IsLeft(playerIndex))
            {
                selection[0]--;
                slideOffset = 1f;
                movingBackward = true;

                if (selection[0] < 0)
                {
                    if (wrapAround)
                    {
                        selection[0] = Count - 1;
                    }
                    else
                    {
                        selection[0]++;
                        slideOffset = 0f;
                    }
                }
            }
            else if (anyPlayer && input.IsUp() || !anyPlayer && input.IsUp(playerIndex))
            {
                selection[1] = 0;
            }
            else if (anyPlayer && input.IsDown() || !anyPlayer && input.IsDown(playerIndex))
            {
                selection[1] = 1;
            }
        }

        // Needs at least one item, since the indexer is read on every call.
        if (!this[selection[0]].hasDetail)
        {
            selection[1] = 0;
        }
    }

    public EventHandler<EventArgs> GetActiveHandler()
    {
        // Row 1 picks the item's Selected handler and any other row its Activated handler; either
        // may be null.
        if (selection[1] == 1)
        {
            return this[selection[0]].Selected;
        }

        return this[selection[0]].Activated;
    }

    public void Tick(float elapsed)
    {
        // Falls by 3 per unit of elapsed, so a slide starting at 1 ends once elapsed adds up to
        // about 0.333. For example, 1 with elapsed 0.1 becomes 0.7.
        slideOffset = Math.Max(0f, slideOffset - elapsed * 3f);
    }

    public void DrawCarousel(float elapsed, float transitionPosition, SpriteFont font, int layer)
    {
        // The left arrow shows unless the focus is on the first item and wrapping is off. Its
        // alpha is 1 - transitionPosition, so it fades out as the transition moves toward 1.
        if (wrapAround || selection[0] > 0)
        {
            arrowRequest.position = new Vector2(240f, 360f);
            arrowRequest.tint = new Color(1f, 1f, 1f) * (1f - transitionPosition);
            arrowRequest.pivot = new Vector2(arrowTexture.Width * 0.5f, arrowTexture.Height * 0.5f);
            arrowRequest.hFlip = false;
            DrawingManager.DrawOnHudLayer(arrowRequest, 1, (DrawingBlendingType)2);
        }

        // The right arrow reuses the same static request, flipped horizontally, and hides on the
        // last item when wrapping is off.
        if (wrapAround || selection[0] < Count - 1)
        {
            arrowRequest.position = new Vector2(1040f, 360f);
            arrowRequest.tint = new Color(1f, 1f, 1f) * (1f - transitionPosition);
            arrowRequest.pivot = new Vector2(arrowTexture.Width * 0.5f, arrowTexture.Height * 0.5f);
            arrowRequest.hFlip = true;
            DrawingManager.DrawOnHudLayer(arrowRequest, 1, (DrawingBlendingType)2);
        }

        // Items read this static count while drawing their slots.
        MenuItem.instanceCount = Count;

        foreach (MenuItem item in this)
        {
            item.DrawSlot(elapsed, selection, movingBackward, slideOffset, transitionPosition, font, wrapAround, 1);
        }
    }
}
