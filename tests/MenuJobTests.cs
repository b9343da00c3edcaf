using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameOfDeath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;
using Xunit;
using Strings = CellGame.Resources.Strings;

namespace CellTests
{
    /// <summary>
    /// The title, the main menu and the menu's New Game, Help, Credits and Exit, played through the game's
    /// own scripts and keys.
    /// </summary>
    [Collection("Game")]
    public class MenuJobTests : GameTest
    {
        public MenuJobTests(GameHost host) : base(host) { }

        // Read when used: the game builds its scripts after the first test has started.
        SEWidgetMenu menu { get { return game.Private<SEWidgetMenu>("introMenu"); } }
        SEProcess ShowIntroMenu { get { return game.Private<SEProcess>("showIntroMenu"); } }
        bool MenuTakesInput { get { return menu.Active && game.widgets.Contains(menu); } }

        /// <summary>The menu as every way back to it shows it (showIntroMenu).</summary>
        PlayedCell Menu()
        {
            // A process the test before left is removed from the host only on its next round.
            return game.Then(() => !game.processHost.Processables.Contains(ShowIntroMenu))
                .Do(() => game.processHost.Add(ShowIntroMenu)).Then(() => MenuTakesInput);
        }

        /// <summary>Holds a key until the menu has taken it: one move, or the choice.</summary>
        PlayedCell Key(Keys key)
        {
            int from = 0;
            return game.Do(() => from = menu.activeItem).Hold(key, () => menu.activeItem != from || !menu.Active);
        }

        /// <summary>Shows the menu, puts the highlight on an item and chooses it with Enter.</summary>
        PlayedCell Choose(int item)
        {
            Menu().Do(() => menu.ActiveItem = item);
            return Key(Keys.Enter);
        }

        [Fact]
        public void TitleShowsTheLogosInTurnThenTheMenu()
        {
            List<string> seen = new List<string>();
            Dictionary<object, string> names = null;
            game.Do(() =>
                {
                    names = new Dictionary<object, string> {
                        { game.Private<Texture2D>("tex_QUAVEVEL"), "logo" }, { Strings.InAssociationWith, "in association" },
                        { game.Private<Texture2D>("tex_garvimex"), "garvimex" }, { game.Private<Texture2D>("tex_torranix"), "torranix" },
                        { game.Private<Texture2D>("tex_garberex"), "garberex" }, { Strings.Presents, "presents" } };
                    game.processHost.Add(game.Private<SEProcess>("introScript"));
                })
                .Then(() =>
                {
                    foreach (SEWidget widget in game.widgets.ToArray())
                    {
                        object key = widget is SEWidgetBox ? ((SEWidgetBox)widget).Texture : (object)(widget as SEWidgetText)?.Text;
                        string name;
                        if (key != null && names.TryGetValue(key, out name) && !seen.Contains(name))
                            seen.Add(name);
                    }
                    return MenuTakesInput;
                })
                .Play();
            Assert.Equal(new[] { "logo", "in association", "garvimex", "torranix", "garberex", "presents" }, seen);
            Assert.Equal(CellScreens.MainMenu, game.screenCurrent);
        }

        [Fact]
        public void MenuKeysMoveTheHighlightAndWrap()
        {
            int left = -1, right = -1;
            Menu().Do(() => menu.ActiveItem = 0);
            Key(Keys.Left).Do(() => left = menu.activeItem);
            Key(Keys.Right).Do(() => right = menu.activeItem).Play();
            Assert.Equal(Strings.Exit, menu.menuItemNames[left]);
            Assert.Equal(Strings.Load, menu.menuItemNames[right]);
        }

        [Fact]
        public void NewGameYesWritesASaveAndStartsTut01()
        {
            SEWidgetDialogYesNo dialog = null;
            GDLevel level = null;
            Choose(1)
                .Then(() => (dialog = game.Private<SEWidgetDialogYesNo>("newGameDialog")).Active && dialog.Alpha == 255)
                // The dialog opens on No.
                .Hold(Keys.Left, () => dialog.activeButton == 0)
                .Hold(Keys.Enter, () => !dialog.Active)
                .Built("Tut01")
                .Do(() => level = game.Level)
                .Play();
            Assert.IsType<CellTutorial01>(level);
            Cell.CellSaveGameData save = CellFlowTests.Read(SaveFile);
            Assert.Equal("Tut01", save.Indices.LevelNames[0]);
            Assert.DoesNotContain(true, save.Completions.Completed);
        }

        [Fact]
        public void HelpScrollsItsTextThenReturnsToTheMenu()
        {
            bool title = false, forum = false, email = false;
            Choose(3)
                .Then(() => game.screenCurrent == CellScreens.Instructions)
                .Then(() =>
                {
                    title |= game.Shows("Version 1.1");
                    forum |= game.Shows(Strings.ForumURL);
                    email |= game.Shows(Strings.HelpEmail);
                    return game.processHost.Processables.Contains(ShowIntroMenu);
                })
                .Play();
            Assert.True(title && forum && email);
        }

        [Fact]
        public void CreditsScrollAndEscapeSkipsToTheMenu()
        {
            Choose(2)
                .Then(() => game.screenCurrent == CellScreens.Credits && game.Shows(Strings.CreditsDTW))
                .Press(Keys.Escape)
                .Then(() => game.screenCurrent == CellScreens.MainMenu)
                .Play();
            Assert.DoesNotContain(game.Private<SEProcess>("creditsScript"), game.processHost.Processables);
        }

        /// <summary>
        /// The credits list's layout: a group (items between " " separators) that would pass the
        /// bottom starts again at the top, judged by its own height, also after a group that fitted.
        /// </summary>
        [Fact]
        public void CreditsGroupThatDoesNotFitStartsAgainAtTheTop()
        {
            SEWidgetText[] items = new SEWidgetText[10];
            SEWidgetList list = null;
            game.Do(() =>
                {
                    list = new SEWidgetList(game.spriteBatch);
                    string[] texts = { "A", " ", "B", " ", "C1", "C2", "C3", "C4", " ", "D" };
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = new SEWidgetText(game.spriteBatch, game.uiFontSmall);
                        items[i].Text = texts[i];
                        items[i].Center = new Vector2(0, 0);
                        list.Add(items[i]);
                    }
                    int line = items[0].Extent.Height + list.PaddingVertical;
                    // Room for A and B's group; not for the four C lines after them.
                    list.Extent = new Rectangle(0, 0, 1280, 10 + 6 * line);
                    list.CalculateLayout();
                })
                .Play();
            Assert.Equal(10f, items[4].Position.Y);
        }

        [Fact]
        public void ExitShowsItsPanelFadesTheMusicAndQuits()
        {
            SEWidgetBox panel = null;
            string song = null;
            int quits = game.quitCalls;
            Choose(4)
                .Then(() => (panel = game.widgets.OfType<SEWidgetBox>().FirstOrDefault(w => w.Layer == 1001)) != null)
                .Then(() => game.quitCalls > quits)
                .Do(() => song = game.curSong)
                // The title level again: the exit flushed its scratch content.
                .Do(() => game.Level = new CellLevel00(game))
                .Play();
            Assert.Same(game.Private<Texture2D>("tex_eva"), panel.Texture);
            Assert.Equal("Silence", song);
            Assert.Equal(quits + 1, game.quitCalls);
        }
    }
}
