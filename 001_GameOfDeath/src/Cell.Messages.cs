using System;
using System.Collections.Generic;
using System.Linq;
using SimpleEngine;
using GameOfDeath;
using CellLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

#if ERROR_CHECKING
#endif

	public partial class Cell : GDGame
	{
        public override unsafe void ProcessQueuedMessage(SEMessage message)
        {
            GDVector3Int v = new GDVector3Int(1, 1, 1);
            base.ProcessQueuedMessage(message);
            switch (message.name)
            {
                case "SeedHatched":
                    {
                        GDCell seedCell = (GDCell)message.callData;
                        switch (seedCell.cellState)
                        {
                            case (int)CellColors.GreenSeedStart:
                            case (int)CellColors.GreenSeedStart2:
                            case (int)CellColors.GreenSeedStart3:
                            case (int)CellColors.GreenSeedStart4:
                                EnemySeedCount--;
                                Vector3 zeroPosition = new Vector3(seedCell.voxel.X, seedCell.voxel.Y, seedCell.voxel.Z);
                                SpawnGermRandom(zeroPosition);
                                break;
                            case (int)CellColors.DaisySeedStart:
                                GDVector3Int virusPoint = new GDVector3Int(seedCell.voxel.X, seedCell.voxel.Y, seedCell.voxel.Z);
                                if (SimpleEngine.SECore.stopwatch.ElapsedMilliseconds > lastDaisyCutter + 600)
                                {
                                    lastDaisyCutter = SimpleEngine.SECore.stopwatch.ElapsedMilliseconds;
                                    audioManager.Apply3D("daisy", virusPoint, Vector3.Zero);
                                    audioManager.Play("daisy");
                                }
                                GDCellChangeList iCellChange;
                                iCellChange.x = virusPoint.X;
                                iCellChange.y = virusPoint.Y;
                                iCellChange.z = virusPoint.Z;
                                iCellChange.cellTypeChanged = true;
                                iCellChange.cellType = (int)CellTypes.DaisyCutter;
                                iCellChange.cellStateChanged = true;
                                iCellChange.cellState = 20;
                                iCellChange.colorChanged = true;
                                iCellChange.color = -1426063361;
                                gameReactor.model.WriteCell(&iCellChange);
                                break;
                            case (int)CellColors.JumpingStartVerySlowly:
                            case (int)CellColors.JumpingStartSlowly:
                            case (int)CellColors.JumpingStart:
                            case (int)CellColors.JumpingStartQuickly:
                                EnemySeedCount--;
                                Vector3 neoplasmPoint = new Vector3(seedCell.voxel.X, seedCell.voxel.Y, seedCell.voxel.Z);
                                if (gameReactor.reactor.InBounds(neoplasmPoint))
                                {
                                    Vector3 sproutAxis = GDUtils.GetSproutVector(ref seedCell, ref gameReactor.model.BrushData.fastCells, ref neighborsOrtho);
                                    int modifier = 0;
                                    sproutAxis.Normalize();
                                    sproutAxis = new Vector3(sproutAxis.X + GDUtils.Random() / 400f * GDUtils.RandomSign(),
                                        sproutAxis.Y + GDUtils.Random2() / 400f * GDUtils.RandomSign2(),
                                        sproutAxis.Z + GDUtils.Random3() / 400f * GDUtils.RandomSign3());
                                    if (sproutAxis.X == 0f && sproutAxis.Y == 0f && sproutAxis.Z == 0f)
                                        sproutAxis.X = .5f;
                                    sproutAxis *= 20f;
                                    SpawnSprout(neoplasmPoint, sproutAxis, modifier, false);
                                }
                                break;
                            case (int)CellColors.BuckyfiberSeedStart:
                                GDVector3Int resinPoint = new GDVector3Int(seedCell.voxel.X, seedCell.voxel.Y, seedCell.voxel.Z);
                                if (buckyBurstLastTime < SimpleEngine.SECore.stopwatch.ElapsedMilliseconds - buckyBurstCooldown)
                                {
                                    buckyBurstLastTime = SimpleEngine.SECore.stopwatch.ElapsedMilliseconds;
                                    BuckyBurstSounds.PlayRandom3D(resinPoint, Vector3.Zero);
                                }
                                GDCellChangeList cfcell;
                                cfcell.x = resinPoint.X;
                                cfcell.y = resinPoint.Y;
                                cfcell.z = resinPoint.Z;
                                cfcell.cellTypeChanged = true;
                                cfcell.cellType = (int)CellTypes.Buckyfiber;
                                cfcell.cellStateChanged = true;
                                cfcell.cellState = 1;
                                cfcell.cellModifierChanged = true;
                                cfcell.cellModifier = 3;
                                cfcell.colorChanged = true;
                                cfcell.color = unchecked((int)0xffffffff);
                                gameReactor.model.WriteCell(&cfcell);
                                break;
                            case (int)CellColors.CircuitSeedStart:
                                GDVector3Int buckyPoint = new GDVector3Int(seedCell.voxel.X, seedCell.voxel.Y, seedCell.voxel.Z);
                                GDCellChangeList bcell;
                                bcell.x = buckyPoint.X;
                                bcell.y = buckyPoint.Y;
                                bcell.z = buckyPoint.Z;
                                bcell.cellTypeChanged = true;
                                bcell.cellType = (int)CellTypes.Circuit;
                                bcell.cellStateChanged = true;
                                bcell.cellState = 8;
                                bcell.cellModifierChanged = true;
                                bcell.cellModifier = 0;
                                bcell.colorChanged = true;
                                bcell.color = 150929544;
                                gameReactor.model.WriteCell(&bcell);
                                break;
                            case (int)CellColors.CthuluSeedStart:
                                GDVector3Int daisyPoint = new GDVector3Int(seedCell.voxel.X, seedCell.voxel.Y, seedCell.voxel.Z);
                                GDUtils.DrawSpackle(FillCthulu, daisyPoint, 4, 4, 4, 10);
                                break;
                            case (int)CellColors.DudSeedStart:
                                EnemySeedCount--;
                                break;
                        }
                        break;
                    }
                case "SpikeHatched":
                    {
                        CellCircuitSpike hatchedSpike = (CellCircuitSpike)message.from;
                        Vector3 glowPosition = hatchedSpike.lightGlow.model.Position;
                        for (int i = 0; i < fragVelocities.Length; i++)
                        {
                            Vector3 velocity = fragVelocities[i] * 35f;
                            velocity = new Vector3(velocity.X + GDUtils.Random() / 20f * GDUtils.RandomSign(),
                                velocity.Y + GDUtils.Random2() / 20f * GDUtils.RandomSign2(),
                                velocity.Z + GDUtils.Random3() / 20f * GDUtils.RandomSign3());
                            SpawnFrag(glowPosition, velocity);
                        }
                        if (fullScreenFlashes.AvailableCount > 0)
                        {
                            SEWidgetAnimation screenFlash = fullScreenFlashes.Get();
                            screenFlash.Color = Color.White;
                            screenFlash.Flash();
                        }
                        audioManager.Play("SeedBoom");
                        break;
                    }
                case "ChargedBuckyHatched":
                    if (buckyFragPool.ActiveCount >= 37 && GDUtils.Random() >= 40
                        || buckyFragPool.ActiveCount >= 200)
                        break;
                    Vector3 burstPoint = (Vector3)message.args[0];
                    for (int i = 0; i < fragVelocities.Length; i++)
                    {
                        Vector3 velocity = fragVelocities[i] * 35f;
                        velocity = new Vector3(velocity.X + GDUtils.Random() / 3f * GDUtils.RandomSign(),
                            velocity.Y + GDUtils.Random2() / 3f * GDUtils.RandomSign2(),
                            velocity.Z + GDUtils.Random3() / 3f * GDUtils.RandomSign3());
                        SpawnBuckyFrag(burstPoint, velocity);
                    }
                    if (fullScreenFlashes.AvailableCount > 0)
                    {
                        SEWidgetAnimation screenFlash = fullScreenFlashes.Get();
                        screenFlash.Color = Color.Yellow;
                        screenFlash.Flash();
                    }
                    audioManager.Play("FX_stereo_explosion1", saveGameData.Settings.BuckyBoomVolume, GDUtils.Random() / 250f - .2f);
                    break;
                case "CancerJumped":
                    Vector3 jumpPoint = (Vector3)message.args[0];
                    if (gameReactor.reactor.InBounds(jumpPoint))
                    {
                        GDCell sproutCell = gameReactor.model.CellAt(new GDVector3Int(jumpPoint));
                        Vector3 sproutAxis = GDUtils.GetSproutVector(ref sproutCell, ref gameReactor.model.BrushData.fastCells, ref neighborsOrtho);
                        int modifier = 0;
						sproutAxis.Normalize();
						sproutAxis = new Vector3(sproutAxis.X + GDUtils.Random() / 400f * GDUtils.RandomSign(), 
							sproutAxis.Y + GDUtils.Random2() / 400f * GDUtils.RandomSign2(),
							sproutAxis.Z + GDUtils.Random3() / 400f * GDUtils.RandomSign3());
                        if (sproutAxis.X == 0f && sproutAxis.Y == 0f && sproutAxis.Z == 0f)
                            sproutAxis.X = .5f;
						sproutAxis *= 20f;
                        SpawnSprout(jumpPoint, sproutAxis, modifier, true);
                    }
                    break;
                case "CancerBifurcated":
                    Vector3 bifurcationPoint = (Vector3)message.args[0];
                    if (gameReactor.reactor.InBounds(bifurcationPoint))
                    {
                        GDCell sproutCell = gameReactor.model.CellAt(new GDVector3Int(bifurcationPoint));
                        Vector3 sproutAxis = GDUtils.GetSproutVector(ref sproutCell, ref gameReactor.model.BrushData.fastCells, ref neighborsOrtho);
                        int modifier = 0;
                        if (message.name == "CancerBifurcated" && message.args.Count() > 2)
                            modifier = int.Parse(message.args[2].ToString());
						sproutAxis.Normalize();
						sproutAxis = new Vector3(sproutAxis.X + GDUtils.Random() / 400f * GDUtils.RandomSign(), 
							sproutAxis.Y + GDUtils.Random2() / 400f * GDUtils.RandomSign2(),
							sproutAxis.Z + GDUtils.Random3() / 400f * GDUtils.RandomSign3());
                        if (sproutAxis.X == 0f && sproutAxis.Y == 0f && sproutAxis.Z == 0f)
                            sproutAxis.X = .5f;
						sproutAxis *= 20f;
                        if (message.name == "CancerBifurcated")
                            SpawnSprout(bifurcationPoint, sproutAxis, modifier, false);
                        else
                            SpawnSprout(bifurcationPoint, sproutAxis, modifier, true);
                    }
                    break;
                case "PlaySparkSound":
                    if (audioManager.Ducked)
                        wireBurnLoop.Level += 0.02f;
                    else
                        wireBurnLoop.Level += 0.2f;
                    break;
                case "PlayCircuitMeltSound":
                    FX_electricboomSounds.PlayRandom3D(Circuit.circuitMeltPosition, Vector3.Zero);
                    break;
                case "PlayCorrosionStartSound":
                    antibodyEatSounds.PlayRandom3D(JumpingCancer.corrosionPosition, Vector3.Zero);
                    break;
                case "PlayCancerEatSound":
                    PlayCancerEatSound();
                    break;
                case "PlayBuckyConnectSound":
                    audioManager.Apply3D("FX_buckyconnect", TCell.connectSoundPosition, Vector3.Zero);
                    audioManager.Play("FX_buckyconnect");
                    audioManager.Play("FX_Antibody_Boost");
                    break;
                case "LevelIsBuilt":
                    levelIsBuiltPauserForCell.MessageReceived(message);
                    break;
                case "LoadScreenShow":
                    processHost.Add(loadScreenShow);
                    break;
                case "LoadScreenMove":
                    processHost.Add(loadScreenMove);
                    break;
                case "LoadScreenHide":
                    processHost.Add(loadScreenHide);
                    break;
            }
        }
		public override void MessageReceived(SEMessage message)
		{
			base.MessageReceived(message);
			GDVector3Int v = new GDVector3Int(1, 1, 1);
            if (message.name == SECore.Strings.Yes || message.name == SECore.Strings.No)
            {
                QueueMessage(message);
                return;
            }
            switch (message.name)
            {
                case "LevelLost":
                    audioManager.Ducked = true;
                    RunGameOverScript((CellLevelLostReason)message.callData);
                    break;
                case "LevelWon":
                    if (base.Level.Name != "Lev18")
                        audioManager.Ducked = true;
                    lastWinReason = (CellLevelWonReason)message.callData;
                    RunLevelWonScript((CellLevelWonReason)message.callData);
                    break;
                case "LoadLevel10":
                    LoadLevel10();
                    break;
                case "BulletCollided":
                    {
                        Vector3 bulletPosition = message.position;
                        GDCell cell = gameReactor.model.CellAt(bulletPosition);
                        if (cell.cellType == (int)CellTypes.JumpingCancer || cell.cellType == (int)CellTypes.Corrosion)
                        {
                            acidBrush.Position = new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
                            CollideWithSprouts(acidBrush.Position);
                            gameReactor.model.CompositeBrushBufferedMaskedClipped(acidBrush, GDRenderOperation.Copy, 0, bulletExclusionMask, false,
                                gameReactor.reactor.ReactionAreaStart + v, gameReactor.reactor.ReactionAreaEnd - v);
                            if (SimpleEngine.SECore.stopwatch.ElapsedMilliseconds - lastAcidTime > 1500)
                            {
                                lastAcidTime = SimpleEngine.SECore.stopwatch.ElapsedMilliseconds;
                                burnStartSounds.PlayRandom3D(bulletPosition, Vector3.Zero, saveGameData.Settings.AcidStartVolume);
                            }
                            else
                                burnStartSounds.PlayRandom3D(bulletPosition, Vector3.Zero, saveGameData.Settings.AcidStartSecondaryVolume);
                            audioManager.AdjustVolumeSmoothly("BurnLoop", 0.2f);
                        }
                        else if (cell.cellType == (int)CellTypes.Buckyfiber)
                        {
                            bool charged = false;
                            GDUtils.GetOrthoNeighborsFast(ref cell, ref gameReactor.model.BrushData.fastCells, ref neighborsOrtho);
                            for (int i = 0; i < 6; i++)
                            {
                                if (neighborsOrtho[i].cellType == (int)CellTypes.Buckyfiber
                                    && neighborsOrtho[i].cellState == 16
                                    && neighborsOrtho[i].cellModifier > 130)
                                {
                                    charged = true;
                                    break;
                                }
                            }
                            if (charged)
                            {
                                acidBrush.Position = new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
                                gameReactor.model.CompositeBrushBufferedMaskedClipped(acidBrush, GDRenderOperation.Copy, 0, buckyBulletExclusionMask, false,
                                    gameReactor.reactor.ReactionAreaStart + v, gameReactor.reactor.ReactionAreaEnd - v);
                                buckyHitSounds.PlayRandom();
                            }
                            else
                            {
                                nullBrush.Position = new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
                                gameReactor.model.CompositeBrushBufferedMaskedClipped(nullBrush, GDRenderOperation.Copy, 0, bulletExclusionMask, false,
                                    gameReactor.reactor.ReactionAreaStart - v, gameReactor.reactor.ReactionAreaEnd + v);
                                buckyHitSounds.PlayRandom();
                            }
                        }
                        else if (cell.cellType == (int)CellTypes.Circuit)
                        {
                            meltLocation = new GDVector3Int(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
                            GDUtils.FillEllipsoid(SparkCircuitArea, meltLocation, 2, 2, 2);
                            bool neighborRequired = false;
                            Vector3 neighbor = new Vector3();
                            GDUtils.GetAllNeighborsFast(ref cell, ref gameReactor.model.BrushData.fastCells, ref neighborsAll);
                            for (int i = 0; i < 26; i++)
                            {
                                if (neighborsAll[i].cellType == (int)CellTypes.Circuit
                                    && (neighborsAll[i].cellState & circuitStatesToBlock) != 0)
                                {
                                    if (neighborsAll[i].cellState == 2)
                                    {
                                        hitIneffectiveSounds.PlayRandom();
                                        return;
                                    }
                                    neighborRequired = true;
                                    neighbor = new Vector3(neighborsAll[i].voxel.X, neighborsAll[i].voxel.Y, neighborsAll[i].voxel.Z);
                                    break;
                                }
                            }
                            if (neighborRequired)
                            {
                                if (cell.cellState != 2)
                                {
                                    SpawnBlock(neighbor);
                                    circuitHitSounds.PlayRandom();
                                }
                            }
                            else
                            {
                                GDUtils.FillEllipsoid(MeltCircuitArea, meltLocation, 2, 2, 2);
                                purpleHitSounds.PlayRandom3D(bulletPosition, Vector3.Zero);
                            }
                        }
                        else if (cell.cellType == (int)CellTypes.Seed
                            || cell.cellType == (int)CellTypes.TCell)
                        {
                            hitIneffectiveSounds.PlayRandom();
                        }
                        else if (cell.cellType == (int)CellTypes.Inert)
                        {
                            hitIneffectiveSounds.PlayRandom();
                        }
                        GDLight flash = bulletFlashes[bulletFlashesIndex];
                        flash.model.Position = new Vector3(
                            (float)Math.Round(bulletPosition.X),
                            (float)Math.Round(bulletPosition.Y),
                            (float)Math.Round(bulletPosition.Z));
                        flash.Flash();
                        bulletFlashesIndex++;
                        if (bulletFlashesIndex >= bulletFlashes.Length)
                            bulletFlashesIndex = 0;
                        break;
                    }
                case "GermHatched":
                    Vector3 seedPosition = (Vector3)message.args[0];
                    SpawnGermRandom(seedPosition);
                    break;
                case "FragCollided":
                    {
                        Vector3 bulletPosition2 = message.position;
                        GDCell cell = gameReactor.model.CellAt(bulletPosition2);
                        if (GDUtils.Random() < chanceOfGermSpawn)
                        {
                            formBrushGerms.Position = new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
                            gameReactor.model.CompositeBrushBufferedMaskedClipped(formBrushGerms, GDRenderOperation.Copy, 0, formExclusionMask, false,
                                gameReactor.reactor.ReactionAreaStart + v, gameReactor.reactor.ReactionAreaEnd - v);
                        }
                        else
                        {
                            formBrush.Position = new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
                            gameReactor.model.CompositeBrushBufferedMaskedClipped(formBrush, GDRenderOperation.Copy, 0, formExclusionMask, false,
                                gameReactor.reactor.ReactionAreaStart + v, gameReactor.reactor.ReactionAreaEnd - v);
                        }
                        seedSplatSounds.PlayRandom();
                        break;
                    }
                case "BuckyFragCollided":
                    {
                        Vector3 bulletPosition2 = message.position;
                        GDCell cell = gameReactor.model.CellAt(bulletPosition2);
                        bool psap = false;
                        if (cell.cellType == (int)CellTypes.Circuit)
                        {
                            psap = true;
                            GDUtils.GetAllNeighborsFast(ref cell, ref gameReactor.model.BrushData.fastCells, ref neighborsAll);
                            for (int i = 0; i < 26; i++)
                            {
                                if (neighborsAll[i].cellType == (int)CellTypes.Circuit
                                    && neighborsAll[i].cellState == 256)
                                {
                                    psap = false;
                                    break;
                                }
                            }
                        }
                        if (psap)
                        {
                            SpawnBurn(new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z));
                            purpleHitSounds.PlayRandom3D(bulletPosition2, Vector3.Zero);
                        }
                        else if (cell.cellType == (int)CellTypes.JumpingCancer)
                        {
                            corrosionBrush.Position = new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
                            gameReactor.model.CompositeBrushBufferedMaskedClipped(corrosionBrush, GDRenderOperation.Copy, 0, formExclusionMask, false,
                                gameReactor.reactor.ReactionAreaStart + v, gameReactor.reactor.ReactionAreaEnd - v);
                            burnStartSounds.PlayRandom3D(corrosionBrush.Position, Vector3.Zero);
                        }
                        break;
                    }
                case "CutterBulletCollided":
                    break;
                case "ChargedBuckyHatched":
                case "SeedHatched":
                case "SpikeHatched":
                    QueueMessage(message);
                    break;
                case "SpikeCollided":
                    QueueMessage(message);
                    break;
                case "JumpSproutDone":
                    jumpSproutPool.Return((GDSprout)message.args[0]);
                    break;
                case "GermDone":
                    germPool.Return((GDGerm)message.callData);
                    break;
                case "EnemyNaniteDone":
                    nanitePool.Return((CellEnemyNanite)message.callData);
                    break;
                case "FullScreenFlashDone":
                    fullScreenFlashes.Return((SEWidgetAnimation)message.callData);
                    break;
                case "MusicTweenerDone":
                    musicTweeners.Return((SETweenerAudioEngine)message.from);
                    break;
                case "BulletDone":
                case "CutterBulletDone":
                case "SpikeDestroyed":
                    break;
                case "FragDone":
                    fragPool.Return((GDColliderStreaker)message.callData);
                    break;
                case "BuckyFragDone":
                    buckyFragPool.Return((GDColliderStreaker)message.callData);
                    break;
                case "JuiceDone":
                    juicePool.Return((CellJuice)message.from);
                    juiceCount--;
                    UpdateJuiceSound();
                    break;
                case "BlockDone":
                    if (processHost.Processables.Contains((GDStateBall)message.from))
                        processHost.Remove((GDStateBall)message.from);
                    blockPool.Return((GDStateBall)message.from);
                    break;
                case "BurnDone":
                    if (processHost.Processables.Contains((GDStateBall)message.from))
                        processHost.Remove((GDStateBall)message.from);
                    burnPool.Return((GDStateBall)message.from);
                    break;
                case "SpikeDone":
                    {
                        CellCircuitSpike doneSpike = (CellCircuitSpike)message.from;
                        spikePool.Return(doneSpike);
                        break;
                    }
                case "GermLightDone":
                    germLightPool.Return((GDLight)message.from);
                    break;
                case "CancerJumped":
                case "CancerBifurcated":
                    QueueMessage(message);
                    break;
                case "OrientationChanged":
                    if (message.from.Name == cursor.model.Name)
                    {
                        cursorReticle.model.Orientation = cursor.model.Orientation;
                    }
                    break;
                case "CursorCollided":
                    if (SimpleEngine.SECore.stopwatch.ElapsedMilliseconds > connectSoundLastTime + connectSoundCooldown)
                    {
                        connectSoundLastTime = SimpleEngine.SECore.stopwatch.ElapsedMilliseconds;
                        Vector3 soundPosition = message.position;
                        if (soundPosition != connectSoundLastPosition)
                        {
                            connectSoundLastPosition = soundPosition;
                            audioManager.Apply3D("FX_buckyconnect", soundPosition, Vector3.Zero);
                            audioManager.Play("FX_buckyconnect");
                        }
                    }
                    break;
                case "PlaySparkSound":
                case "PlayCircuitMeltSound":
                case "PlayCorrosionStartSound":
                case "PlayCancerEatSound":
                case "PlayBuckyConnectSound":
                case "LoadScreenShow":
                case "LoadScreenMove":
                case "LoadScreenHide":
                    QueueMessage(message);
                    break;
                case "UIMove":
                    audioManager.ForcePlay("FX_UI_change");
                    break;
                case "UIChoose":
                    audioManager.ForcePlay("FX_UI_choose");
                    break;
                case "Ducked":
                    FadeDownCurrentSong();
                    break;
                case "Unducked":
                    FadeUpCurrentSong();
                    break;
            }
        }
        public void FillCthulu(GDCell cell)
        {
            if (cell.cellType != (int)CellTypes.Circuit)
                gameReactor.model.WriteCell(new GDVector3Int(cell.voxel.X, cell.voxel.Y, cell.voxel.Z), 32, 1111123, 100, unchecked((int)0xff5f5fbd));
        }
		public void LoadLevel10()
		{
            black.Alpha = 255;
			black.Start();
			camera.StopAllScripts();
			waitingToLoadNextLevel = true;
			UpdateSaveGameAfterWin();
		}
		public void Glitch()
		{
			if (fullScreenFlashes.AvailableCount > 0)
			{
				SEWidgetAnimation screenFlash = fullScreenFlashes.Get();
				Color color = new Color(GDUtils.Random(255), GDUtils.Random(255), GDUtils.Random(255));
				if (color.R > color.G && color.R > color.B)
					color.R = 255;
				else if (color.G > color.R && color.G > color.B)
					color.G = 255;
                else
                    color.B = 255;
				screenFlash.Color = color;
				screenFlash.Flash();
			}
			structureMeltSounds.PlayRandom(1f);
		}
		public void RunGlitchScript()
		{
            if (processHost.Processables.Contains(glitchScript))
                return;
			glitchPauser2.duration = GDUtils.Random(500);
			glitchPauser3.duration = GDUtils.Random(500);
			glitchPauser4.duration = GDUtils.Random(500);
			glitchPauser5.duration = GDUtils.Random(3000);
			glitchPauser6.duration = GDUtils.Random(1500);
			processHost.Add(glitchScript);
		}
		public void Shoot()
		{
			canPlayMembraneHitSound = true;
			GDColliderStreaker bullet = bullets[bulletIndex++];
			if (bulletIndex >= bullets.Length)
				bulletIndex = 0;
			bullet.model.Orientation = cursor.model.Orientation;
			bullet.collider.Velocity = new Vector3(600, 600, 600) * -cursor.model.Orientation[0];
			bullet.collider.Position = cursor.model.Position;
			bullet.streaker.direction = bullet.collider.Velocity;
			bullet.Show();
			muzzleFlashes[muzzleFlashesIndex].model.Position = cursor.model.Position;
            muzzleFlashes[muzzleFlashesIndex].Flash();
			muzzleFlashesIndex++;
			if (muzzleFlashesIndex >= muzzleFlashes.Length)
				muzzleFlashesIndex = 0;
			brushViews.Sort();
            switch (GDUtils.Random(5))
            {
                case 0:
					audioManager.Play("shoot1");
                    break;
                case 1:
					audioManager.Play("shoot2");
                    break;
                case 2:
					audioManager.Play("shoot3");
                    break;
                case 3:
					audioManager.Play("shoot4");
                    break;
                case 4:
					audioManager.Play("shoot5");
                    break;
            }
		}
        public void CollideWithSprouts(Vector3 position)
        {
            List<IProcessable> processables = processHost.Processables;
            for (int i = processables.Count - 1; i >= 0; i--)
            {
                GDSprout neoplasm = processables[i] as GDSprout;
                if (neoplasm != null && Vector3.Distance(neoplasm.model.Position, position) < 5f)
                {
                    neoplasm.Hide();
                }
            }
        }
	}
