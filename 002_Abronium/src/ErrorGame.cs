/*
 * Stand-alone XNA Game that shows an exception's details on a black 1280x720 screen. The
 * constructor stores the exception and requests the back-buffer size, LoadContent creates the font
 * and sprite batch, and every Draw writes four scaled lines of text that include the message and
 * the stack trace. Update only watches player one's Back button so the window can be closed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

public sealed class ErrorGame : Game
{
    public ErrorGame(Exception exception)
    {
        graphics_ = new GraphicsDeviceManager(this);
        exception_ = exception;

        Content.RootDirectory = "Content";



        // The preferred sizes are set in the constructor, before the graphics device exists, so
        // they take effect when the device is created without a call to ApplyChanges.
        graphics_.PreferredBackBufferWidth = screenWidth_;
        graphics_.PreferredBackBufferHeight = screenHeight_;
    }


    protected override void LoadContent()
    {
        spriteFont_ = Content.Load<SpriteFont>("Fonts/gameFont");
        spriteBatch_ = new SpriteBatch(GraphicsDevice);
    }



    protected override void Update(GameTime gameTime)
    {
        if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
        {
            Exit();
        }


        base.Update(gameTime);
    }


    protected override void Draw(GameTime gameTime)
    {
        GraphicsDevice.Clear(Color.Black);

        float scale = 0.6f;


        spriteBatch_.Begin();

        spriteBatch_.DrawString(spriteFont_, "The game has crashed!", new Vector2(100f, 100f), Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);

        spriteBatch_.DrawString(spriteFont_, "Message from devcrew(1.5):", new Vector2(100f, 120f), Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);

        // The message is shortened by plain text replacements before it is drawn, and the lines
        // are spaced 20 px apart. The stack trace below is drawn unaltered, and string.Format
        // renders a null trace as empty text.
        spriteBatch_.DrawString(spriteFont_, string.Format(" try NOT adding ma library to game {0}", exception_.Message.Replace("Argument cannot be null", "X:B null").Replace("&", "and").Replace("Part of the path", "and")),
            new Vector2(100f, 140f), Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);

        spriteBatch_.DrawString(spriteFont_, string.Format("StackTrace is boring:{0}", exception_.StackTrace), new Vector2(100f, 160f), Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);
        
        spriteBatch_.End();

        base.Draw(gameTime);
    }



    private GraphicsDeviceManager graphics_;
    private SpriteBatch spriteBatch_;
    private SpriteFont spriteFont_;
    private readonly Exception exception_;

    private int screenWidth_ = 1280;
    private int screenHeight_ = 720;
}
