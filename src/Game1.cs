using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Tetris
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont regularFont;
        clsSprite block;
        clsSprite bg;
        clsSprite splash;
        //add the game view
        View gameView;

        //dirty key flag
        bool keyPressFlag_Up = false;
        /// <summary>
        /// Each key keeps its own flag or counter between frames, so that holding a key down is not
        /// counted as a new press on every frame.
        /// </summary>
        int keyPressFlag_Down = 0;
        int keyPressFlag_Left = 0;
        int keyPressFlag_Right = 0;
        bool keyPressFlag_Space = false;
        bool keyPressFlag_Escape = false;

        /// <summary>
        /// Screen state: 0 is the level menu, 1 is play, 2 is pause and 3 is game over. The Update
        /// blocks are checked one after another within a single frame, so a block can pass control
        /// to the next block in the same frame.
        /// </summary>
        public int gameMode = 0;
        /// <summary>
        /// Starting level chosen in the menu. Kept between 1 and 9 by the arrow handlers.
        /// </summary>
        int selectedLevel = 1;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            //load the content
            block = new clsSprite(Content.Load<Texture2D>("block"), new Vector2(0, 0), new Vector2(16, 16));
            bg = new clsSprite(Content.Load<Texture2D>("tetris"), new Vector2(0, 0), new Vector2(324, 420));
            splash = new clsSprite(Content.Load<Texture2D>("splash"), new Vector2(0, 0), new Vector2(324,420));

            spriteBatch = new SpriteBatch(GraphicsDevice);
            regularFont = Content.Load<SpriteFont>("Courier New");

            //inital the game
            gameView = new View(spriteBatch, block, regularFont);

            // The back buffer is sized to the 324x420 background and splash images.
            graphics.PreferredBackBufferWidth = 324;
            graphics.PreferredBackBufferHeight = 420;
            graphics.ApplyChanges();
        }


        protected override void UnloadContent()
        {
            //dispose of the sprites and such
            block.texture.Dispose();
            spriteBatch.Dispose();
        }

        //crazy variable stuffs
        protected override void Update(GameTime gameTime)
        {

            KeyboardState keyboardState = Keyboard.GetState();

            if (gameMode == 0)
            {
                //the play button
                if (keyboardState.IsKeyDown(Keys.Enter))
                {
                    // newGame must run before switching to mode 1, so play never starts on an
                    // empty active shape.
                    gameView.newGame(selectedLevel);
                    gameMode = 1;
                }

                //register arrow navigations and such for the display :)
                if (keyboardState.IsKeyUp(Keys.Down))
                {
                    // A flag of 1 means the key has been released since the last step. Each new
                    // press changes the level only once.
                    keyPressFlag_Down = 1;
                }
                if (keyboardState.IsKeyDown(Keys.Down))
                {
                    if (keyPressFlag_Down == 1)
                    {
                        // Down and Right raise the level, and Up and Left lower it, within 1 to 9.
                        if (selectedLevel < 9)
                            selectedLevel += 1;

                        keyPressFlag_Down = 0;
                    }
                }

                //right
                if (keyboardState.IsKeyUp(Keys.Right))
                {
                    keyPressFlag_Right = 1;
                }
                if (keyboardState.IsKeyDown(Keys.Right))
                {
                    if (keyPressFlag_Right == 1)
                    {
                        if (selectedLevel < 9)
                            selectedLevel += 1;

                        keyPressFlag_Right = 0;
                    }
                }


                //up
                if (keyboardState.IsKeyUp(Keys.Up))
                {
                    keyPressFlag_Up = true;
                }
                if (keyboardState.IsKeyDown(Keys.Up))
                {
                    if (keyPressFlag_Up == true)
                    {
                        if (selectedLevel > 1)
                            selectedLevel -= 1;

                        keyPressFlag_Up = false;
                    }
                }

                //left
                if (keyboardState.IsKeyUp(Keys.Left))
                {
                    keyPressFlag_Left = 1;
                }
                if (keyboardState.IsKeyDown(Keys.Left))
                {
                    if (keyPressFlag_Left == 1)
                    {
                        if (selectedLevel > 1)
                            selectedLevel -= 1;

                        keyPressFlag_Left = 0;
                    }
                }

                //esc key to quit the game
                if (keyboardState.IsKeyUp(Keys.Escape))
                {
                    keyPressFlag_Escape = true;
                }
                if (keyboardState.IsKeyDown(Keys.Escape))
                {
                    if (keyPressFlag_Escape)
                    {
                        // Clearing the flag before Exit keeps the press from being handled a
                        // second time.
                        keyPressFlag_Escape = false;
                        Exit();
                    }
                }
            }
            if (gameMode == 1)
            {
                //register key up so the piece rotates once per press
                if (keyboardState.IsKeyUp(Keys.Up))
                {
                    // Up and Space both rotate, each once per press.
                    keyPressFlag_Up = true;
                }
                //rotate the peice
                if (keyboardState.IsKeyDown(Keys.Up))
                {
                    if (keyPressFlag_Up == true)
                    {
                        gameView.rotateShape();
                        keyPressFlag_Up = false;
                    }
                }

                if (keyboardState.IsKeyUp(Keys.Space))
                {
                    keyPressFlag_Space = true;
                }
                //rotate the peice
                if (keyboardState.IsKeyDown(Keys.Space))
                {
                    if (keyPressFlag_Space)
                    {
                        gameView.rotateShape();
                        keyPressFlag_Space = false;
                    }
                }

                //left movements
                //we only want the peice to move one unit when a key is pressed for x period of time
                if (keyboardState.IsKeyUp(Keys.Left))
                {
                    // On release the counter is set to 3. A held key reaches 5 two frames later
                    // and moves once, then moves every 5 frames after that.
                    keyPressFlag_Left = 3;
                }
                if (keyboardState.IsKeyDown(Keys.Left))
                {
                    keyPressFlag_Left += 1;
                    if (keyPressFlag_Left % 5 == 0)
                    {
                        gameView.moveShapeLeft();
                        keyPressFlag_Left = 0;
                    }
                }

                //right movements
                //we only want the peice to move one unit when a key is pressed for x period of time				
                if (keyboardState.IsKeyUp(Keys.Right))
                {
                    keyPressFlag_Right = 3;
                }
                if (keyboardState.IsKeyDown(Keys.Right))
                {
                    keyPressFlag_Right += 1;
                    if (keyPressFlag_Right % 5 == 0)
                    {
                        gameView.moveShapeRight();
                        keyPressFlag_Right = 0;
                    }
                }

                //down movements
                //we only want the peice to move one unit when a key is pressed for x period of time				
                if (keyboardState.IsKeyUp(Keys.Down))
                {
                    // On release the counter is set to 2, so the first soft drop happens on the
                    // next frame and then every 3 frames.
                    keyPressFlag_Down = 2;
                }
                if (keyboardState.IsKeyDown(Keys.Down))
                {
                    keyPressFlag_Down += 1;
                    if (keyPressFlag_Down % 3 == 0)
                    {
                        gameView.moveShapeDown();
                        keyPressFlag_Down = 0;
                    }
                }

                //esc key to pause the game
                if (keyboardState.IsKeyUp(Keys.Escape))
                {
                    keyPressFlag_Escape = true;
                }
                if (keyboardState.IsKeyDown(Keys.Escape))
                {
                    if (keyPressFlag_Escape)
                    {
                        // The flag is cleared at the same moment the mode changes. The pause block
                        // runs later in this same Update, and without the cleared flag it would
                        // read the same press and go straight to the menu.
                        gameMode = 2;
                        keyPressFlag_Escape = false;
                    }
                }
            }
            if (gameMode == 2)
            {
                //resume the game
                if (keyboardState.IsKeyDown(Keys.Enter))
                {
                    // Enter is not edge-checked here. Holding it through the resume cannot restart
                    // the game, because mode 0 is not checked again in this frame.
                    gameMode = 1;
                }

                //esc key to go back to the menu
                if (keyboardState.IsKeyUp(Keys.Escape))
                {
                    keyPressFlag_Escape = true;
                }
                if (keyboardState.IsKeyDown(Keys.Escape))
                {
                    if (keyPressFlag_Escape)
                    {
                        // Returning to the menu keeps the current board. Enter in the menu starts
                        // a new game from selectedLevel.
                        gameMode = 0;
                        keyPressFlag_Escape = false;
                    }
                }
            }
            if (gameMode == 3)
            {
                //set a new game with the active level
                if (keyboardState.IsKeyDown(Keys.Enter))
                {
                    // Restarts at the level chosen in the menu, not at the level reached in the
                    // game that just ended.
                    gameView.newGame(selectedLevel);
                    gameMode = 1;
                }

                //esc key to go back to the menu
                if (keyboardState.IsKeyUp(Keys.Escape))
                {
                    keyPressFlag_Escape = true;
                }
                if (keyboardState.IsKeyDown(Keys.Escape))
                {
                    if (keyPressFlag_Escape)
                    {
                        gameMode = 0;
                        keyPressFlag_Escape = false;
                    }
                }

            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {

            GraphicsDevice.Clear(Color.CornflowerBlue);

            //draw the sprite
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            if (gameMode == 0)
            {
                //draw the splash bg
                spriteBatch.Draw(splash.texture, splash.position, Color.White);
                drawLevelSelect();

            }
            else if (gameMode == 1)
            {
                //draw the game bg background
                spriteBatch.Draw(bg.texture, bg.position, Color.White);
                gameView.drawBoard(1);
                gameView.drawScore();

                //if game is over change to mode 3
                if (gameView.gameOver == true)
                {
                    // The switch to game over is made during drawing, after drawBoard has stepped
                    // the falling shape that may have ended the game.
                    gameMode = 3;
                }
            }
            else if (gameMode == 2)
            {
                //draw the game bg background
                spriteBatch.Draw(bg.texture, bg.position, Color.White);
                gameView.drawBoard(2);
                gameView.drawScore();
            }
            else if (gameMode == 3)
            {
                //draw the game bg background
                spriteBatch.Draw(bg.texture, bg.position, Color.White);
                gameView.drawBoard(3);
                gameView.drawScore();
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        private void drawLevelSelect()
        {

            //draw the string on the score panels
            Color selectedColor;
            for (int x = 1; x < 10; x++)
            {
                if (x == selectedLevel)
                {
                    selectedColor = Color.LightGreen;
                }
                else
                {
                    selectedColor = Color.White;
                }
                // Levels 1 to 9 are placed 20 pixels apart. The selected level is highlighted in
                // green.
                spriteBatch.DrawString(this.regularFont, (" " + x), new Vector2(45 + (x * 20), 320), selectedColor);
            }

        }
    }
}
