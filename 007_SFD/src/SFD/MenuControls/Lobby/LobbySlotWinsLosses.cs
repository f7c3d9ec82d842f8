/*
 * A lobby slot that draws a centered count and, while selected, a tooltip of win and loss
 * statistics. The tooltip is built when the slot gains focus and disposed when it loses focus,
 * through the GotFocus and LostFocus events that Element.SetFocus raises. Its text rows are reused
 * when the three totals match those seen at the previous build. Its width is measured once and
 * shared by every instance.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SFD.MenuControls
{
    public class LobbySlotWinsLosses : LobbySlot
    {
        public int Count;
        public int TotalGames, TotalWins, TotalLosses;
        public TooltipPanel TooltipPanel;
        
        /// <summary>
        /// These hold the totals used at the last tooltip build. They start at -1, so the first
        /// focus builds fresh rows for any non-negative totals.
        /// </summary>
        private int m_scoreTooltipCache_totalGames = -1;
        private int m_scoreTooltipCache_totalWins = -1;
        private int m_scoreTooltipCache_totalLosses = -1;
        private string[] m_scoreTooltipRows;
        /// <summary>
        /// This field is static, so one measured width serves all instances; zero or less means it
        /// has not been measured yet.
        /// </summary>
        private static int m_scoreTooltipWidth;

        public LobbySlotWinsLosses(Vector2 localPosition, int width, Panel parentPanel)
            : base(localPosition, width, parentPanel)        
        {
            // These events fire only on the None to Selected and Selected to None changes in
            // Element.SetFocus, so the tooltip's life follows those changes.
            this.GotFocus += new GotFocusEvent(HandleGotFocus);
            this.LostFocus += new LostFocusEvent(HandleLostFocus);
        }

        public override void Draw(SpriteBatch spriteBatch, float elapsed)
        {
            base.Draw(spriteBatch, elapsed);

            if (Constants.Font1 != null && this.Enabled)
            {
                Vector2 sz = Constants.MeasureString(Constants.Font1, this.Count.ToString());
                Vector2 p = new Vector2(this.Area.Center.X - sz.X * 0.5f, this.Area.Center.Y - sz.Y * 0.5f);
                Constants.DrawString(spriteBatch, Constants.Font1, this.Count.ToString(), p, Color.White);
            }

            // The tooltip shows only while the slot is Selected; a slot moved to HardFocus keeps
            // its tooltip but does not draw it.
            if (this.Focus == Focus.Selected && this.TooltipPanel != null)
            {
                this.TooltipPanel.Draw(spriteBatch, elapsed);
            }
        }

        private void HandleGotFocus()
        {
            if (Constants.Font1 != null && this.Enabled)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Building tooltip");

                string[] rows = null;
                // The previous rows are reused when no total has changed since the last build.
                if (TooltipIsCached())
                {
                    rows = this.m_scoreTooltipRows;
                }
                else
                {
                    // The win ratio is wins over games rounded to two places: 7 wins in 9 games
                    // gives 0.78. Zero games shows 0 instead of dividing by zero.
                    rows = new string[] 
                    { 
                        string.Format("{0}: {1}", LanguageHelper.GetText("menu.scoreboard.totalgames"), this.TotalGames),
                        string.Format("{0}: {1}", LanguageHelper.GetText("menu.scoreboard.totalwins"), this.TotalWins),
                        string.Format("{0}: {1}", LanguageHelper.GetText("menu.scoreboard.totallosses"), this.TotalLosses),
                        string.Format("{0}: {1}", LanguageHelper.GetText("menu.scoreboard.winratio"), (this.TotalGames == 0 ? 0 : Math.Round((float)this.TotalWins / (float)this.TotalGames, 2))),
                    };
                }
                // Recording the totals used here lets the next focus gain reuse these rows unless
                // a total changes.
                this.m_scoreTooltipRows = rows;
                this.m_scoreTooltipCache_totalGames = this.TotalGames;
                this.m_scoreTooltipCache_totalWins = this.TotalWins;
                this.m_scoreTooltipCache_totalLosses = this.TotalLosses;

                // A new TooltipPanel is created on every focus gain, even when the rows are
                // reused.
                this.TooltipPanel = new TooltipPanel(this, rows, GetScoreTooltipWidth());
            }
        }

        private bool TooltipIsCached()
        {
            return (this.m_scoreTooltipCache_totalGames == this.TotalGames &&
                    this.m_scoreTooltipCache_totalWins == this.TotalWins &&
                    this.m_scoreTooltipCache_totalLosses == this.TotalLosses);
        }

        private int GetScoreTooltipWidth()
        {
            if (LobbySlotWinsLosses.m_scoreTooltipWidth <= 0)
            {
                // The rows are measured with "XX" and "XX.XX" in place of the numbers, so the
                // width depends only on the localized labels and the font.
                string[] rows = new string[] 
                    { 
                        string.Format("{0}: {1}", LanguageHelper.GetText("menu.scoreboard.totalgames"), "XX"),
                        string.Format("{0}: {1}", LanguageHelper.GetText("menu.scoreboard.totalwins"), "XX"),
                        string.Format("{0}: {1}", LanguageHelper.GetText("menu.scoreboard.totallosses"), "XX"),
                        string.Format("{0}: {1}", LanguageHelper.GetText("menu.scoreboard.winratio"), "XX.XX"),
                    };

                float w = 0f;
                foreach (var r in rows)
                {
                    w = Math.Max(w, Constants.MeasureString(Constants.Font1, r).X);
                }

                // The width is the widest row plus 16 pixels of padding: a widest row of 120.4
                // rounds to 120, giving 136.
                LobbySlotWinsLosses.m_scoreTooltipWidth = (int)Math.Round(w, 0) + 16;
            }
            return LobbySlotWinsLosses.m_scoreTooltipWidth;
        }

        private void HandleLostFocus()
        {
            // Disposing and clearing the tooltip stops Draw from showing it and makes the next
            // focus gain build a new one.
            if (this.TooltipPanel != null)
            {
                this.TooltipPanel.Dispose();
                this.TooltipPanel = null;
            }
        }
    }
}
