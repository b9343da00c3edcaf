using Microsoft.Xna.Framework.Input;

using GameOfDeath;

public partial class Cell
{
    /// <summary>
    /// Tab or Y picks the next weapon the level allows (Bullets by hasBullets, Daisy and Cutter by
    /// hasCutter). Left mouse or A fires it: bullets and cutter shots at their cooldowns, the daisy
    /// streak while held. Right mouse or X lays buckyfiber at the cursor while held.
    /// </summary>
    public override void HandleInput(long now)
    {
        bool switching = Pressed(Keys.Tab) || Pressed(Buttons.Y);
        for (int i = 0; i < 3 && (switching || !(lastWeapon == CellWeapons.Bullets ? hasBullets : hasCutter)); i++)
        {
            lastWeapon = (CellWeapons)(((int)lastWeapon + 1) % 3);
            switching = false;
        }

        bool fire = mouseState.LeftButton == ButtonState.Pressed || gamePadState1.Buttons.A == ButtonState.Pressed;
        if (fire && lastWeapon == CellWeapons.Bullets && hasBullets && now - timeOfLastBullet >= bulletCoolDownDuration)
        {
            timeOfLastBullet = now;
            Shoot();
        }
        if (fire && lastWeapon == CellWeapons.Cutter && hasCutter && now - timeOfLastCutterBullet >= cutterBulletCoolDownDuration)
        {
            timeOfLastCutterBullet = now;
            ShootCutter();
        }

        bool daisy = fire && lastWeapon == CellWeapons.Daisy && hasCutter;
        if (daisy != daisyCutterOn)
        {
            daisyCutterOn = daisy;
            if (daisy)
                processHost.Add(daisyCutterStreaker);
            else
                processHost.Remove(daisyCutterStreaker);
        }

        bool bucky = hasBuckyfiber && (mouseState.RightButton == ButtonState.Pressed || gamePadState1.Buttons.X == ButtonState.Pressed);
        if (bucky != buckyfiberOn)
        {
            buckyfiberOn = bucky;
            if (bucky)
            {
                processHost.Add(buckyfiberStreaker);
                audioManager.Play("FX_BuckyLoopStart_0" + (GDUtils.Random(3) + 1));
                audioManager.Play("FX_BuckyLoop");
            }
            else
            {
                processHost.Remove(buckyfiberStreaker);
                audioManager.Stop("FX_BuckyLoop");
            }
        }
        // The collider would pin the cursor if it were hosted, so it is run here at the cursor:
        // it reports "CursorCollided" when the fiber touches a T cell.
        if (bucky)
        {
            buckyfiberCollider.Position = cursor.model.Position;
            buckyfiberCollider.Start(now);
            buckyfiberCollider.Process(now);
        }
    }

    /// <summary>
    /// Escape, Start or Back (B on the credits): skips the credits to the menu, or opens the pause
    /// menu while playing.
    /// </summary>
    public override void HandleEscape()
    {
        if (screenCurrent == CellScreens.Credits)
        {
            creditsScript.End();
            processHost.Add(showIntroMenuFromBlack);
        }
        else if (GameState == GameOfDeath.GameState.Playing && !processHost.Processables.Contains(returnToMainScript))
        {
            processHost.Add(returnToMainScript);
        }
    }
}
