/*
 * Checks moves, landing, rotation, scoring, gravity, game over and the best score by calling
 * View's methods directly, with no Game running. Each test starts from a fresh best-score folder
 * and a new game at level 1. It keeps View's own board array to plant settled blocks in, and swaps
 * in hand-drawn pieces through activeShape and pendingShape. Board cells are indexed [column, row]
 * like a piece's matrix, 14 columns by 20 rows, with row 19 on the floor.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tetris.Tests
{
    //the rules of play, through View as Game1 calls it
    public class ViewTests
    {
        readonly View view;
        readonly int[,] board;

        public ViewTests()
        {
            Reach.NewStore();
            view = new View(null, null, null);
            view.newGame(1);
            // This is the array View itself works on, so writes here act as settled blocks for its
            // next move.
            board = Reach.Get<int[,]>(view, "gameBoard");
        }

        //a piece drawn as rows of its 4x4 box, with matrix[0,0] on board cell (x, y)
        static shape Piece(int x, int y, params string[] rows)
        {
            // new shape() picks a random piece and sets a position; both are overwritten below.
            shape piece = new shape();
            piece.matrix = new int[4, 4];
            // Rows may be fewer or shorter than four; the cells they leave out stay 0.
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    piece.matrix[c, r] = rows[r][c] == '#' ? 1 : 0;
            piece.position = new Vector2(x, y);
            return piece;
        }

        shape Active(shape piece)
        {
            Reach.Set(view, "activeShape", piece);
            return piece;
        }

        //soft drops until the piece lands and the next one falls
        void Land()
        {
            // A landing makes the pending piece active, so the loop stops when the active piece
            // becomes it. 25 soft drops are more than the 20 rows a piece can fall.
            shape next = Reach.Get<shape>(view, "pendingShape");
            for (int i = 0; i < 25 && Reach.Get<shape>(view, "activeShape") != next; i++)
                view.moveShapeDown();
            Assert.Same(next, Reach.Get<shape>(view, "activeShape"));
        }

        [Fact]
        public void Moves_stop_at_the_walls_and_at_settled_blocks()
        {
            // This O block fills box columns 1 and 2 in rows 1 and 2.
            shape piece = Active(Piece(5, 0, "....", ".##.", ".##."));
            for (int i = 0; i < 10; i++)
                view.moveShapeLeft();
            // At X -1, box column 1 sits on board column 0.
            Assert.Equal(-1, piece.position.X);
            for (int i = 0; i < 20; i++)
                view.moveShapeRight();
            // At X 11, box column 2 sits on column 13, the last one.
            Assert.Equal(11, piece.position.X);
            board[9, 2] = 1;
            for (int i = 0; i < 10; i++)
                view.moveShapeLeft();
            // At X 8 the cells would cover columns 9 and 10 in row 2, onto the block at (9,2), so
            // the piece stops at 9.
            Assert.Equal(9, piece.position.X);
            board[13, 1] = 1;
            for (int i = 0; i < 10; i++)
                view.moveShapeRight();
            // At X 11 the row 1 cells would reach column 13, where a block now is, so the piece
            // stays at 10.
            Assert.Equal(10, piece.position.X);
        }

        [Fact]
        public void A_soft_drop_lands_on_the_floor_and_on_blocks_and_the_next_piece_falls()
        {
            Active(Piece(0, 0, "##", "##"));
            Land();
            // The first square rests on the floor in rows 18 and 19.
            Assert.Equal(new[] { 0, 0, 1, 1 }, new[] { board[0, 16], board[0, 17], board[0, 18], board[1, 19] });
            Active(Piece(1, 0, "##", "##"));
            Land();
            // The second square covers columns 1 and 2 and stops on top of the first at row 18. It
            // takes rows 16 and 17 and leaves column 2, row 18 empty under it.
            Assert.Equal(new[] { 0, 1, 1, 0 }, new[] { board[1, 15], board[1, 16], board[2, 17], board[2, 18] });
        }

        [Fact]
        public void A_rotation_past_the_floor_or_into_blocks_is_refused_and_one_at_a_wall_is_pushed_inside()
        {
            // Rotate turns box row 1 into box column 2, rows 0 to 3. At Y 18 that would reach row
            // 21, below the floor, so the matrix must stay flat.
            shape piece = Active(Piece(5, 18, "....", "####"));
            int[] flat = piece.matrix.Cast<int>().ToArray();
            view.rotateShape();
            Assert.Equal(flat, piece.matrix.Cast<int>());
            piece.position = new Vector2(5, 5);
            board[7, 8] = 1;
            view.rotateShape();
            Assert.Equal(flat, piece.matrix.Cast<int>());
            Assert.Equal(new Vector2(5, 5), piece.position);

            piece = Active(Piece(-1, 5, ".#", ".#", ".#", ".#"));
            view.rotateShape();
            Assert.Equal(0, piece.position.X);
            Assert.Equal(new[] { 1, 1, 1, 1 }, Enumerable.Range(0, 4).Select(x => piece.matrix[x, 1]));
        }

        [Fact]
        public void Each_row_of_a_landing_scores_level_times_its_place_and_the_level_rises_at_level_times_10_plus_10()
        {
            // Four rows landed at level 2 score 2 times (1+2+3+4), which is 20. They lift lines
            // from 26 to 30, the level 2 mark of 2*10+10, so the level becomes 3.
            view.newGame(2);
            Reach.Set(view, "lines", 26);
            for (int y = 16; y < 20; y++)
                for (int x = 0; x < 13; x++)
                    board[x, y] = 1;
            // A block above the full rows, which should fall four rows to (0,19) once they clear.
            board[0, 15] = 1;
            Active(Piece(13, 16, "#", "#", "#", "#"));
            view.moveShapeDown();
            Assert.Equal(20, Reach.Get<int>(view, "score"));
            Assert.Equal(30, Reach.Get<int>(view, "lines"));
            Assert.Equal(3, view.level);
            Assert.Equal(1, board[0, 19]);
            Assert.Equal(0, board[0, 15] + board[1, 19]);
        }

        [Fact]
        public void Gravity_moves_the_piece_down_after_the_levels_number_of_frames()
        {
            shape piece = Active(Piece(5, 0, "....", "###."));
            // At level 1 the piece holds its row through 45 frames and moves down on the 46th.
            for (int i = 0; i < 45; i++)
                view.drawShape();
            Assert.Equal(0, piece.position.Y);
            view.drawShape();
            Assert.Equal(1, piece.position.Y);
        }

        [Fact]
        public void A_piece_that_appears_on_settled_blocks_ends_the_game_the_flat_I_too()
        {
            Reach.Set(view, "pendingShape", Piece(5, 0, "....", "####"));
            view.addShape();
            Assert.False(view.gameOver);
            // This blocks column 8 under the next flat I.
            board[8, 1] = 1;
            Reach.Set(view, "pendingShape", Piece(5, 0, "....", "####"));
            view.addShape();
            Assert.True(view.gameOver);
        }

        [Fact]
        public void A_game_that_ends_above_the_best_score_stores_it_and_one_that_ends_lower_does_not()
        {
            // Every piece in shape has a cell at box (1,1) and is made at (5,0), so whatever piece
            // is pending meets this block and ends the game.
            board[6, 1] = 1;
            Reach.Set(view, "score", 37);
            view.addShape();
            // A new View reads the best score from the store, so this shows that 37 was written.
            Assert.Equal(37, Reach.Get<int>(new View(null, null, null), "highScore"));

            View next = new View(null, null, null);
            next.newGame(1);
            Reach.Get<int[,]>(next, "gameBoard")[6, 1] = 1;
            Reach.Set(next, "score", 12);
            next.addShape();
            Assert.True(next.gameOver);
            // 12 is below the stored 37, and 37 stays.
            Assert.Equal(37, Reach.Get<int>(new View(null, null, null), "highScore"));
        }
    }
}
