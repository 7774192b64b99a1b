using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Win32;


namespace Tetris
{
    /// <summary>
    /// Owns the playfield, the falling shape, the next shape, score, lines, level and the stored
    /// best score, and draws all of them.
    /// </summary>
    class View
    {
        /// <summary>
        /// Cells are indexed [column, row], with row 0 at the top. 0 is empty, 1 is a settled
        /// block, and 3 marks where the falling shape sits in the current frame.
        /// </summary>
        private int[,] gameBoard;
        /// <summary>
        /// The board is 14 columns by 20 rows. offsetX and offsetY are the pixel position of cell
        /// (0,0) on the background image.
        /// </summary>
        private int sizeX = 14, sizeY = 20, offsetX = 13, offsetY = 57, dropSpeed = 30, dropCounter = 0, score = 0, lines = 0, highScore = 0;
        public int level = 1;
        private SpriteBatch spriteBatch;
        private SpriteFont regularFont;
        private clsSprite block;
        public bool gameOver = false;
        private shape activeShape = new shape();
        private shape pendingShape = new shape();
        private Random random = new Random();

        //game board and shapes from 1 to 7
        public View(SpriteBatch spriteBatch, clsSprite block, SpriteFont regularFont)
        {
            gameBoard = new int[sizeX, sizeY];
            this.spriteBatch = spriteBatch;
            this.regularFont = regularFont;
            this.block = block;
            highScore = getScore();
        }

        /// <summary>
        /// Promotes the preview shape to the active shape and creates a new preview. If the new
        /// active shape overlaps settled blocks, the score is saved and gameOver is raised. The
        /// screen change happens in Game1.Draw.
        /// </summary>
        public bool addShape()
        {
            activeShape = pendingShape;
            pendingShape = new shape();

            //if we spawn on stacked peices end the game
            for (int y = 0; y <= activeShape.bottomEdge(); y++)
            {
                for (int x = activeShape.leftEdge(); x <= activeShape.rightEdge(); x++)
                {
                    if (gameBoard[(x + (int)activeShape.position.X), (y + (int)activeShape.position.Y)] == 1 && activeShape.matrix[x, y] == 1)
                    {
                        //game over
                        saveScore();

                        gameOver = true;
                    }
                }
            }

            return true;
        }

        //rotate active 90degrees clockwise
        public void rotateShape()
        {

            // if this rotation colids with another game peice
            if (canRotate())
            {
                //perform the rotation
                activeShape.Rotate();

                //adjust the shapes position if it has moved off the edge of the board
                testLeftEdge();
                testRightEdge();
                testBottomEdge();
            }
        }

        /// <summary>
        /// Tests a rotated copy, shifted back inside the side walls the way testLeftEdge and
        /// testRightEdge would do it. Returns false if the copy runs past the floor or covers a
        /// settled block.
        /// </summary>
        public bool canRotate()
        {
            shape tempShape = new shape();
            tempShape.matrix = activeShape.matrix;
            tempShape.position = activeShape.position;

            tempShape.Rotate();

            if (tempShape.leftEdge() + tempShape.position.X < 0)
            {
                tempShape.position.X = -tempShape.leftEdge();
            }

            if (tempShape.rightEdge() + tempShape.position.X >= sizeX)
            {
                tempShape.position.X = sizeX - tempShape.rightEdge() - 1;
            }

            // A rotation that runs past the floor is refused outright instead of being pushed up.
            if (tempShape.bottomEdge() + tempShape.position.Y >= sizeY)
            {
                return false;
            }
            else
            {
                //if this shape is going to overlap with below peices
                for (int y = 0; y <= tempShape.bottomEdge(); y++)
                {
                    for (int x = tempShape.leftEdge(); x <= tempShape.rightEdge(); x++)
                    {
                        if (gameBoard[(x + (int)tempShape.position.X), (y + (int)tempShape.position.Y)] == 1 && tempShape.matrix[x, y] == 1)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }


        //a attempt to fix the weird rotation edge lock
        public void rotateShape2()
        {
            int x, y;
            int oldLeftEdge = activeShape.leftEdge();
            int oldRightEdge = activeShape.rightEdge();

            activeShape.Rotate();

            //if this rotation is going to move the side of the shape over another peice move it in that direction and mark that it has move and will need to rotate the last direction after
            testLeftEdge();
            testRightEdge();
            testBottomEdge();

            if (activeShape.leftEdge() != oldLeftEdge)
            {
                x = (int)activeShape.position.X;
                y = (int)activeShape.position.Y;
                //test if there is a problem
                for (int cx = 0; cx < 4; cx++)
                {
                    for (int cy = 0; cy < 4; cy++)
                    {
                        //if we find a problem move this thing right
                        if (activeShape.matrix[cx, cy] == 1 && gameBoard[(cx + x), (cy + y)] == 1)
                        {
                            //move the piece this direction
                            activeShape.position.X += 1;
                            return;
                        }
                    }
                }
            }
            if (activeShape.rightEdge() != oldRightEdge)
            {
                x = (int)activeShape.position.X;
                y = (int)activeShape.position.Y;
                //test if this shape has been pushed out of bounds
                for (int cx = 3; cx >= 0; cx--)
                {
                    for (int cy = 0; cy < 4; cy++)
                    {
                        //if we find a problem move this thing left
                        if (activeShape.matrix[cx, cy] == 1 && gameBoard[(cx + x), (cy + y)] == 1)
                        {
                            //move the piece this direction
                            activeShape.position.X -= 1;
                            return;
                        }
                    }
                }
            }
        }

        //make sure this shape is not past the left edge
        public void testLeftEdge()
        {
            // Puts the shape's leftmost filled column on column 0. For example, if leftEdge is 1,
            // position.X becomes -1.
            if (activeShape.position.X + activeShape.leftEdge() < 0)
            {
                activeShape.position.X = -activeShape.leftEdge();
            }
        }

        //make sure this shape is not past the right edge
        public void testRightEdge()
        {
            if (activeShape.rightEdge() + activeShape.position.X >= sizeX)
            {
                // Puts the rightmost filled column on the last column. With rightEdge 2, X becomes
                // 14 - 2 - 1 = 11.
                activeShape.position.X = sizeX - activeShape.rightEdge() - 1;
            }
        }

        //make sure this shape is not past the bottom edge
        public bool testBottomEdge()
        {
            // Returns true when the shape was resting past or on the floor and had to be clamped.
            // moveShapeDown treats that as landing.
            if (activeShape.bottomEdge() + activeShape.position.Y >= sizeY)
            {
                activeShape.position.Y = sizeY - activeShape.bottomEdge() - 1;
                return true;
            }
            else
                return false;
        }

        //move piece left
        public void moveShapeLeft()
        {

            // Steps left, clamps to the wall, then steps back if any filled cell now covers a
            // settled block. The move is cancelled, not pushed further.
            activeShape.position.X -= 1;
            testLeftEdge();

            int x, y;
            x = (int)activeShape.position.X;
            y = (int)activeShape.position.Y;
            //test if this shape has been moved past a peice
            for (int cx = 0; cx < 4; cx++)
            {
                for (int cy = 0; cy < 4; cy++)
                {
                    //if we find a problem move this thing right
                    if (activeShape.matrix[cx, cy] == 1 && gameBoard[(cx + x), (cy + y)] == 1)
                    {
                        //move the piece this direction
                        activeShape.position.X += 1;
                        return;
                    }
                }
            }
        }

        //move piece right
        public void moveShapeRight()
        {

            // Mirror of moveShapeLeft. Steps right, clamps, and undoes the step on overlap.
            activeShape.position.X += 1;
            testRightEdge();

            int x, y;
            x = (int)activeShape.position.X;
            y = (int)activeShape.position.Y;
            //test if this shape has been pushed out of bounds
            for (int cx = 3; cx >= 0; cx--)
            {
                for (int cy = 0; cy < 4; cy++)
                {
                    //if we find a problem move this thing left
                    if (activeShape.matrix[cx, cy] == 1 && gameBoard[(cx + x), (cy + y)] == 1)
                    {
                        //move the piece this direction
                        activeShape.position.X -= 1;
                        return;
                    }
                }
            }
        }

        //move piece down
        public void moveShapeDown()
        {

            // A shape lands in one of two ways: it reaches the floor, or it steps into a settled
            // block and is moved back up one row. Either way it is written into the board and the
            // next shape is spawned.
            activeShape.position.Y += 1;
            //test if we hit the bottom
            if (testBottomEdge())
            {
                shapeToBoard();
                addShape();
            }
            else
            {
                //test for vounds with this piece
                int x, y;
                x = (int)activeShape.position.X;
                y = (int)activeShape.position.Y;
                //test if this shape has been pushed out of bounds
                for (int cy = 3; cy >= 0; cy--)
                {
                    for (int cx = 0; cx < 4; cx++)
                    {
                        //if we find a problem move this thing up
                        if (activeShape.matrix[cx, cy] == 1 && gameBoard[(cx + x), (cy + y)] == 1)
                        {
                            //move the piece this direction
                            activeShape.position.Y -= 1;
                            shapeToBoard();
                            addShape();
                            return;
                        }
                    }
                }
            }
        }

        //if a line is completed return true
        public bool testLine()
        {
            // Scans from the bottom row up and stops at the first full row. Clears only that one
            // row per call, so shapeToBoard calls this repeatedly.
            int marked = 0;
            //on y axis looking down
            for (int y = sizeY - 1; y >= 0; y--)
            {

                //on x axis from lowest on x
                for (int x = 0; x < sizeX; x++)
                {
                    //count this line if there is something on it
                    if (gameBoard[x, y] == 1)
                    {
                        marked += 1;
                    }
                }
                //if the entire line is filled with stuff break the line and select the whole line to move down
                if (marked == sizeX)
                {
                    // Removes row y by shifting every row above it down one.
                    processLine(y);
                    return true;
                }
                //if we did not get the whole thing reset the counter and keep looking
                marked = 0;
            }
            return false;
        }

        //if passed a line for a processing move the values above it down one
        public void processLine(int Y)
        {
            for (int y = Y - 1; y >= 0; y--)
            {
                for (int x = 0; x < sizeX; x++)
                {
                    // Works from row Y-1 upward, so each row is copied before it is overwritten.
                    gameBoard[x, (y + 1)] = gameBoard[x, y];
                }
            }
            //nothing is above the top row, so it is left empty
            for (int x = 0; x < sizeX; x++)
            {
                gameBoard[x, 0] = 0;
            }
        }

        //save active to board
        public void shapeToBoard()
        {
            int x = 0, y = 0;

            for (y = 0; y < 4; y++)
            {
                for (x = 0; x < 4; x++)
                {
                    int BOARDx, BOARDy;
                    BOARDx = x + (int)activeShape.position.X;
                    BOARDy = y + (int)activeShape.position.Y;
                    // Only filled cells are written, so empty corners of the 4x4 matrix leave
                    // existing board cells unchanged.
                    if (this.activeShape.matrix[x, y] == 1)
                    {
                        gameBoard[BOARDx, BOARDy] = 1;
                    }
                }
            }
            //after we draw a shape check for lines
            //this allows for multi-row score processing
            int amountRemoved = 0;
            // Each cleared row is worth level times its place in this batch. Four rows at level 2
            // give 2+4+6+8 = 20 points.
            while (testLine())
            {
                lines += 1; //count how many lines
                amountRemoved += 1;
                scoreIncrease(level*amountRemoved);

                // The level goes up when the total line count reaches level*10+10. From level 1
                // that takes 20 lines, from level 2 it takes 30.
                if (lines >= (level*10)+10)
                {
                    level++;
                }

            }
        }

        //remember to pass a level value
        public void scoreIncrease(int amount)
        {
            score += amount;
        }

        //mark the shape before if the game is not paused
        public bool drawShape()
        {
            // Called once per frame in play. It advances the drop timer and stamps the active
            // shape onto the board as 3s.
            if (activeShape != null)
            {
                dropCounter++;
                //how many frames before the shape falls down

                if (level < 11)
                {
                    // The interval is a number of frames. Levels 1 to 10 drop every 50 - 4*level
                    // frames: 46 at level 1 and 10 at level 10.
                    if (dropCounter % (50 - (level*4)) == 0)
                    {
                        moveShapeDown();
                        dropCounter = 0;
                    }

                }
                else
                {
                    // From level 11 the interval is 32 - 2*level frames: 10 at level 11 and 2 at
                    // level 15. Math.Max keeps it at 1 from level 16 up, which also prevents a
                    // modulo by zero or by a negative number.
                    if (dropCounter % Math.Max(1, 32 - (level*2)) == 0)
                    {
                        moveShapeDown();
                        dropCounter = 0;
                    }
                }

                //mark the active shape first
                int x = 0, y = 0;
                int BOARDx = (int)activeShape.position.X;
                int BOARDy = (int)activeShape.position.Y;

                for (y = 0; y < 4; y++)
                {
                    for (x = 0; x < 4; x++)
                    {
                        //after we make sure the shape is still in bounds and has it's base set
                        //add the peice to go down
                        if (this.activeShape.matrix[x, y] == 1)
                        {
                            // Value 3 keeps the falling shape apart from settled 1s. drawBoard
                            // wipes the 3s before the next stamp, and collision tests only look
                            // for 1.
                            gameBoard[BOARDx + x, BOARDy + y] = 3;
                        }
                    }
                }
            }

            //return true if there is an active object
            return true;

        }

        //use the gameboard as a visual layer. clear and repaint it each frame
        public void drawBoard(int gameMode)
        {

            int x = 0, y = 0;
            // gameMode 1 is play, 2 is pause and 3 is game over. In pause and game over the board
            // is not redrawn and the shape does not fall, so only text is drawn.
            if (gameMode == 1)
            {
                //clear all previous active peices on gameboard
                for (y = 0; y < sizeY; y++)
                {
                    for (x = 0; x < sizeX; x++)
                    {
                        // The 3s must be removed before drawShape runs. Otherwise the positions
                        // from earlier frames would remain as a trail.
                        if (gameBoard[x, y] == 3)
                        {
                            gameBoard[x, y] = 0;
                        }
                    }
                }

                //generate the map spot for active
                drawShape();

                for (y = 0; y < sizeY; y++)
                {
                    for (x = 0; x < sizeX; x++)
                    {
                        if (gameBoard[x, y] == 1)
                        {
                            // Each cell is 16 pixels. Cell (2,3) is drawn at (2*16+13, 3*16+57) =
                            // (45, 105).
                            block.position.X = (x * 16) + offsetX;
                            block.position.Y = (y * 16) + offsetY;
                            spriteBatch.Draw(block.texture, block.position, Color.White);
                        }
                        else if (gameBoard[x, y] > 1)
                        {
                            block.position.X = (x * 16) + offsetX;
                            block.position.Y = (y * 16) + offsetY;
                            // Any value above 1 is the falling shape, which is tinted to set it
                            // apart from settled blocks.
                            spriteBatch.Draw(block.texture, block.position, Color.Wheat);
                        }

                    }
                }

                for (y = 0; y < 4; y++)
                {
                    for (x = 0; x < 4; x++)
                    {
                        if (pendingShape.matrix[x, y] == 1)
                        {
                            // The preview shape is drawn at a fixed panel position to the right of
                            // the board.
                            block.position.X = (x * 16) + 245;
                            block.position.Y = (y * 16) + 58;
                            spriteBatch.Draw(block.texture, block.position, Color.Wheat);
                        }
                    }
                }
            }
            else if (gameMode == 2)
            {
                drawPausedText();
            }
            else if (gameMode == 3)
            {
                drawGameOverText();
            }

        }

        public void drawScore()
        {

            //draw the string on the score panels
            spriteBatch.DrawString(this.regularFont, this.score.ToString(), new Vector2(245, 153), Color.LightGreen);
            spriteBatch.DrawString(this.regularFont, this.level.ToString(), new Vector2(245, 213), Color.LightGreen);
            spriteBatch.DrawString(this.regularFont, this.highScore.ToString(), new Vector2(245, 272), Color.LightGreen);
            spriteBatch.DrawString(this.regularFont, this.lines.ToString(), new Vector2(245, 332), Color.LightGreen);

        }

        public void drawPausedText()
        {
            //draw the string on the score panels
            spriteBatch.DrawString(this.regularFont, "PAUSED", new Vector2(83, 115), Color.White);
            spriteBatch.DrawString(this.regularFont, "Press Enter to Resume", new Vector2(17, 153), Color.White);
            spriteBatch.DrawString(this.regularFont, "Press Esc for Menu", new Vector2(22, 173), Color.White);
        }

        public void drawGameOverText()
        {
            //draw the string on the score panels
            spriteBatch.DrawString(this.regularFont, "GAME OVER", new Vector2(75, 115), Color.White);
            spriteBatch.DrawString(this.regularFont, "Press Enter to Resume", new Vector2(17, 153), Color.White);
            spriteBatch.DrawString(this.regularFont, "Press Esc for Menu", new Vector2(22, 173), Color.White);
        }

        /// <summary>
        /// Clears the board and both shapes, then calls addShape so the preview becomes active
        /// immediately and a new preview is created.
        /// </summary>
        public void newGame(int gameLevel)
        {
            gameOver = false;
            level = gameLevel;
            score = 0;
            lines = 0;

            //clear the gameboard
            for (int y = 0; y < sizeY; y++)
            {
                for (int x = 0; x < sizeX; x++)
                {
                    gameBoard[x, y] = 0;
                }
            }

            activeShape = new shape();
            pendingShape = new shape();

            addShape();
        }

        public int getScore()
        {
            // The best score is kept per Windows user under HKEY_CURRENT_USER. The key is created
            // the first time it is needed, so later reads find it.
            RegistryKey rKey = Registry.CurrentUser.OpenSubKey(@"Software\Tetris\HighScore");
            if (rKey == null)
            {
                rKey = Registry.CurrentUser.CreateSubKey(@"Software\Tetris\HighScore");
            }

            //get the score from the registry
            object value = rKey.GetValue("score");
            rKey.Close();
            if (value != null)
            {
                // The value is stored by saveScore as an int, so it is unboxed here directly.
                return (int)value;
            }
            else
                return 0;
        }

        public void saveScore()
        {
            // Reads the stored value again rather than using the cached highScore. Only a strictly
            // higher score is written.
            if (score > getScore())
            {
                // The key is opened writable. getScore, called just above, has already created it
                // if it did not exist.
                RegistryKey rKey = Registry.CurrentUser.OpenSubKey(@"Software\Tetris\HighScore", true);

                highScore = this.score;
                rKey.SetValue("score", this.score);
                rKey.Close();
            }
        }
    }
}
