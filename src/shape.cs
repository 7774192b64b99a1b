using System;
using Microsoft.Xna.Framework;

namespace Tetris
{
    /// <summary>
    /// One falling piece of four cells: I, O, T, S, Z, J or L, picked at random when it is made.
    /// </summary>
    class shape
    {
        private static Random random = new Random();

        /// <summary>
        /// 4x4 cells indexed [column, row], 1 filled and 0 empty.
        /// </summary>
        public int[,] matrix;
        /// <summary>
        /// The board cell where matrix[0,0] sits.
        /// </summary>
        public Vector2 position;

        //the seven pieces, each drawn as rows of a 4x4 box
        private static string[][] pieces =
        {
            new string[] { "....", "####", "....", "...." }, //I
            new string[] { "....", ".##.", ".##.", "...." }, //O
            new string[] { "....", "###.", ".#..", "...." }, //T
            new string[] { "....", ".##.", "##..", "...." }, //S
            new string[] { "....", "##..", ".##.", "...." }, //Z
            new string[] { "....", "###.", "..#.", "...." }, //J
            new string[] { "....", "###.", "#...", "...." }  //L
        };

        //pick a piece and start it in the top row over the middle of the 14 column board
        public shape()
        {
            string[] rows = pieces[random.Next(pieces.Length)];
            matrix = new int[4, 4];
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 4; x++)
                {
                    if (rows[y][x] == '#')
                        matrix[x, y] = 1;
                }
            }
            position = new Vector2(5, 0);
        }

        //turn the piece 90degrees clockwise into a new array, the old one stays as it was
        public void Rotate()
        {
            int[,] turned = new int[4, 4];
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 4; x++)
                {
                    turned[3 - y, x] = matrix[x, y];
                }
            }
            matrix = turned;
        }

        //lowest column with a filled cell
        public int leftEdge()
        {
            for (int x = 0; x < 4; x++)
            {
                for (int y = 0; y < 4; y++)
                {
                    if (matrix[x, y] == 1)
                        return x;
                }
            }
            return 0;
        }

        //highest column with a filled cell
        public int rightEdge()
        {
            for (int x = 3; x >= 0; x--)
            {
                for (int y = 0; y < 4; y++)
                {
                    if (matrix[x, y] == 1)
                        return x;
                }
            }
            return 0;
        }

        //highest row with a filled cell
        public int bottomEdge()
        {
            for (int y = 3; y >= 0; y--)
            {
                for (int x = 0; x < 4; x++)
                {
                    if (matrix[x, y] == 1)
                        return y;
                }
            }
            return 0;
        }
    }
}
