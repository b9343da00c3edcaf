/*
 * Seeds the engine's shared clock, builds the Cell game, gives it a rule definition holding nine
 * cell rules, and runs it. With no debugger attached, an exception from construction or the run is
 * caught and shown in a separate SEExceptionGame window. That window shows SECore.BadNews when it
 * is set and the exception text otherwise.
 */
using System;
using CellGame;
using GameOfDeath;
using SimpleEngine;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;

namespace CellGame
{
	internal static class CellGame
	{
		private static Cell game;

        [STAThread]
		private static void Main(string[] args)
        {
            // now and lastTime start equal and elapsedTime at zero, before any game object exists.
            SECore.stopwatch = new Stopwatch();
            SECore.stopwatch.Start();
            SECore.now = SECore.stopwatch.ElapsedMilliseconds;
            SECore.lastTime = SECore.now;
            SECore.elapsedTime = 0;
			// Under a debugger the game runs outside the try, so an exception stops where it is
			// thrown instead of opening the error screen.
			if (Debugger.IsAttached)
			{
				game = new Cell();
				RunTheGame(game);
                return;
			}
			try
			{
				game = new Cell();
				RunTheGame(game);
            }
            catch (Exception ex)
            {
                string message = ex.ToString();
                if (SECore.BadNews != null)
                {
                    message = SECore.BadNews;
                }
                using (SEExceptionGame exceptionGame = new SEExceptionGame(message))
                {
                    // The failed game is quit before the error screen runs and disposed after it:
                    // its Dispose shuts SDL down, which the error screen's window still needs.
                    game.QuitGame();
                    Thread.Sleep(1000);
                    exceptionGame.Run();
                    game.Dispose();
                }
            }
		}

		private static void RunTheGame(Cell game)
		{
			GDGameDef game_Def = new CellGameDef();
			Fade fade = new Fade();
			CancerBud cancerBud = new CancerBud();
            JumpingCancer jumpingCancer = new JumpingCancer();
            Buckyfiber buckyFiber = new Buckyfiber();
			Membrane membrane = new Membrane();
			Corrosion corrosion = new Corrosion();
			// Rules fill slots 0 to 8 in order, and numRules is set to 9 to match. RedAcid,
			// DaisyCutter and TCell are reached statically, the rest through instances.
			game_Def.rules[0] = RedAcid.GetDelegate();
			game_Def.rules[1] = fade.GetDelegate();
            game_Def.rules[2] = DaisyCutter.GetDelegate();
			game_Def.rules[3] = cancerBud.GetDelegate();
            game_Def.rules[4] = jumpingCancer.GetDelegate();
			game_Def.rules[5] = buckyFiber.GetDelegate();
			game_Def.rules[6] = TCell.GetDelegate();
			game_Def.rules[7] = membrane.GetDelegate();
			game_Def.rules[8] = corrosion.GetDelegate();
			game_Def.numRules = 9;
            game.GameDef = game_Def;
            game.Run();
        }
	}
}
