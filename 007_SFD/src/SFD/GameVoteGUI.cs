/*
 * Draws the vote panel at the left of the screen. IncomingVote sizes the panel from the vote text
 * wrapped to 300 pixels, the key labels, the alternative texts and a timer line, and keeps the
 * layout in fields. Draw slides the panel in over the first 500 ms of the vote and holds it at x =
 * 12. After AnswerSelected, or once Update sees the vote removed, the panel waits 1000 ms and then
 * slides out over 500 ms. The countdown assumes a 30-second vote, measured from AliveTime.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace SFD
{
    public class GameVoteGUI
    {
        private const int m_MAX_WIDTH = 300;
        private string m_timerText = "";
        /// <summary>
        /// Widest key label plus a 10-pixel gap; alternative texts are drawn at this x offset.
        /// </summary>
        private int m_keyWidth;
        private int m_width;
        private int m_height;
        private List<string> m_voteDescriptionRows;
        private bool m_slideOut;
        /// <summary>
        /// Milliseconds since the slide-out started; it grows only inside Draw.
        /// </summary>
        private float m_slideOutTime;

        public GameVoteGUI()
        {
        }

        /// <summary>
        /// Resets the layout and animation state, then measures the panel. Height is 20 per
        /// description row, plus 2, plus 20 per alternative, plus 20 for the timer. Example: 2 rows
        /// and 3 alternatives give 40 + 2 + 60 + 20 = 122.
        /// </summary>
        public void IncomingVote(GameVote gameVote)
        {
            m_keyWidth = 0;
            m_width = 0;
            m_height = 0;
            m_slideOut = false;
            m_slideOutTime = 0f;
            m_timerText = "";

            m_voteDescriptionRows = GameChat.WrapText(gameVote.GetText(), m_MAX_WIDTH);

            int textWidth;
            foreach (string row in m_voteDescriptionRows)
            {
                textWidth = (int)Math.Round(Constants.MeasureString(Constants.Font1, row).X);
                if (textWidth > m_width)
                    m_width = textWidth;
                m_height += 20;
            }

            m_height += 2;

            int keyWidth;
            foreach (var alternative in gameVote.Alternatives)
            {
                keyWidth = (int)Math.Round(Constants.MeasureString(Constants.Font1, alternative.GetVoteKey().GetKeyVisualName()).X) + 10;
                if (keyWidth > m_keyWidth)
                    m_keyWidth = keyWidth;
            }

            foreach (var alternative in gameVote.Alternatives)
            {
                textWidth = (int)Math.Round(Constants.MeasureString(Constants.Font1, alternative.GetText()).X) + m_keyWidth;
                if (textWidth > m_width)
                    m_width = textWidth;
                m_height += 20;
            }

            //timer
            {
                // The timer is measured with a "000" placeholder, so the panel fits a three-digit
                // seconds count.
                textWidth = (int)Math.Round(Constants.MeasureString(Constants.Font1, LanguageHelper.GetText("vote.timeremaining.seconds", "000")).X);
                if (textWidth > m_width)
                    m_width = textWidth;
                m_height += 20;
            }
        }

        public void AnswerSelected(GameVote gameVote, GameVoteAlternative alternativeSelected)
        {
            m_slideOut = true;
        }

        public void Update(GameVote gameVote, float ms)
        {
            if (gameVote.IsRemoved)
                m_slideOut = true;
        }

        public void Draw(GameVote gameVote, float ms)
        {
            // Pixels per millisecond that move the panel across width + 12 in 500 ms. Example:
            // width 200 gives 212 / 500 = 0.424, so at AliveTime 250 the panel sits at -200 + 106
            // = -94.
            float updateSpeed = (m_width + 12) / 500f; //width (+ space from edge) / time spent sliding in/out
            float drawPosX = 0f;
            float drawPosY = 75f;

            float timeLeft = 30000f - gameVote.AliveTime;
            // The vote counts as finished when its 30 s run out, it is removed, or an answer is
            // selected.
            bool finished = timeLeft <= 0f || gameVote.IsRemoved || gameVote.SelectedAlternative != null;

            if (gameVote.AliveTime < 500)
            {
                drawPosX = -m_width + gameVote.AliveTime * updateSpeed;
            }
            else
            {
                if (m_slideOut)
                {
                    // Slide-out phases: up to 1000 ms the panel holds at 12, from 1000 to 1500 ms
                    // it slides left, and past 1500 ms it parks at -m_width, where the slide ends.
                    if (m_slideOutTime > 1500)
                    {
                        drawPosX = -m_width;
                    }
                    else if (m_slideOutTime > 1000)
                    {
                        m_slideOutTime += ms;
                        drawPosX = 12 - (m_slideOutTime - 1000) * updateSpeed;
                    }
                    else
                    {
                        m_slideOutTime += ms;
                        drawPosX = 12;
                    }
                }
                else
                    drawPosX = 12;
            }

            Rectangle drawBounds = new Rectangle((int)drawPosX, (int)drawPosY, m_width, m_height);
            // Inflating adds a 4-pixel margin around the text on every side.
            drawBounds.Inflate(4, 4);
            GameSFD.Handle.SpriteBatch.Draw(Constants.WhitePixel, drawBounds, Constants.COLORS.MENU_BLACK_ALPHA);

            Vector2 vectorPos = new Vector2(drawPosX, drawPosY - 2);
            foreach (var row in m_voteDescriptionRows)
            {
                Constants.DrawString(GameSFD.Handle.SpriteBatch, Constants.Font1, row, vectorPos, Constants.COLORS.YELLOW);
                vectorPos.Y += 20;
            }

            vectorPos.Y += 2;
            Color altColor;
            foreach (var alternative in gameVote.Alternatives)
            {
                //reset color for each alt
                altColor = Color.LightGray;
                if (finished)
                {
                    // Once the vote is finished, only the selected alternative stays light gray;
                    // the others dim to gray.
                    altColor = gameVote.SelectedAlternative == alternative ? Color.LightGray : Color.Gray;
                }
                Constants.DrawString(GameSFD.Handle.SpriteBatch, Constants.Font1, alternative.GetVoteKey().GetKeyVisualName(), new Vector2(vectorPos.X, vectorPos.Y), altColor);
                Constants.DrawString(GameSFD.Handle.SpriteBatch, Constants.Font1, alternative.GetText(), new Vector2(vectorPos.X + m_keyWidth, vectorPos.Y), altColor);
                vectorPos.Y += 20;
            }

            // After finishing, the timer text keeps its last value. Example: 12400 ms left rounds
            // to "12".
            if (!finished)
            {
                m_timerText = LanguageHelper.GetText("vote.timeremaining.seconds", Math.Round(timeLeft / 1000f).ToString());
            }

            Constants.DrawString(GameSFD.Handle.SpriteBatch, Constants.Font1, m_timerText, new Vector2(vectorPos.X, vectorPos.Y), Color.Gray);
        }

        public void VoteOver(GameVote gameVote)
        {
        }

        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Repeated calls return early after the first.
        /// </summary>
        public void Dispose()
        {
            if (this.IsDisposed)
                return;
            this.IsDisposed = true;

            m_voteDescriptionRows = null;
        }
    }
}
