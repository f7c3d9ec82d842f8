/*
 * Draws the end-of-round screen: a blinking, centered headline chosen from the game-over data, an
 * optional wins line below it, and a vote prompt with an auto-vote countdown near the bottom. Draw
 * advances its own blink timer on each call, while UpdateTimerText and Reset set the two bottom
 * strings that Draw only reads.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;

namespace SFD
{
    class VictoryText
    {
        /// <summary>
        /// When blink is true the headline is drawn white; when false it is drawn in the status
        /// text color.
        /// </summary>
        private float blinkTimer = 0.0f;
        private bool blink = false;

        string timerText = "0";
        /// <summary>
        /// The constructor's call to Reset replaces this initial value with the tag-replaced,
        /// upper-cased text.
        /// </summary>
        string voteText = LanguageHelper.GetText("statusText.voteToContinue");
        string wins = LanguageHelper.GetText("statusText.wins");

        public VictoryText(GameSFD game)
        {
            Reset();
        }

        /*
         Positions and sizes gui-elements according to the current game resolution.
         */
        public void PositionElements()
        {
            
        }

        public void UpdateTimerText(int timeSeconds)
        {
            // The timer text is the localized autoVoteTimer string with the seconds as its
            // argument. The vote prompt is rebuilt on every call as well.
            timerText = LanguageHelper.GetText("statusText.autoVoteTimer", new string[] { timeSeconds.ToString() });
            voteText = Constants.ReplaceTextTags(LanguageHelper.GetText("statusText.voteToContinue")).ToUpper();
        }

        /*
        Resets the victory text object
        */
        public void Reset()
        {
            blinkTimer = 0.0f;
            blink = false;
            // Empty timer text means nothing shows under the vote prompt until UpdateTimerText is
            // called.
            timerText = "";
            voteText = Constants.ReplaceTextTags(LanguageHelper.GetText("statusText.voteToContinue")).ToUpper();
        }

        /*
        Draws the victory text
        */
        public void Draw(SpriteBatch spriteBatch, float elapsed, GameWorld gameWorld)
        {
            // When the timer runs out, blink flips and the next period is added: 50 for the white
            // phase and 250 for the color phase, in the units of elapsed. Adding rather than
            // assigning carries any overshoot into the next period, and the frame that flips does
            // not subtract elapsed.
            if (blinkTimer <= 0.0f)
            {
                blink = !blink;
                blinkTimer += blink ? 50.0f : 250.0f;
            }
            else
            {
                blinkTimer -= elapsed;
            }

            string text = "";
            bool drawWins = false;
            // Only Nobody, PlayerWins and TeamWins add the wins line. A type not listed here
            // leaves the text empty.
            switch(gameWorld.GameOverData.GameOverTextType)
            {
                case GameWorld.GameOverTextType.Custom:
                    text = gameWorld.GameOverData.Text;
                    break;
                case GameWorld.GameOverTextType.Nobody:
                    text = LanguageHelper.GetText("statusText.nobody");
                    drawWins = true;
                    break;
                case GameWorld.GameOverTextType.PlayerWins:
                    text = gameWorld.GameOverData.Text;
                    drawWins = true;
                    break;
                case GameWorld.GameOverTextType.TeamWins:
                    switch (gameWorld.GameOverData.Team)
                    {
                        case Team.Team1:
                            text = LanguageHelper.GetText("team.1");
                            break;
                        case Team.Team2:
                            text = LanguageHelper.GetText("team.2");
                            break;
                        case Team.Team3:
                            text = LanguageHelper.GetText("team.3");
                            break;
                        case Team.Team4:
                            text = LanguageHelper.GetText("team.4");
                            break;
                        // A team other than Team1 to Team4 is shown as independent.
                        default:
                            text = LanguageHelper.GetText("team.independent");
                            break;
                    }
                    drawWins = true;
                    break;
                case GameWorld.GameOverTextType.TimesUp:
                    text = LanguageHelper.GetText("statusText.timesup");
                    break;
            }

            DrawWithOutline(text.ToUpper(), Constants.FontBig, spriteBatch, GameSFD.HEIGHT / 5, 2.0f, blink ? Color.White : Constants.COLORS.STATUS_TEXT);

            if (drawWins)
            {
                // The wins line starts two line heights below the headline, because the headline
                // is drawn at scale 2.
                DrawWithOutline(wins, Constants.FontBig, spriteBatch, GameSFD.HEIGHT / 5 + Constants.MeasureString(Constants.FontBig, wins).Y * 2, 2.0f, blink ? Color.White : Constants.COLORS.STATUS_TEXT);
            }

            DrawWithOutline(voteText, Constants.Font1, spriteBatch, GameSFD.HEIGHT*5 / 6, 1.0f, Color.White);

            DrawWithOutline(timerText, Constants.Font1, spriteBatch, GameSFD.HEIGHT * 5 / 6 + 32, 1.0f, Constants.COLORS.MENU_ORANGE);
        }


        /*
        Helper function to draw things in the center of the screen with outlines. 
        */
        private void DrawWithOutline(string text, SpriteFont font, SpriteBatch spriteBatch, float height, float scale, Color color)
        {
            // Centers the text horizontally using its scaled size: a text 100 pixels wide at scale
            // 2 on an 800 wide screen starts at x 300. The height is used as the top y unchanged.
            Vector2 size = Constants.MeasureString(font, text) * scale;

            var pos = new Vector2(GameSFD.WIDTHf/2 - size.X/2, height);

            Constants.DrawString(spriteBatch, font, text, pos, color, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
    }
}
