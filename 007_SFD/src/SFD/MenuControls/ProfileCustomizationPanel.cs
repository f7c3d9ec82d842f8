/*
 * Lets the player edit a working copy of the player-one profile (name, gender, one item per
 * equipment layer and up to three colour levels per item) while a preview player shows the result.
 * PopulateControls builds the menu from the working profile. Item and colour events then change
 * the preview first and, on commit, the working profile. UpdateSelectableColors keeps the preview
 * colours and the colour pickers in step with the chosen items. Changing gender detaches every
 * handler, rebuilds all controls and re-equips the preview, and only OK replaces
 * Profile.Player1Profile and saves it.
 */
using SFD;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.Tiles;
using SFD.Effects;
using SFD.Objects;
using SFD.Weapons;
using SFD.States;

namespace SFD.MenuControls
{
    public class ProfileCustomizationPanel : Panel
    {
        /// <summary>
        /// Player used only for the on-screen preview; Update advances its animation and Draw
        /// renders it.
        /// </summary>
        Player m_previewPlayer;
        /// <summary>
        /// Copy of Profile.Player1Profile made in the constructor; every edit lands here, so the
        /// global profile is untouched until ok assigns this copy.
        /// </summary>
        Profile m_workingProfile;

        /// <summary>
        /// Per equipment layer (0 to 8), the items the menu offers, sorted by GameName; layers 1 to
        /// 8 begin with a null entry meaning no item, and menu value indices index straight into
        /// these lists.
        /// </summary>
        List<Item>[] m_selectableItems;
        /// <summary>
        /// Indexed by equipment layer, not by on-screen order; each item's Tag holds its layer.
        /// </summary>
        MenuItemProfile[] m_menuItems;
        MenuItemText m_menuItemName;
        MenuItemDropdown m_menuItemSex;

        Texture2D m_profileBG;

        /// <summary>
        /// Colour pickers keyed as layer + "_" + level, e.g. "5_2" for level 2 of layer 5; one is
        /// created for every layer and level, 27 in all.
        /// </summary>
        Dictionary<string, MenuItemColor> m_colorPickers;
        /// <summary>
        /// Layers listed here get neither a menu entry nor pickers in members; the list is
        /// recreated empty on every PopulateControls.
        /// </summary>
        List<int> m_unselectableLayers;

        public ProfileCustomizationPanel()
            : base(LanguageHelper.GetText("menu.customize"), 400, 550)
        {
            // The preview starts from the copied profile in the idle animation, so Update only has
            // to advance it.
            m_previewPlayer = new Player(GameSFD.Handle, null, null, GameOwnerEnum.Client);            
            m_workingProfile = Profile.Copy(Profile.Player1Profile);
            m_previewPlayer.ApplyProfile(m_workingProfile, true);
            m_previewPlayer.SetAnimation(Animation.Idle, PlayerAction.Idle);

            PopulateControls();
        }

        /// <summary>
        /// Builds, or after a gender change rebuilds, the whole control set from m_workingProfile.
        /// members ends up holding the menu first and then the colour pickers in creation order, so
        /// an id read from members.Count before an Add is the index that control will get.
        /// </summary>
        void PopulateControls()
        {
            members.Clear();

            int i = 0;
            m_unselectableLayers = new List<int>();
            m_colorPickers = new Dictionary<string, MenuItemColor>();
            // Collects the equipable items of each of the 9 layers for the profile's current
            // gender items; the capacity leaves room for the null entry inserted below.
            m_selectableItems = new List<Item>[9];
            for (int j = 0; j < 9; j++)
            {
                List<Item> items = Items.GetEquipableItems(m_workingProfile.GenderItems, j);
                m_selectableItems[j] = new List<Item>(items.Count + 1);
                m_selectableItems[j].AddRange(items);
            }
            //Add null item to all layers but the first
            for (int j = 0; j < 9; j++)
            {
                m_selectableItems[j].Sort((item1, item2) => {
                    return item1.GameName.CompareTo(item2.GameName);
                }
                );
                if (j != 0)
                {
                    m_selectableItems[j].Insert(0, null);
                }
            }

            // The menu fills the panel below a 150-pixel top strip and leaves 100 pixels on the
            // right for the picker columns.
            Menu menu = new Menu(new Vector2(0, 150), Width - 100, Height - 150, this);
            members.Add(menu);

            // Keeps whatever name was already typed when the controls are rebuilt, falling back to
            // the profile name only on the first build.
            string nameValue = m_menuItemName != null ? m_menuItemName.Value : m_workingProfile.Name;
            m_menuItemName = new MenuItemText(LanguageHelper.GetText("menu.customize.name"), nameValue);
            // Two separate checks: the set validator runs the full Profile.ValidateName, the plain
            // validator only blocks trailing double spaces.
            m_menuItemName.TextSetValidationItem.TextValidationEvent += new TextValidationEvent(TextSetValidationItem_TextSetValidationEvent);
            m_menuItemName.TextValidationItem.TextValidationEvent += new TextValidationEvent(TextSetValidationItem_TextValidationEvent);
            menu.Add(m_menuItemName);

            m_menuItemSex = new MenuItemDropdown(LanguageHelper.GetText("general.gender").ToUpper(), new string[]{
                    LanguageHelper.GetText("general.gender.male").ToString(),
                    LanguageHelper.GetText("general.gender.female").ToString()
                });
            // Dropdown index 0 is male and 1 is female; the gender handler reads ValueId with the
            // same mapping.
            int sexValue = m_workingProfile.Gender == Player.GenderType.Male ? 0 : 1;
            m_menuItemSex.SetStartValue(sexValue);
            m_menuItemSex.ValueSelectedEvent += new MenuItemValueChangedEvent(m_menuItemSex_ValueSelectedEvent);
            menu.Add(m_menuItemSex);

            int row = 0;
            m_menuItems = new MenuItemProfile[9];
            // j is the on-screen row order and i the equipment layer it shows, so rows come out as
            // layers 0, 8, 5, 1, 7, 3, 2, 4, 6.
            for (int j = 0; j < m_menuItems.Length; j++)
            {
                switch (j)
                {
                    case 0: i = 0; break;
                    case 1: i = 8; break;
                    case 2: i = 5; break;
                    case 3: i = 1; break;
                    case 4: i = 7; break;
                    case 5: i = 3; break;
                    case 6: i = 2; break;
                    case 7: i = 4; break;
                    case 8: i = 6; break;
                    default: i = 0; break;
                }

                // Display names line up one-to-one with m_selectableItems[i], the null entry shown
                // as the localized none text.
                string[] names = new string[m_selectableItems[i].Count];
                for (int k = 0; k < names.Length; k++)
                {
                    names[k] = m_selectableItems[i][k] == null ? LanguageHelper.GetText("general.none") : m_selectableItems[i][k].GameName;
                }
                Item equippedItem = m_workingProfile.EquippedItems[i];
                // Position of the equipped item in the list; on layers 1 to 8 an empty slot finds
                // the null entry at 0, while an item not in the list gives -1.
                int startValue = m_selectableItems[i].IndexOf(equippedItem);
                // members holds only the menu and the pickers added so far, so this is the member
                // index at this point.
                int menuItemId = members.Count;
                m_menuItems[i] = new MenuItemProfile(Equipment.LAYER.GetText(i), menuItemId, names);
                bool added = false;
                for (int k = 0; k < 3; k++)
                {
                    int colorIndex = k;
                    //Col picker
                    int colorPickerId = members.Count;
                    // Pickers sit 28 pixels apart to the right of the menu, one row of three per
                    // layer at y = menu top + 28 * (row + 2); for row 0, level 2 that is 56 pixels
                    // right of the menu edge at y = 150 + 56 = 206. j + 2 skips the name and
                    // gender entries added to the menu first.
                    MenuItemColor colPicker = new MenuItemColor(
                        new Vector2(menu.LocalPosition.X + menu.Width + 28 * colorIndex, menu.LocalPosition.Y + 28 * (row + 2)),
                        50, 50,
                        this,
                        m_menuItems[i],
                        j + 2,
                        colorIndex,
                        colorPickerId);
                    string colorPickerIndex = i + "_" + colorIndex;
                    m_colorPickers.Add(colorPickerIndex, colPicker);
                    // A picker only gets colours when the item has a palette and that level can be
                    // recoloured; otherwise it is emptied with selection -1.
                    if (equippedItem != null)
                    {
                        ColorPalette colPalette = ColorPaletteDatabase.GetColorPalette(equippedItem.ColorPalette);
                        if (colPalette != null && equippedItem.CanRecolorLevelPossible(colorIndex))
                        {
                            colPicker.SetSelectableColors(colPalette.GetColorNamesFromLevel(colorIndex), colPalette.GetColorsFromLevel(colorIndex));
                            // Selects the profile's stored colour name for this level; a name
                            // missing from the level yields -1.
                            colPicker.SetSelectedColor(colPalette.GetColorNamesFromLevel(colorIndex).IndexOf(m_workingProfile.EquippedItemsColors[i][colorIndex]));
                        }
                        else
                        {
                            colPicker.SetSelectableColors(null, null);
                            colPicker.SetSelectedColor(-1);
                        }
                    }
                    else
                    {
                        colPicker.SetSelectableColors(null, null);
                        colPicker.SetSelectedColor(-1);
                    }
                    // The (layer, level) tag is how the colour handlers find which profile entry
                    // and preview layer to touch.
                    colPicker.Tag = new Tuple<int, int>(i, colorIndex);
                    colPicker.ColorHighlighted += new MenuItemColorHighlightedEvent(MenuItemColor_ColorHighlightedEvent);
                    colPicker.ColorSelected += new MenuItemColorSelectedEvent(MenuItemColor_ColorSelectedEvent);
                    colPicker.SelectionCancelEvent += new MenuItemColorSelectionCancelEvent(MenuItemColor_SelectionCancelEvent);
                    // Pickers of unselectable layers stay in m_colorPickers but never join
                    // members.
                    if (!m_unselectableLayers.Contains(i))
                    {
                        members.Add(colPicker);
                        added = true;
                    }
                }
                //For those unselectable layers, that has no corresponding color pickers not to mess up the layout
                if (added)
                {
                    row++;
                }

                // The layer index stored here is read back by all three item handlers.
                m_menuItems[i].Tag = i;
                m_menuItems[i].MenuItemClosedEvent += new MenuItemClosedEvent(ProfileCustomizationPanel_MenuItemClosedEvent);
                m_menuItems[i].SelectedChangedEvent += new MenuItemValueIndexChangedEvent(ProfileCustomizationPanel_SelectedChangedEvent);
                m_menuItems[i].ValueChangedEvent += new MenuItemValueChangedEvent(ProfileCustomizationPanel_ValueChangedEvent);
                if (!m_unselectableLayers.Contains(i))
                {
                    menu.Add(m_menuItems[i]);
                    m_menuItems[i].SetValue(startValue);
                }
            }

            menu.Add(new MenuItemButton(LanguageHelper.GetText("button.randomize").ToUpperInvariant(), new ControlEvents.ChooseEvent(random)));
            menu.Add(new MenuItemButton(LanguageHelper.GetText("button.ok").ToUpperInvariant(), new ControlEvents.ChooseEvent(ok), "micon_ok"));
            menu.Add(new MenuItemButton(LanguageHelper.GetText("button.back").ToUpperInvariant(), new ControlEvents.ChooseEvent(cancel), "micon_cancel"));
        }

        /// <summary>
        /// Runs when a gender is chosen. Choosing the current gender does nothing; otherwise the
        /// profile's items are adjusted for the new gender and the panel is rebuilt, because the
        /// offered item lists depend on gender.
        /// </summary>
        void m_menuItemSex_ValueSelectedEvent(MenuItem sender)
        {
            if ((sender as MenuItemDropdown).ValueId == 0)
            {
                if (m_workingProfile.Gender == Player.GenderType.Male)
                {
                    return;
                }
                else
                {
                    m_workingProfile.Gender = Player.GenderType.Male;
                }
            }
            else
            {
                if (m_workingProfile.Gender == Player.GenderType.Female)
                {
                    return;
                }
                else
                {
                    m_workingProfile.Gender = Player.GenderType.Female;
                }
            }
            m_workingProfile.UpdateItemsBasedOnGender();

            // Handlers are detached while the fields still point at the old controls;
            // PopulateControls then replaces those fields, after which the old controls could no
            // longer be reached to unsubscribe.
            DisableEvents();
            //Redo controls to show available items on gender choosen
            PopulateControls();
            // The new members need initializing against the same parent and game, and this also
            // reloads the background texture.
            Initialize(ParentPanel, Game);

            //Need to cleanup and reapply items in order to unload and load the correct item files based on the gender
            Items.Cleanup(2200);
            // Brings the preview in line with the updated profile layer by layer and refreshes
            // each layer's picker colours.
            for (int i = 0; i < m_workingProfile.EquippedItems.Length; i++)
            {
                Item item = m_workingProfile.EquippedItems[i];
                if (item == null)
                {
                    m_previewPlayer.Equipment.Unequip(i);
                }
                else
                {
                    m_previewPlayer.Equipment.Equip(item);
                }

                UpdateSelectableColors(i, false);
            }
        }

        /// <summary>
        /// Syncs one layer's preview colours and colour pickers. Preview colours use the palette of
        /// the item the preview wears, which can differ from the profile's item while browsing, and
        /// the pickers use the profile's item. With randomizeColors the preview gets random colours
        /// that are also stored in the profile; otherwise each stored colour is kept if the preview
        /// palette has it at that level, else the level's first colour is used.
        /// </summary>
        void UpdateSelectableColors(int equipmentLayer, bool randomizeColors)
        {
            Item workingItem = m_workingProfile.EquippedItems[equipmentLayer];
            Item previewItem = m_previewPlayer.Equipment.GetItem(equipmentLayer);
            ColorPalette workingItemColPalette = null;
            ColorPalette previewItemColPalette = null;

            if (workingItem != null)
            {
                workingItemColPalette = ColorPaletteDatabase.GetColorPalette(workingItem.ColorPalette);
            }
            if (previewItem != null)
            {
                previewItemColPalette = ColorPaletteDatabase.GetColorPalette(previewItem.ColorPalette);
            }

            if (previewItemColPalette != null)
            {
                string[] newItemColors = new string[3];
                for (int j = 0; j < 3; j++)
                {
                    if (randomizeColors)
                    {
                        newItemColors[j] = previewItemColPalette.GetRandomColorFromLevel(j);
                    }
                    else
                    {
                        newItemColors[j] = m_workingProfile.EquippedItemsColors[equipmentLayer][j];
                        if (!previewItemColPalette.GetColorNamesFromLevel(j).Contains(newItemColors[j]))
                        {
                            newItemColors[j] = previewItemColPalette.GetFirstColorFromLevel(j);
                        }
                    }
                }
                m_previewPlayer.Equipment.SetItemColors(equipmentLayer, newItemColors);

                if (randomizeColors)
                {
                    // Random picks are written back so the profile matches what the preview shows.
                    m_workingProfile.EquippedItemsColors[equipmentLayer][0] = newItemColors[0];
                    m_workingProfile.EquippedItemsColors[equipmentLayer][1] = newItemColors[1];
                    m_workingProfile.EquippedItemsColors[equipmentLayer][2] = newItemColors[2];
                }
            }
            else
            {
                // With no palette the preview gets three empty colour names.
                m_previewPlayer.Equipment.SetItemColors(equipmentLayer, new string[] { "", "", "" });
            }

            for (int colorIndex = 0; colorIndex < 3; colorIndex++)
            {
                //Set selectable colors
                string colorPickerIndex = equipmentLayer + "_" + colorIndex;
                MenuItemColor colPicker = m_colorPickers[colorPickerIndex];
                // A missing palette or a level that cannot be recoloured empties the picker and
                // clears its selection.
                if (workingItemColPalette == null || !workingItem.CanRecolorLevelPossible(colorIndex))
                {
                    colPicker.SetSelectableColors(null, null);
                    colPicker.SetSelectedColor(-1);
                }
                else
                {
                    List<string> colorNames = workingItemColPalette.GetColorNamesFromLevel(colorIndex);
                    if (colorNames == null || colorNames.Count == 0)
                    {
                        colPicker.SetSelectableColors(null, null);
                        colPicker.SetSelectedColor(-1);
                    }
                    else
                    {
                        // Compares the palette's colour table with the picker's current one entry
                        // by entry and element by element; a null table on either side, or any
                        // difference in count, length or value, marks them as not identical.
                        bool identicalColors = true;
                        List<Color[]> colors = workingItemColPalette.GetColorsFromLevel(colorIndex);
                        if (colors != null && colPicker.Colors != null && colors.Count == colPicker.Colors.Count)
                        {
                            for (int i = 0; i < colors.Count; i++)
                            {
                                if (colors[i].Length == colPicker.Colors[i].Length)
                                {
                                    for (int k = 0; k < colors[i].Length; k++)
                                    {
                                        if (colors[i][k] != colPicker.Colors[i][k])
                                        {
                                            identicalColors = false;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    identicalColors = false;
                                }
                                if (!identicalColors)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            identicalColors = false;
                        }

                        // The picker is reloaded only when its colours differ or a randomize is
                        // running, so a picker already showing the same palette keeps its state.
                        if (!identicalColors || randomizeColors)
                        {
                            colPicker.SetSelectableColors(colorNames, colors);

                            // If the stored name is not in this level, e.g. after switching to an
                            // item with another palette, index 0 is selected and its name is saved
                            // to the profile so both agree.
                            int selCol = colorNames.IndexOf(m_workingProfile.EquippedItemsColors[equipmentLayer][colorIndex]);
                            if (selCol == -1)
                            {
                                selCol = 0;
                                m_workingProfile.EquippedItemsColors[equipmentLayer][colorIndex] = colorNames[selCol];
                            }
                            colPicker.SetSelectedColor(selCol);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On failure the error text from Profile.ValidateName is shown and e.Invalid rejects the
        /// value.
        /// </summary>
        void TextSetValidationItem_TextSetValidationEvent(string textToValidate, TextValidationEventArgs e)
        {
            string error, warning;
            e.Invalid = !Profile.ValidateName(textToValidate, out warning, out error);
            if (e.Invalid)
            {
                MessageStack.Show(error, MessageStackType.Information);
            }
        }

        void TextSetValidationItem_TextValidationEvent(string textToValidate, TextValidationEventArgs e)
        {
            //Check if last characters are identical spaces
            e.Invalid = textToValidate.EndsWith("  ");
        }

        /// <summary>
        /// Loads the background texture each time the panel is initialized, including the
        /// re-initialize after a gender change.
        /// </summary>
        public override void Initialize(Panel parentPanel, GameSFD game)
        {
            base.Initialize(parentPanel, game);
            m_profileBG = SFD.Tiles.Textures.GetTexture("profile_bg");
        }

        /// <summary>
        /// Fires while an entry is only highlighted: the preview wears that item but the working
        /// profile does not change, so closing the list can revert it.
        /// </summary>
        void ProfileCustomizationPanel_SelectedChangedEvent(MenuItem sender, int index)
        {
            //Need to cleanup and reapply items in order to unload and load the correct item files
            Items.Cleanup(2200);

            int i = (int)sender.Tag;
            int j = index;
            // index is a position in m_selectableItems[i], so null here is the none entry.
            Item item = m_selectableItems[i][j];
            if (item == null)
            {
                m_previewPlayer.Equipment.Unequip(i);
            }
            else
            {
                m_previewPlayer.Equipment.Equip(item);
            }
            UpdateSelectableColors(i, false);
        }

        /// <summary>
        /// Fires when a value is committed: the chosen item is stored in the working profile for
        /// that layer, then put on the preview and its colours reconciled.
        /// </summary>
        void ProfileCustomizationPanel_ValueChangedEvent(MenuItem sender)
        {
            //Need to cleanup and reapply items in order to unload and load the correct item files
            Items.Cleanup(2200);

            int index = (sender as MenuItemProfile).ValueId;
            int i = (int)sender.Tag;
            int j = index;
            Item item = m_selectableItems[i][j];
            m_workingProfile.EquippedItems[i] = item;
            if (item == null)
            {
                m_previewPlayer.Equipment.Unequip(i);
            }
            else
            {
                m_previewPlayer.Equipment.Equip(item);
            }
            UpdateSelectableColors(i, false);
        }

        /// <summary>
        /// When the item list closes, the preview is reset to the profile's item for the layer,
        /// undoing any item that was only highlighted.
        /// </summary>
        void ProfileCustomizationPanel_MenuItemClosedEvent(MenuItem menuItem)
        {
            int i = (int)menuItem.Tag;
            if (m_workingProfile.EquippedItems[i] == null)
            {
                m_previewPlayer.Equipment.Unequip(i);
            }
            else
            {
                m_previewPlayer.Equipment.Equip(m_workingProfile.EquippedItems[i]);
            }
            UpdateSelectableColors(i, false);
        }

        /// <summary>
        /// Previews one colour level while a colour is highlighted and leaves the profile alone;
        /// colorIndex indexes that level's colour names, and -1 or an index past the list is logged
        /// and ignored.
        /// </summary>
        void MenuItemColor_ColorHighlightedEvent(MenuItemColor menuItem, int colorIndex)
        {
            Tuple<int, int> tag = (Tuple<int, int>)menuItem.Tag;
            if (colorIndex == -1)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Highlightning {0} - {1} returns colorIndex -1", tag.Item1, tag.Item2));
                return;
            }

            Item item = m_workingProfile.EquippedItems[tag.Item1];
            if (item != null)
            {
                ColorPalette colPalette = item.GetColorPalette();
                if (colPalette != null)
                {
                    List<string> colorNames = colPalette.GetColorNamesFromLevel(tag.Item2);
                    if (colorIndex < colorNames.Count)
                    {
                        m_previewPlayer.Equipment.SetItemColors(tag.Item1, tag.Item2, colorNames[colorIndex]);
                    }
                    else
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Highlightning {0} - {1} missmatch between colorIndex and number of colors available", tag.Item1, tag.Item2));
                    }
                }
            }
        }

        /// <summary>
        /// Committing a colour copies all three levels from the preview into the profile, since the
        /// highlighted colour is already on the preview.
        /// </summary>
        void MenuItemColor_ColorSelectedEvent(MenuItemColor menuItem, int colorIndex)
        {
            Tuple<int, int> tag = (Tuple<int, int>)menuItem.Tag;
            string[] colors = m_previewPlayer.Equipment.GetItemColors(tag.Item1);
            m_workingProfile.EquippedItemsColors[tag.Item1][0] = colors[0];
            m_workingProfile.EquippedItemsColors[tag.Item1][1] = colors[1];
            m_workingProfile.EquippedItemsColors[tag.Item1][2] = colors[2];
        }

        /// <summary>
        /// Cancelling restores the layer's preview colours from the profile.
        /// </summary>
        void MenuItemColor_SelectionCancelEvent(MenuItemColor menuItem)
        {
            Tuple<int, int> tag = (Tuple<int, int>)menuItem.Tag;
            m_previewPlayer.Equipment.SetItemColors(tag.Item1, m_workingProfile.EquippedItemsColors[tag.Item1]);
        }

        /// <summary>
        /// Picks a random index in [0, Count) for each selectable layer, so layers with a none
        /// entry can come out empty, and then randomizes that layer's colours.
        /// </summary>
        void random(object sender)
        {
            //Need to cleanup and reapply items in order to unload and load the correct item files
            Items.Cleanup(2200);

            for (int i = 0; i < 9; i++)
            {
                if (!m_unselectableLayers.Contains(i))
                {
                    int value = Constants.RANDOM.Next(0, m_selectableItems[i].Count);
                    m_menuItems[i].SetValue(value);
                    UpdateSelectableColors(i, true);
                }
            }
        }

        /// <summary>
        /// Commits the edits: takes the typed name, lets the profile check itself and its name,
        /// makes it the player-one profile and saves it. A failed save only shows an error; the
        /// panel closes either way and the new profile stays assigned in memory.
        /// </summary>
        void ok(object sender)
        {
            m_workingProfile.Name = m_menuItemName.Value;
            m_workingProfile.ValidateProfileIntegrity(true);

            //Ensure that the name doesn't contain any invalid chars or isn't too long
            m_workingProfile.ValidateName();

            Profile.Player1Profile = m_workingProfile;

            //Save to disk
            try
            {
                Profile.Save(Profile.Player1Profile);
                MessageStack.Show(LanguageHelper.GetText("menu.customize.profileSaved"), MessageStackType.Information);
            }
            catch (Exception)
            {
                MessageStack.Show(LanguageHelper.GetText("error.createprofilefile"), MessageStackType.Error);
            }
            
            ParentPanel.CloseSubPanel();
        }

        /// <summary>
        /// Back asks for confirmation in a yes/no sub-panel; yes closes this panel through its
        /// parent, no closes only the dialog.
        /// </summary>
        void cancel(object sender)
        {
            OpenSubPanel(new ConfirmYesNoPanel(
                LanguageHelper.GetText("menu.settings.confirmcancel"),
                LanguageHelper.GetText("general.yes"),
                LanguageHelper.GetText("general.no"),
                new ControlEvents.ChooseEvent(doCancel),
                new ControlEvents.ChooseEvent(closeDialog))
            );
        }

        void doCancel(object sender)
        {
            ParentPanel.CloseSubPanel();
        }

        void closeDialog(object sender)
        {
            CloseSubPanel();
        }

        /// <summary>
        /// The preview's animation advances with the panel so the idle pose keeps moving.
        /// </summary>
        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            m_previewPlayer.ProgressAnimation(elapsed);
        }

        /// <summary>
        /// Draws the background at three times its size, centred horizontally with its bottom edge
        /// at HEIGHT / 2 - 135, then draws the preview at that same point rounded to whole pixels.
        /// The batch is restarted with the custom effect for the player and restarted plainly
        /// afterwards, so later drawing gets the usual state.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float elapsed)
        {
            base.Draw(spriteBatch, elapsed);
            spriteBatch.Draw(m_profileBG, new Rectangle(GameSFD.WIDTH / 2 - m_profileBG.Width * 3 / 2, GameSFD.HEIGHT / 2 - 135 - m_profileBG.Height * 3, m_profileBG.Width * 3, m_profileBG.Height * 3), Color.White);
            spriteBatch.End();
            GameSFD.Handle.StartSpriteBatchCustomEffect(spriteBatch, 1.0f);
            m_previewPlayer.DrawOnScreen(spriteBatch, new Vector2((float)Math.Round(GameSFD.WIDTHf / 2), (float)Math.Round(GameSFD.HEIGHTf / 2 - 135)), 0, 3, Color.Gray);
            spriteBatch.End();
            GameSFD.Handle.StartSpriteBatch(spriteBatch);
        }

        /// <summary>
        /// Detaches every handler, then drops the picker table and the texture reference.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DisableEvents();
            m_colorPickers.Clear();
            m_colorPickers = null;
            m_profileBG = null;
        }

        /// <summary>
        /// Unsubscribes each handler PopulateControls attached to the current name item, item menus
        /// and pickers; removal works because delegates to the same instance method compare equal.
        /// </summary>
        void DisableEvents()
        {
            m_menuItemName.TextSetValidationItem.TextValidationEvent -= new TextValidationEvent(TextSetValidationItem_TextSetValidationEvent);
            m_menuItemName.TextValidationItem.TextValidationEvent -= new TextValidationEvent(TextSetValidationItem_TextValidationEvent);
            for (int i = 0; i < m_menuItems.Length; i++)
            {
                m_menuItems[i].MenuItemClosedEvent -= new MenuItemClosedEvent(ProfileCustomizationPanel_MenuItemClosedEvent);
                m_menuItems[i].SelectedChangedEvent -= new MenuItemValueIndexChangedEvent(ProfileCustomizationPanel_SelectedChangedEvent);
                m_menuItems[i].ValueChangedEvent -= new MenuItemValueChangedEvent(ProfileCustomizationPanel_ValueChangedEvent);
            }

            foreach (KeyValuePair<string, MenuItemColor> pair in m_colorPickers)
            {
                pair.Value.ColorHighlighted -= new MenuItemColorHighlightedEvent(MenuItemColor_ColorHighlightedEvent);
                pair.Value.ColorSelected -= new MenuItemColorSelectedEvent(MenuItemColor_ColorSelectedEvent);
                pair.Value.SelectionCancelEvent -= new MenuItemColorSelectionCancelEvent(MenuItemColor_SelectionCancelEvent);
            }
        }

        /// <summary>
        /// Escape with no sub-panel open goes through the same confirmation as Back instead of
        /// closing at once; with a sub-panel open, keys go to the base handling.
        /// </summary>
        public override void KeyPress(Keys key)
        {
            if (subPanel == null)
            {
                if (key == Keys.Escape)
                {
                    cancel(null);
                    return;
                }
            }

            base.KeyPress(key);
        }
    }
}
