/*
 * Lets the player rebind keys. The constructor copies the current bindings in
 * VirtualKeyboard.BindedKeys groups 0, 1 and 2 into key-bind items. On OK, every item's key is
 * written back by index, the controls config is saved, and several game systems re-read their keys
 * before the panel closes. Cancel asks for confirmation through a yes/no sub-panel and closes
 * without writing anything.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.MenuControls.ControlEvents;

namespace SFD.MenuControls
{
    public class KeyBindPanel : Panel
    {
        KeyBindMenuItem[] p1Keys;
        KeyBindMenuItem[] p2Keys;
        KeyBindMenuItem[] miscKeys;
        public override void MouseClick(Rectangle mouseSelection)
        {
            // Mouse clicks are ignored while any KeyBindMenuItem holds hard focus, so a click
            // cannot change the menu during that state.
            if (KeyBindMenuItem.HasHardFocus)
            {
                return;
            }
            base.MouseClick(mouseSelection);
        }
        public KeyBindPanel() : base(LanguageHelper.GetText("menu.settings.keyBindings"), 500, 550)
        {
            //Add misc keys
            List<VirtualKey> list = VirtualKeyboard.BindedKeys[0];
            // Each array follows the order of its bound list; ok relies on this to write every key
            // back to the same index.
            miscKeys = new KeyBindMenuItem[list.Count];
            for (int i = 0; i < miscKeys.Length; ++i)
            {
                miscKeys[i] = new KeyBindMenuItem(list[i].KeyName);
                miscKeys[i].SetSelectedKey((Keys)list[i].PhysicalKeyValue);
            }

            //Add player 1 keys
            list = VirtualKeyboard.BindedKeys[1];
            p1Keys = new KeyBindMenuItem[list.Count];
            for (int i = 0; i < p1Keys.Length; ++i)
            {
                p1Keys[i] = new KeyBindMenuItem(list[i].KeyName);
                p1Keys[i].SetSelectedKey((Keys)list[i].PhysicalKeyValue);
            }

            //Add player 2 keys
            list = VirtualKeyboard.BindedKeys[2];
            // Player 2 items are built but never added to the menu, so ok writes back the same
            // values loaded here.
            p2Keys = new KeyBindMenuItem[list.Count];
            for (int i = 0; i < p2Keys.Length; ++i)
            {
                p2Keys[i] = new KeyBindMenuItem(list[i].KeyName);
                p2Keys[i].SetSelectedKey((Keys)list[i].PhysicalKeyValue);
            }

            //Add menu
            Menu m = new Menu(new Vector2(0, 50), Width, Height - 50, this, new MenuItem[] { });

            // The menu shows player 1 keys, then misc keys, then OK and Cancel buttons after an
            // empty separator.
            m.Add(new MenuItemSeparator(LanguageHelper.GetText("general.player1")));
            for (int i = 0; i < p1Keys.Length; i++)
            {
                m.Add(p1Keys[i]);
            }

            m.Add(new MenuItemSeparator(LanguageHelper.GetText("general.misc")));
            for (int i = 0; i < miscKeys.Length; ++i)
            {
                m.Add(miscKeys[i]);
            }

            m.Add(new MenuItemSeparator(""));
            m.Add(new MenuItemButton(LanguageHelper.GetText("button.ok").ToUpper(), new SFD.MenuControls.ControlEvents.ChooseEvent(this.ok), "micon_ok"));
            m.Add(new MenuItemButton(LanguageHelper.GetText("button.cancel").ToUpper(), new SFD.MenuControls.ControlEvents.ChooseEvent(this.cancel), "micon_cancel"));
            members.Add(m);

            GC.Collect();
        }

        public void ok(object sender)
        {
            for (int i = 0; i < miscKeys.Length; i++)
            {
                // The indices line up because each array was built from this same list in the
                // constructor.
                VirtualKeyboard.BindedKeys[0][i].PhysicalKeyValue = (int)miscKeys[i].GetSelectedKey();
            }
            for (int i = 0; i < p1Keys.Length; i++)
            {
                VirtualKeyboard.BindedKeys[1][i].PhysicalKeyValue = (int)p1Keys[i].GetSelectedKey();
            }
            for (int i = 0; i < p2Keys.Length; i++)
            {
                VirtualKeyboard.BindedKeys[2][i].PhysicalKeyValue = (int)p2Keys[i].GetSelectedKey();
            }
            // Bindings are saved before the dependent systems re-read their keys, and the panel
            // closes last.
            SFDConfig.SaveConfig(SFDConfigSaveMode.Controls);

            GameChat.InitializeKeys();
            GameplayTips.InitializeKeys();
            Camera.InitializeKeys();
            GameSFD.InitializeKeys();
            GameMenu.InitializeKeys();
            ParentPanel.CloseSubPanel();
        }

        private void cancel(object sender)
        {
            // Cancel only asks. doCancel closes this panel through its parent; closeDialog closes
            // just the confirmation sub-panel.
            OpenSubPanel(new ConfirmYesNoPanel(LanguageHelper.GetText("menu.settings.confirmcancel"), LanguageHelper.GetText("general.yes"), LanguageHelper.GetText("general.no"), new ChooseEvent(this.doCancel), new ChooseEvent(this.closeDialog)));
        }

        private void doCancel(object sender)
        {
            ParentPanel.CloseSubPanel();
        }

        private void closeDialog(object sender)
        {
            CloseSubPanel();
        }

        public override void KeyPress(Microsoft.Xna.Framework.Input.Keys key)
        {
            // Escape opens the cancel confirmation only when no sub-panel is open; otherwise the
            // base Panel handles the key.
            if (subPanel == null && key == Keys.Escape)
            {
                cancel(null);
            }
            else
            {
                base.KeyPress(key);
            }
        }
    }
}
