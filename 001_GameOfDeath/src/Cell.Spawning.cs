/*
 * Builds and launches this game's pooled effect objects and reacts to cells they touch in the
 * reactor model. The Create methods configure one instance each (brush data, collision mask,
 * streaker cell type/state/colour, render operation) and register this game as listener, so
 * collisions and completion come back as named messages. The Spawn methods take an instance from a
 * pool only when one is available, then place and show it; an empty pool drops the spawn silently.
 * Cutter bullets and muzzle flashes are fixed arrays cycled as rings, so the oldest entry is
 * reused. MeltCircuitArea, SparkCircuitArea and MembraneHit write new cell values back into the
 * reactor model.
 */
using System;
using CellLib;
using GameOfDeath;
using SimpleEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

public partial class Cell : GDGame
{
    #region Methods

    /// <summary>
    /// Acts only on circuit cells in state 8. Melt added is 40 minus the squared distance to
    /// meltLocation divided by 9 (integer). For example, a delta of (3,3,0) gives 18, so 40 - 2 =
    /// 38 is added. From a squared distance of 369 on, the amount turns negative and lowers the
    /// stored value.
    /// </summary>
    public void MeltCircuitArea(GDCell cell)
    {
        if (cell.cellType == (int)CellTypes.Circuit
            && cell.cellState == 8)
        {
            int meltMagnitude = 40;

            GDVector3Int pos = new GDVector3Int(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);

            int deltaX = cell.voxel.X - meltLocation.X;
            int deltaY = cell.voxel.Y - meltLocation.Y;
            int deltaZ = cell.voxel.Z - meltLocation.Z;

            // Squared distance, never square-rooted, so the falloff is quadratic in voxel
            // distance.
            float distance = deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ;

            meltMagnitude -= (int)(distance / 9);

            // The melt level lives in the top byte of the voxel colour. Casting to uint before the
            // shift makes it a logical shift, so the result stays in 0..255 with no sign bits.
            int oldMelt = (int)((uint)(cell.voxel.color & unchecked((int)0xFF000000)) >> 24);
            oldMelt += meltMagnitude;
            // Clamped so the value still fits in one byte when shifted back into place.
            if (oldMelt > 255)
            {
                oldMelt = 255;
            }

            // Puts the new top byte back while keeping the low 24 colour bits. Values of 128 and
            // above make the int negative, but the bit pattern is what matters.
            int newMelt = oldMelt << 24 | (cell.voxel.color & 0x00FFFFFF);

            // Rewrites the same voxel as type 1024, state 8 and the updated colour. The state
            // stays 8, so the cell can be melted again.
            gameReactor.model.WriteCell(pos, 1024, 8, 0, newMelt);
        }
    }

    /// <summary>
    /// Circuit cells in state 64 or 256 are rewritten to state 4 with an orange colour. State 256
    /// is the state CreateBurn's burn balls write. The hit sound plays at most once per call.
    /// </summary>
    public void SparkCircuitArea(GDCell cell)
    {
        bool sparked = false;
        if (cell.cellType == (int)CellTypes.Circuit)
        {
            if (cell.cellState == 64
                || cell.cellState == 256)
            {
                sparked = true;
                GDVector3Int pos = new GDVector3Int(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
                gameReactor.model.WriteCell(pos, 1024, 4, 35, unchecked((int)0xFFFF8000));
            }
        }

        if (sparked)
        {
            circuitHitSounds.PlayRandom();
        }
    }

    public void ShootCutter()
    {
        // The slot is taken before the index wraps, so every array entry is used in turn and the
        // oldest bullet is reused once the array is full.
        GDColliderStreaker bullet = cutterBullets[cutterBulletIndex++];
        if (cutterBulletIndex >= cutterBullets.Length)
        {
            cutterBulletIndex = 0;
        }

        bullet.model.Orientation = cursor.model.Orientation;
        // Fires along the negated first orientation row of the cursor at speed 600. Multiplying by
        // (1,1,1) leaves the vector unchanged.
        bullet.collider.Velocity = 600f * new Vector3(1f, 1f, 1f) * (-cursor.model.Orientation[0]);
        bullet.collider.Position = cursor.model.Position;
        // The streak direction copies the velocity so the trail lines up with the flight path.
        bullet.streaker.direction = bullet.collider.Velocity;
        bullet.Show();
        MuzzleFlash(cursor.model.Position);
        brushViews.Sort();
        audioManager.Play("daisyshoot", saveGameData.Settings.DaisyShootVolume, GDUtils.Random() / 250f - .2f);
    }

    public void MuzzleFlash(Vector3 pos)
    {
        // Uses the same ring scheme as the cutter bullets, but the index advances after use.
        muzzleFlashes[muzzleFlashesIndex].model.Position = pos;
        muzzleFlashes[muzzleFlashesIndex].Flash();
        muzzleFlashesIndex++;
        if (muzzleFlashesIndex >= muzzleFlashes.Length)
        {
            muzzleFlashesIndex = 0;
        }
    }

    /// <summary>
    /// Nothing happens when the germ pool is empty.
    /// </summary>
    public void SpawnGerm(Vector3 position, Vector3 velocity)
    {
        if (germPool.AvailableCount > 0)
        {
            GDGerm germ = germPool.Get();
            germ.Fly(position, velocity);
        }
    }

    /// <summary>
    /// The germ light pool gates the whole spawn, including the germ itself. SpawnGerm checks its
    /// own pool again, so a light can flash with no germ launched.
    /// </summary>
    public void SpawnGermRandom(Vector3 pos)
    {
        if (germLightPool.AvailableCount > 0)
        {

            GDLight germLight = germLightPool.Get();
            germLight.model.Position = pos;
            germLight.Flash();

            GDCell c = gameReactor.model.CellAt(new GDVector3Int(pos));

            // The base direction comes from the neighbours of the cell under the spawn point. It
            // is normalised before jitter, so the jitter has the same size relative to the
            // direction every time.
            Vector3 sproutdir = GDUtils.GetSproutVector(ref c, ref gameReactor.model.BrushData.fastCells, ref neighborsOrtho);
            sproutdir.Normalize();

            // Each axis gets its own random offset with its own random sign, so the germ direction
            // varies slightly.
            sproutdir = new Vector3(sproutdir.X + GDUtils.Random() / 300f * GDUtils.RandomSign(), sproutdir.Y + GDUtils.Random2() / 300f * GDUtils.RandomSign2(), sproutdir.Z + GDUtils.Random3() / 300f * GDUtils.RandomSign3());

            // Guards against a zero direction, which would give the germ no velocity after
            // scaling.
            if (sproutdir.X == 0 && sproutdir.Y == 0 && sproutdir.Z == 0)
            {
                sproutdir.X = .5f;
            }

            // Final speed is about 8 plus the jitter.
            sproutdir *= 8.0f;

            this.SpawnGerm(pos, sproutdir);
            cancerSeedSounds.PlayRandom3D(pos, Vector3.Zero);
        }
    }

    public void SpawnFrag(Vector3 position, Vector3 velocity)
    {
        if (fragPool.AvailableCount > 0)
        {
            GDColliderStreaker frag = fragPool.Get();
            frag.collider.Position = position;
            frag.collider.Velocity = velocity;
            frag.Show();
        }
    }

    public void SpawnBuckyFrag(Vector3 position, Vector3 velocity)
    {
        if (buckyFragPool.AvailableCount > 0)
        {
            GDColliderStreaker frag = buckyFragPool.Get();
            frag.collider.Position = position;
            frag.collider.Velocity = velocity;
            frag.Show();
        }
    }

    public void SpawnJuice(Vector3 position)
    {
        if (juicePool.AvailableCount > 0)
        {
            GDStateBall ball = juicePool.Get();
            ball.collider.Position = position;
            ball.Show();

            juiceCount++;

            // The membrane sound is throttled. It needs the flag set and at least 50 ms since the
            // last play. The flag is cleared here and not set back in this method.
            if (canPlayMembraneHitSound && lastMembraneHitSound < SECore.stopwatch.ElapsedMilliseconds - 50)
            {
                membraneHitSounds.PlayRandom3D(position, Vector3.Zero);
                canPlayMembraneHitSound = false;
                lastMembraneHitSound = SECore.stopwatch.ElapsedMilliseconds;
            }

            UpdateJuiceSound();
        }
    }

    public void UpdateJuiceSound()
    {
    }

    public void PlayCancerEatSound()
    {
        // Plays at the position stored statically on JumpingCancer, not at any spawn location.
        cancerEatSounds.PlayRandom3D(JumpingCancer.cancerEatPosition, Vector3.Zero);
    }

    public void SpawnBlock(Vector3 position)
    {
        if (blockPool.AvailableCount > 0)
        {
            GDStateBall block = blockPool.Get();
            block.collider.Position = position;
            block.Show();
        }
    }

    public void SpawnBurn(Vector3 position)
    {
        if (burnPool.AvailableCount > 0)
        {
            GDStateBall burn = burnPool.Get();
            burn.collider.Position = position;
            burn.Show();
        }
    }

    /// <summary>
    /// This overload sets no EnergyLevel, so the spike keeps whatever the pooled instance already
    /// had. The other overload randomises it.
    /// </summary>
    public void SpawnSpike(Vector3 position, GDDirection direction)
    {
        if (spikePool.AvailableCount > 0)
        {
            Vector3[] orientation = GDUtils.GetOrientation(direction);
            CellCircuitSpike spike = spikePool.Get();
            (spike.collider).BrushModel.Orientation = orientation;
            spike.collider.Position = position;
            spike.Show();
        }
    }

    public void SpawnSpike(Vector3 position, Vector3[] orientation)
    {
        if (spikePool.AvailableCount > 0)
        {
            CellCircuitSpike spike = spikePool.Get();
            spike.collider.BrushModel.Orientation = orientation;
            spike.collider.Position = position;

            // Energy starts at 150 plus a random amount from GDUtils.Random(70).
            spike.EnergyLevel = 150 + GDUtils.Random(70);
            spike.Show();
        }
    }

    public void SpawnSprout(Vector3 position, Vector3 velocity, int timeOffset, bool hatch = true)
    {
        if (jumpSproutPool.AvailableCount > 0)
        {
            GDSprout sprout = jumpSproutPool.Get();
            sprout.collider.Velocity = velocity;
            sprout.collider.Position = position;

            Vector3 b;
            // Picks a helper vector that is never parallel to velocity. When velocity lies along Y
            // (X and Z zero), adding 1 to Y would leave it parallel, so X is bumped instead.
            if (velocity.X == 0 && velocity.Z == 0)
            {
                b = new Vector3(velocity.X + 1, velocity.Y, velocity.Z);
            }
            else
            {
                b = new Vector3(velocity.X, velocity.Y + 1, velocity.Z);
            }
            // The cross product is perpendicular to velocity. It is then rotated about the
            // velocity axis by a random angle, so the acceleration curves the sprout off to a
            // random side.
            Vector3 a = Vector3.Cross(velocity, b);
            a.Normalize();
            Matrix m = Matrix.CreateFromAxisAngle(Vector3.Normalize(velocity), GDUtils.Random() / 100f * 2 * (float)Math.PI);

            sprout.collider.Acceleration = Vector3.Transform(a, m);

            if (hatch)
            {
                // Later offsets shorten growth. For example, timeOffset 1000 gives 2000 - 700 =
                // 1300.
                sprout.growthTimer.duration = 2000 - (int)(timeOffset * .7f);
                sprout.pulseAlphaTweener.Duration = ((CellLevel)Level).sproutGestationTime;
                ((SEFunctionCosine)sprout.pulseAlphaTweener.Function).Cycles = (((CellLevel)Level).sproutGestationTime + 1000) / 1000;
                sprout.hatchAlphaTweener.Duration = ((CellLevel)Level).sproutHatchTime;
                sprout.Show();
            }
            else
            {
                // Without hatching, the pulse and hatch tweeners are left untouched.
                sprout.SproutImmediately();
            }

            brushViews.Sort();
        }
    }

    /// <summary>
    /// Used as the Swapper for normal bullets. It turns bullet-touched cells into juice, but only
    /// inside the reaction area.
    /// </summary>
    public void MembraneHit(GDCell cell)
    {
        if (cell.voxel.X < gameReactor.reactor.ReactionAreaStart.X
            || cell.voxel.Y < gameReactor.reactor.ReactionAreaStart.Y
            || cell.voxel.Z < gameReactor.reactor.ReactionAreaStart.Z
            || cell.voxel.X > gameReactor.reactor.ReactionAreaEnd.X
            || cell.voxel.Y > gameReactor.reactor.ReactionAreaEnd.Y
            || cell.voxel.Z > gameReactor.reactor.ReactionAreaEnd.Z)
        {
            return;
        }

        // Juice writes CellState 3 (see CreateJuice), so cells already juiced do not spawn more
        // juice.
        if (cell.cellState == 3)
        {
            return;
        }

        SpawnJuice(new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z));
    }

    public override void RestoreNecessaryEntities()
    {
        base.RestoreNecessaryEntities();

        // The cursor reticle is only put back into the brush lists when sprites are shown.
        if (!Level.hideSprites)
        {
            brushModels.Add(this.cursorReticle.model.Name, this.cursorReticle.model);
            brushViews.Add(cursorReticle.view);
        }

        // Ends the failure overlay script only if the process host is still running it.
        if (this.processHost.Processables.Contains(this.waitForFailureOverlayScript))
        {
            waitForFailureOverlayScript.End();
        }
    }

    public override void FinalizeLevelLoad()
    {
        base.FinalizeLevelLoad();
    }

    public SETweenerAudioEngine CreateMusicTweener()
    {
        // Fades musicEngine's "Temp" value from 0 to 1 over 2000, then reports "MusicTweenerDone"
        // to this game.
        return new SETweenerAudioEngine(musicEngine, "Temp", 0.0f, 1.0f, 2000)
        {
            DoneEvent = "MusicTweenerDone",
            Listeners = { this },
        };
    }

    public GDColliderStreaker CreateBullet()
    {
        // Every normal bullet gets its own GDBrushModel built from the shared bulletData.
        GDColliderStreaker streaker = new GDColliderStreaker(this, new GDBrushModel(bulletData), gameReactor.model, gameReactor.view);
        streaker.model.OrientationEnabled = true;

        streaker.collider.Listeners.Add(this);

        streaker.collider.CollideMessage = "BulletCollided";
        streaker.collider.CollisionMask = 3816;

        streaker.collider.DoneMessage = "BulletDone";

        streaker.streaker.CellType = 256;
        streaker.streaker.CellState = 16;
        streaker.streaker.Color = 0x33FFAA00;
        // The trail cells get the fade rule, so they are expected to fade out over later reactor
        // steps.
        streaker.streaker.Rule = fade.GetDelegate();
        streaker.streaker.ShouldBlend = true;
        // Cells matching SwapMask 16 that the streak passes through are handed to MembraneHit.
        streaker.streaker.Swapper = MembraneHit;
        streaker.streaker.SwapMask = 16;

        return streaker;
    }

    public GDColliderStreaker CreateCutterBullet()
    {
        GDColliderStreaker streaker = new GDColliderStreaker(
            this,
            new GDBrushModel(bulletData),
            gameReactor.model,
            gameReactor.view);

        streaker.model.OrientationEnabled = true;

        streaker.collider.Listeners.Add(this);

        // With mask 0 this bullet collides through no mask. It acts through its streak, which
        // overwrites cells matching OverwriteMask 36.
        streaker.collider.CollisionMask = 0;

        streaker.collider.CollideMessage = "CutterBulletCollided";

        streaker.collider.DoneMessage = "CutterBulletDone";

        streaker.streaker.CellType = 8;
        // CellState and Color reuse the same packed value.
        streaker.streaker.CellState = unchecked((int)0x66FF0000);
        streaker.streaker.CellModifier = unchecked((int)0xFFFFFF00);
        streaker.streaker.Color = 0x66FF0000;
        streaker.streaker.ShouldClipToReactionArea = true;
        streaker.streaker.ShouldStreakToEdge = true;
        streaker.streaker.OverwriteCells = true;
        streaker.streaker.OverwriteMask = 36;
        // The region starts one voxel before the reaction area on each axis, so the clipped streak
        // can still reach the lower edge.
        streaker.streaker.ReactionArea = new GDRegion(gameReactor.reactor.ReactionAreaStart - new GDIndex(1, 1, 1),
        gameReactor.reactor.ReactionAreaEnd);

        return streaker;
    }

    public GDGerm CreateGerm()
    {
        GDGerm germ = new GDGerm(this, new GDBrushModel(germData), gameReactor.model, gameReactor.view);

        germ.collider.Listeners.Add(this);

        // Germs write cancerBrush into membrane and buckyInfectBrush into bucky fibre. The brush
        // objects are shared, not copied.
        germ.membraneBrush = cancerBrush;
        germ.buckyfiberBrush = buckyInfectBrush;
        return germ;
    }

    public GDColliderStreaker CreateFrag()
    {
        GDColliderStreaker frag = new GDColliderStreaker(
            this,
            new GDBrushModel(fragData),
            gameReactor.model,
            gameReactor.view);

        frag.view.RenderOperation = GDRenderOperation.Copy;

        frag.collider.Listeners.Add(this);

        // CallData is the frag itself, so the "FragCollided"/"FragDone" handlers receive the
        // instance that raised them.
        frag.collider.CallData = frag;
        frag.collider.CollisionMask = 184;
        frag.collider.CollideMessage = "FragCollided";

        frag.collider.DoneMessage = "FragDone";

        frag.streaker.Color = unchecked((int)0x80FFFFFF);
        frag.streaker.CellType = 256;
        frag.streaker.CellState = 40;
        frag.streaker.Rule = fade.GetDelegate();
        frag.streaker.ShouldBlend = true;
        frag.streaker.ShouldStreakToEdge = false;
        return frag;
    }

    public GDColliderStreaker CreateBuckyFrag()
    {
        GDColliderStreaker frag = new GDColliderStreaker(
            this,
            new GDBrushModel(buckyFragData),
            gameReactor.model,
            gameReactor.view);

        frag.view.RenderOperation = GDRenderOperation.Copy;

        frag.collider.Listeners.Add(this);

        frag.collider.CallData = frag;
        // This differs from the normal frag only in brush data, mask, messages and colour.
        frag.collider.CollisionMask = 1064;
        frag.collider.CollideMessage = "BuckyFragCollided";

        frag.collider.DoneMessage = "BuckyFragDone";

        frag.streaker.Color = unchecked((int)0xAAFFFF00);
        frag.streaker.CellType = 256;
        frag.streaker.CellState = 40;
        frag.streaker.Rule = fade.GetDelegate();
        frag.streaker.ShouldBlend = true;
        frag.streaker.ShouldStreakToEdge = false;
        return frag;
    }

    public GDLight CreateGermLight()
    {
        GDLight light = new GDLight(this, new GDBrushModel(germLightData), gameReactor.view);

        light.Listeners.Add(this);
        light.DoneMessage = "GermLightDone";
        return light;
    }

    public CellJuice CreateJuice()
    {
        // The object initializer adds this game to Listeners and sets a target mask of 16. Juice
        // writes state 3, which MembraneHit checks to avoid respawning juice.
        return new CellJuice(this, new GDBrushModel(juiceData), gameReactor.model, gameReactor.view)
        {
            Listeners = { this },
            TargetMask = 16,
            CellState = 3,
            DoneMessage = "JuiceDone"
        };
    }

    public GDStateBall CreateBlock()
    {
        // The blocker writes state 2 into target-mask-1024 cells every frame while visible. It
        // fades in over 1000, holds for 15000, then fades out over 10000.
        GDStateBall block = new CellCircuitBlocker(this, new GDBrushModel(blockData), gameReactor.model, gameReactor.view);
        block.Listeners.Add(this);
        block.TargetMask = 1024;
        block.CellState = 2;
        block.SimpleUndo = false;
        block.fadeInTweener.Duration = 1000;
        block.fadeOutTweener.Duration = 10000;
        block.fullyLitPause.duration = 15000;
        block.DoneMessage = "BlockDone";
        block.WriteEveryFrame = true;
        block.view.RenderOperation = GDRenderOperation.Copy;
        return block;
    }

    public GDStateBall CreateBurn()
    {
        // Same pattern as the block, but it writes state 256, which SparkCircuitArea sparks on. It
        // holds for a shorter time (8000) and fades out longer (30000).
        GDStateBall burn = new CellCircuitBurn(this, new GDBrushModel(burnData), gameReactor.model, gameReactor.view);
        burn.Listeners.Add(this);
        burn.TargetMask = 1024;
        burn.CellState = 256;
        burn.SimpleUndo = false;
        burn.fadeInTweener.Duration = 1000;
        burn.fadeOutTweener.Duration = 30000;
        burn.fullyLitPause.duration = 8000;
        burn.DoneMessage = "BurnDone";
        burn.WriteEveryFrame = true;
        burn.view.RenderOperation = GDRenderOperation.Light;

        return burn;
    }

    public CellCircuitSpike CreateSpike()
    {
        CellCircuitSpike spike = new CellCircuitSpike(this, new GDBrushModel(spikeData), gameReactor.model, gameReactor.view);
        spike.model.OrientationEnabled = true;
        spike.TargetMask = 1024;
        spike.Listeners.Add(this);
        // Orientation is enabled first so the cache is built for the oriented model. SpawnSpike
        // later assigns orientations from it.
        spike.model.PrecalculateOrientationCache();
        return spike;
    }

    public SEWidgetAnimation CreateFullScreenOverlay()
    {
        SEWidgetAnimation r = new SEWidgetAnimation(Color.White, spriteBatch, this);
        r.DoneMessage = "FullScreenFlashDone";
        // CallData is the overlay itself, so "FullScreenFlashDone" identifies which overlay
        // finished.
        r.CallData = r;
        r.Listeners.Add(this);

        return r;
    }

    public GDSprout CreateJumpSprout()
    {
        GDSprout sprout = new GDSprout(this, new GDBrushModel(sproutData), gameReactor.model, gameReactor.view);
        sprout.view.RenderOperation = GDRenderOperation.Average;

        sprout.collider.Listeners.Add(this);

        // The collider message and the sprout's own DoneMessage are separate channels. Both go to
        // this game.
        sprout.collider.CollideMessage = "JumpingCancerCollided";

        sprout.collider.DoneMessage = "JumpingCancerDone";

        sprout.streaker.CellType = 32;
        sprout.streaker.CellState = 0;
        sprout.streaker.CellModifier = 2;
        sprout.streaker.Color = unchecked((int)0xFF220022);
        sprout.streaker.ShouldClipToReactionArea = true;
        sprout.streaker.OverwriteCells = true;
        // The sprout streak overwrites cells matching mask 16 inside the exact reaction area,
        // unlike the cutter's region, which is widened by one voxel.
        sprout.streaker.OverwriteMask = 16;
        sprout.streaker.ReactionArea = new GDRegion(gameReactor.reactor.ReactionAreaStart,
            gameReactor.reactor.ReactionAreaEnd);

        // This is the default growth time. SpawnSprout shortens it when hatching.
        sprout.growthTimer.duration = 2000;
        sprout.DoneMessage = "JumpSproutDone";
        sprout.Listeners.Add(this);

        return sprout;
    }

    public CellEnemyNanite CreateEnemyNanite()
    {
        CellEnemyNanite enemy = new CellEnemyNanite(this, new GDBrushModel(germData), gameReactor.model, gameReactor.view);
        // The collider and the nanite send the same message with the same CallData, so one handler
        // covers both.
        enemy.collider.DoneMessage = "EnemyNaniteDone";
        enemy.DoneMessage = "EnemyNaniteDone";
        enemy.collider.CallData = enemy;
        enemy.CallData = enemy;
        enemy.Listeners.Add(this);
        return enemy;
    }

    /// <summary>
    /// Unlike the Spawn methods, this does not check AvailableCount first, so what an empty pool
    /// yields depends on the pool.
    /// </summary>
    public CellEnemyNanite GetEnemyNanite()
    {
        return nanitePool.Get();
    }

    #endregion
}
