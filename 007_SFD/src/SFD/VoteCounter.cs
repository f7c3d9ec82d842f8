/*
 * Draws a centered row of vote boxes, checked for votes cast and empty for the rest, 32 pixels
 * above the five-sixths height line. PositionElements has to run before Draw, because it sets the
 * row's center and top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.Tiles;

namespace SFD
{
    class VoteCounter
    {
        Texture2D[] vote;

        int posX;
        int posY;

        Rectangle destArea;

        /*
        Basic constructor
        */
        public VoteCounter(GameSFD game)
        {
            // Index 0 is the checked box and 1 is the empty box; Draw picks textures by this
            // index.
            vote = new Texture2D[2];

            vote[0] = Textures.GetTexture("VoteBoxChecked");
            vote[1] = Textures.GetTexture("VoteBox");

            int size = 2;

            // Each box is drawn at twice its texture size.
            destArea = new Rectangle(0, 0,
                vote[0].Width * size, vote[1].Height * size);
        }

        /*
        Dispose the object
        */
        internal void Dispose()
        {
            if (vote != null)
            {
                vote[0] = null;
                vote[1] = null;
                vote = null;
            }
        }

        /*
         Positions and sizes gui-elements according to the current game resolution.
         */
        public void PositionElements()
        {
            posX = GameSFD.WIDTH / 2;
            posY = GameSFD.HEIGHT*5 / 6 - 32;

            destArea.Y = posY;
        }

        /*
        Resets the vote counter
        */
        public void Reset()
        {
            
        }

        /*
        Draws the vote boxes
        */
        public void Draw(SpriteBatch spriteBatch, int votes, int maxVotes)
        {
            for (int i = 0; i < maxVotes; i++)
            {
                // Boxes step by their width plus 4 and are offset around posX by half the count:
                // with 4 boxes of width 16, the left edges are at posX -40, -20, 0 and 20.
                destArea.X = posX + (int)((i - maxVotes / 2f) * (destArea.Width + 4));
                // The first votes boxes are drawn checked.
                int colorIndex = votes > i ? 0 : 1;
                spriteBatch.Draw(vote[colorIndex], destArea, Color.White);
            }
        }
    }
}
