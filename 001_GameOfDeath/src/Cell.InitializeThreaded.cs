using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using SimpleEngine;
using GameOfDeath;
using CellLib;

#if XBOX
#endif

public partial class Cell : GDGame
{
    protected void InitializeThreaded()
    {
        // build song list
        musicGlobals = new List<string>()
            {
                "TitleVolume",
                "MusicL1Volume",
                "MusicL3Volume",
                "MusicL4Volume",
                "PulseLoopVolume",
                "FailureLoopVolume",
                "MoodTrackVolume",
                "MusicCS1Volume",
                "MusicL2Volume",
                "MusicL5Volume",
                "MusicL6Volume",
                "MusicL7Volume",
                
            };
        foreach (string s in musicGlobals)
            musicEngine.SetGlobalVariable(s, 0);

        float blendSong = saveGameData.Settings.DefaultMusicVolume;
        float blendPulse = saveGameData.Settings.BlendPulseVolume;
        float songTime = saveGameData.Settings.BlendSongVolume;

        musicTweeners = new SEPool<SETweenerAudioEngine>(30, CreateMusicTweener);
    
        musicTargets = new Dictionary<string, CellMusicTarget>();

        musicTargets["TitleSong"] = new CellMusicTarget();
        musicTargets["TitleSong"].TrackTargets["TitleVolume"] = blendSong;
        musicTargets["TitleSong"].BuildStaticData(musicEngine);

        musicTargets["TitlePulseSong"] = new CellMusicTarget();
        musicTargets["TitlePulseSong"].TrackTargets["TitleVolume"] = songTime;
        musicTargets["TitlePulseSong"].TrackTargets["PulseLoopVolume"] = 0.15f;
        musicTargets["TitlePulseSong"].BuildStaticData(musicEngine);

        musicTargets["PulseLoop"] = new CellMusicTarget();
        musicTargets["PulseLoop"].TrackTargets["PulseLoopVolume"] = saveGameData.Settings.PulseLoopVolume;
        musicTargets["PulseLoop"].BuildStaticData(musicEngine);

        musicTargets["PulseLoopLight"] = new CellMusicTarget();
        musicTargets["PulseLoopLight"].TrackTargets["PulseLoopVolume"] = saveGameData.Settings.PulseLoopLightVolume;
        musicTargets["PulseLoopLight"].BuildStaticData(musicEngine);

        musicTargets["PulseLoopLoud"] = new CellMusicTarget();
        musicTargets["PulseLoopLoud"].TrackTargets["PulseLoopVolume"] = 0.8f;
        musicTargets["PulseLoopLoud"].BuildStaticData(musicEngine);


        duckSong.TrackTargets["TitleVolume"] = 0;
        duckSong.TrackTargets["MusicL1Volume"] = 0;
        duckSong.TrackTargets["MusicL3Volume"] = 0;
        duckSong.TrackTargets["MusicL4Volume"] = 0;
        duckSong.TrackTargets["MusicCS1Volume"] = 0;
        duckSong.TrackTargets["PulseLoopVolume"] = 0;
        duckSong.TrackTargets["FailureLoopVolume"] = 0;
        duckSong.TrackTargets["MoodTrackVolume"] = 0;
        duckSong.TrackTargets["MusicL2Volume"] = 0;
        duckSong.TrackTargets["MusicL5Volume"] = 0;
        duckSong.TrackTargets["MusicL6Volume"] = 0;
        duckSong.TrackTargets["MusicL7Volume"] = 0;
        duckSong.BuildStaticData(musicEngine);
        musicTargets["DuckSong"] = duckSong;

        musicTargets["Silence"] = new CellMusicTarget();

        musicTargets["CS01SongStart"] = new CellMusicTarget();
        musicTargets["CS01SongStart"].TrackTargets["PulseLoopVolume"] = blendPulse;
        musicTargets["CS01SongStart"].TrackTargets["MusicCS1Volume"] = blendSong;
        musicTargets["CS01SongStart"].BuildStaticData(musicEngine);

        musicTargets["CS01Song"] = new CellMusicTarget();
        musicTargets["CS01Song"].TrackTargets["MusicCS1Volume"] = blendSong;
        musicTargets["CS01Song"].BuildStaticData(musicEngine);

        musicTargets["CS01SongEnd"] = new CellMusicTarget();
        musicTargets["CS01SongEnd"].TrackTargets["PulseLoopVolume"] = 0.25f;
        musicTargets["CS01SongEnd"].TrackTargets["MusicL1Volume"] = 0.4f;
        musicTargets["CS01SongEnd"].BuildStaticData(musicEngine);

        musicTargets["CS01SongEnd2"] = new CellMusicTarget();
        musicTargets["CS01SongEnd2"].TrackTargets["PulseLoopVolume"] = blendSong;
        musicTargets["CS01SongEnd2"].BuildStaticData(musicEngine);

        CreateLevelSongs("Tut01"
            , "MusicL1Volume"
            , saveGameData.Settings.DefaultMusicVolume
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , saveGameData.Settings.FailureSongEndVolume);
        CreateLevelSongs("Tut02"
            , "MusicL4Volume"
            , saveGameData.Settings.DefaultMusicVolumeForLoudSongs
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , saveGameData.Settings.FailureSongEndVolumeForLoudSongs);
        CreateLevelSongs("Tut03"
            , "MusicL3Volume"
            , saveGameData.Settings.DefaultMusicVolume
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , saveGameData.Settings.FailureSongEndVolume);
        CreateLevelSongs("Lev02"
            , "MusicL1Volume"
            , saveGameData.Settings.DefaultMusicVolume
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , saveGameData.Settings.FailureSongEndVolume);
        CreateLevelSongs("Lev01"
            , "MusicL6Volume"
            , saveGameData.Settings.DefaultMusicVolume
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , saveGameData.Settings.FailureSongEndVolume);
        CreateLevelSongs("Tut04"
            , "MusicL5Volume"
            , 0.294f
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , 0.25f);
        CreateLevelSongs("Lev03"
            , "MusicL2Volume"
            , 0.3f
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , 0.23f);
        CreateLevelSongs("Lev05"
            , "MusicL6Volume"
            , saveGameData.Settings.DefaultMusicVolumeForLoudSongs
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , saveGameData.Settings.FailureSongEndVolumeForLoudSongs);
        CreateLevelSongs("Lev06"
            , "MusicL5Volume"
            , 0.294f
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , 0.25f);
        CreateLevelSongs("Lev08"
            , "MusicL2Volume"
            , 0.3f
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , 0.23f);


        musicTargets["Lev09Song"] = new CellMusicTarget();
        musicTargets["Lev09Song"].TrackTargets["MoodTrackVolume"] = 0.42f;
        musicTargets["Lev09Song"].TrackTargets["PulseLoopVolume"] = 0.25f;
        musicTargets["Lev09Song"].BuildStaticData(musicEngine);

        musicTargets["Lev09PulseSong"] = new CellMusicTarget();
        musicTargets["Lev09PulseSong"].TrackTargets["MoodTrackVolume"] = songTime;
        musicTargets["Lev09PulseSong"].TrackTargets["PulseLoopVolume"] = blendPulse;
        musicTargets["Lev09PulseSong"].BuildStaticData(musicEngine);

        musicTargets["CutSceneMoodTrack"] = new CellMusicTarget();
        musicTargets["CutSceneMoodTrack"].TrackTargets["MoodTrackVolume"] = songTime;
        musicTargets["CutSceneMoodTrack"].TrackTargets["PulseLoopVolume"] = 0.25f;
        musicTargets["CutSceneMoodTrack"].BuildStaticData(musicEngine);

        CreateLevelSongs("Lev10"
            , "MusicL7Volume"
            , saveGameData.Settings.DefaultMusicVolume
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , saveGameData.Settings.FailureSongEndVolume);
        CreateLevelSongs("Lev11"
            , "MusicL3Volume"
            , saveGameData.Settings.DefaultMusicVolume
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , saveGameData.Settings.FailureSongEndVolume);
        CreateLevelSongs("Lev12"
            , "MusicL4Volume"
            , saveGameData.Settings.DefaultMusicVolumeForLoudSongs
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , saveGameData.Settings.FailureSongEndVolumeForLoudSongs);
        CreateLevelSongs("Lev13"
            , "MusicL1Volume"
            , saveGameData.Settings.DefaultMusicVolume
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , saveGameData.Settings.FailureSongEndVolume);
        CreateLevelSongs("Lev15"
            , "MusicL3Volume"
            , saveGameData.Settings.DefaultMusicVolume
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , saveGameData.Settings.FailureSongEndVolume);
        CreateLevelSongs("Lev18"
            , "MusicL2Volume"
            , 0.3f
            , saveGameData.Settings.FailureStartVolume
            , saveGameData.Settings.FailureEndVolume
            , 0.23f);

        // set up initial level
        this.Level = new CellLevel00(this);

        fullScreenFlashes = new SEPool<SEWidgetAnimation>(300, CreateFullScreenOverlay);
        redFlash = new SEWidgetAnimation(Color.Red, spriteBatch, this);
        // The gradient box flashes over a cutscene panel (Lev10): above the panels' layer 1001.
        gradient = new SEWidgetBox[] { new SEWidgetBox(spriteBatch, texture) };
        gradient[0].Listeners.Add(this);
        gradient[0].Layer = 1002;
        gradientAnimations = new SEWidgetAnimation[] { new SEWidgetAnimation(Color.White, spriteBatch, this, gradient[0]) };

        bulletCells[0, 0, 3] = unchecked((int)0x80FFFFFF);
        bulletCells[0, 0, 2] = unchecked((int)0xFFFFFFFF);
        bulletCells[0, 0, 1] = unchecked((int)0xFFFFFF00);
        bulletCells[0, 0, 0] = unchecked((int)0x80FFF600);

        bulletData = new GDBrushData(bulletCells);

        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    corrosionCells[i, j, k] = 89456640;
                }
            }
        }

        GDBrushData corrosionData = new GDBrushData(corrosionCells);
        corrosionBrush = new GDBrushModel(corrosionData);
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    corrosionBrush.BrushData.fastCells[i][j][k].cellType = (int)CellTypes.Corrosion;
                    corrosionBrush.BrushData.fastCells[i][j][k].cellModifier = 140;
                }
            }
        }

        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 5; j++)
            {
                for (int k = 0; k < 5; k++)
                {
                    if ((2 - i) * (2 - i) + (2 - j) * (2 - j) + (2 - k) * (2 - k) <= 2 * 2)
                    {
                        formCells[i, j, k] = unchecked((int)0xFF5F5FBD);
                    }
                }
            }
        }

        GDBrushData formData = new GDBrushData(formCells);
        formBrush = new GDBrushModel(formData);
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 5; j++)
            {
                for (int k = 0; k < 5; k++)
                {
                    if (formBrush.BrushData.fastCells[i][j][k].voxel.color != 0)
                    {
                        formBrush.BrushData.fastCells[i][j][k].cellType = (int)CellTypes.JumpingCancer;
                        formBrush.BrushData.fastCells[i][j][k].cellState = 1111123;
                        formBrush.BrushData.fastCells[i][j][k].cellModifier = 100;
                    }
                }
            }
        }

        GDBrushData formGermsData = new GDBrushData(formCells);
        formBrushGerms = new GDBrushModel(formGermsData);
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 5; j++)
            {
                for (int k = 0; k < 5; k++)
                {
                    if (formBrushGerms.BrushData.fastCells[i][j][k].voxel.color != 0)
                    {
                        formBrushGerms.BrushData.fastCells[i][j][k].voxel.color = unchecked((int)0xFD5F5FBD);
                        formBrushGerms.BrushData.fastCells[i][j][k].cellType = (int)CellTypes.JumpingCancer;
                        formBrushGerms.BrushData.fastCells[i][j][k].cellState = 1111123;
                        formBrushGerms.BrushData.fastCells[i][j][k].cellModifier = 100;
                    }
                }
            }
        }

        GDAudioRuleContinuous burnRule = new GDAudioRuleContinuous(audioManager);
        burnRule.Sound = "BurnLoop";
        burnRule.Color = unchecked((int)0x80FFF600);
        burnRule.RangeVolume = new float[] { 0, saveGameData.Settings.AcidMaxVolume };
        burnRule.Range = new int[] { 2, 800 };
        this.audioManager.Rules.Add(burnRule);

        GDAudioRuleContinuous corrosionRule = new GDAudioRuleContinuous(audioManager);
        corrosionRule.Sound = "corrosion";
        corrosionRule.CellType = 512;
        corrosionRule.RangeVolume = new float[] { 0, saveGameData.Settings.CorrosionMaxVolume };
        corrosionRule.Range = new int[] { 20, 300 };
        this.audioManager.Rules.Add(corrosionRule);

        antibodyLow = new GDAudioRuleContinuous(audioManager);
        antibodyLow.Sound = "FX_AntibodyLoop_Few";
        antibodyLow.Color = 1157550288;
        antibodyLow.RangeVolume = new float[] { saveGameData.Settings.AntibodyLoopMinVolume, saveGameData.Settings.AntibodyLoopMaxVolume };
        antibodyLow.Range = new int[] { 10, 500 };
        antibodyLow.Cutoff = 550;
        this.audioManager.Rules.Add(antibodyLow);

        antibodyHigh = new GDAudioRuleContinuous(audioManager);
        antibodyHigh.Sound = "FX_AntibodyLoop_Many";
        antibodyHigh.Color = 1157550288;
        antibodyHigh.RangeVolume = new float[] { saveGameData.Settings.AntibodyLoopMinVolume, saveGameData.Settings.AntibodyLoopMaxVolume };
        antibodyHigh.Range = new int[] { 500, 1200 };
        this.audioManager.Rules.Add(antibodyHigh);

        wireBurnLoop = new GDAudioRuleExternal(audioManager);
        wireBurnLoop.Sound = "FX_ElectricBurnLoop";
        wireBurnLoop.FadeSpeed = 0.15f;
        wireBurnLoop.Function.End = saveGameData.Settings.WireBurnMaxVolume;
        wireBurnLoop.Function.Start = 0;
        this.audioManager.Rules.Add(wireBurnLoop);

        int[,,] nullCells = new int[3, 3, 3];
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    nullCells[i, j, k] = 0;
                }
            }
        }

        GDBrushData nullData = new GDBrushData(nullCells);
        nullBrush = new GDBrushModel(nullData);
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    nullBrush.BrushData.fastCells[i][j][k].cellType = 0;
                    nullBrush.BrushData.fastCells[i][j][k].cellState = 0;
                    nullBrush.BrushData.fastCells[i][j][k].cellModifier = 0;
                }
            }
        }

        bullets = new GDColliderStreaker[20];
        for (int i = 0; i < 20; i++)
        {
            bullets[i] = CreateBullet();
        }

        cutterBullets = new GDColliderStreaker[20];
        for (int i = 0; i < 20; i++)
        {
            cutterBullets[i] = CreateCutterBullet();
        }

        GDBrushData ballData = GDUtils.GetLightBallData(21, unchecked((int)0xB0FFFF40), 0.8f);
        bulletFlashes = new GDLight[20];
        for (int i = 0; i < 20; i++)
        {
            bulletFlashes[i] = new GDLight(this, new GDBrushModel(ballData), gameReactor.view);
        }

        GDBrushData muzzData = GDUtils.GetLightBallData(8, unchecked((int)0xFFFFFF00), 0.6f);
        muzzleFlashes = new GDLight[12];
        for (int i = 0; i < 12; i++)
        {
            muzzleFlashes[i] = new GDLight(this, new GDBrushModel(muzzData), gameReactor.view);
            muzzleFlashes[i].view.Layer = 200 + i;
            muzzleFlashes[i].alphaTweener.Duration = 400;
        }

        sproutCells = GDUtils.GetLightBallCells(11, unchecked((int)0xFFFF00FF), 0.6f);
        sproutData = new GDBrushData(sproutCells);
        jumpSproutPool = new SEPool<GDSprout>(200, CreateJumpSprout);

        daisyCutterStreaker = new GDBrushStreaker(cursor.model, gameReactor.model);
        daisyCutterStreaker.CellType = 8;
        daisyCutterStreaker.CellState = 1727987712;
        daisyCutterStreaker.CellModifier = unchecked((int)0xFFFFFF00);
        daisyCutterStreaker.Color = 1727987712;
        daisyCutterStreaker.ShouldClipToReactionArea = true;
        daisyCutterStreaker.OverwriteCells = false;
        daisyCutterStreaker.ReactionArea = new GDRegion(gameReactor.reactor.ReactionAreaStart,
            gameReactor.reactor.ReactionAreaEnd);

        buckyfiberStreaker = new GDBrushStreaker(cursor.model, gameReactor.model);
        buckyfiberStreaker.CellType = 8;
        buckyfiberStreaker.CellState = unchecked((int)0xFF666666);
        buckyfiberStreaker.CellModifier = unchecked((int)0xFF8888FF);
        buckyfiberStreaker.Color = unchecked((int)0xFF666666);
        buckyfiberStreaker.ShouldClipToReactionArea = false;
        buckyfiberStreaker.ShouldConfineToReactionArea = true;
        buckyfiberStreaker.OverwriteCells = true;
        buckyfiberStreaker.OverwriteMask = 822;

        buckyfiberStreaker.ReactionArea = new GDRegion(gameReactor.reactor.ReactionAreaStartPlus,
            gameReactor.reactor.ReactionAreaEndMinus);

        buckyfiberCollider = new GDBrushColliderComplex(cursor.model, (GDBrushModel)gameReactor.model);
        buckyfiberCollider.CollideWithAdjacent = true;
        buckyfiberCollider.CollisionMask = 64;
        buckyfiberCollider.IgnoreMask = 64;
        buckyfiberCollider.CollideMessage = "CursorCollided";
        buckyfiberCollider.Listeners.Add(this);

        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    if ((i == 1 && j == 1) || (j == 1 && k == 1) || (i == 1 && k == 1))
                    {
                        cancerCells[i, j, k] = unchecked((int)0xFF400040);
                    }
                }
            }
        }

        GDBrushData _cancerData = new GDBrushData(cancerCells);
        cancerBrush = new GDBrushModel(_cancerData);
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    if ((i == 1 && j == 1) || (j == 1 && k == 1)
                        || (i == 1 && k == 1))
                    {
                        cancerBrush.BrushData.fastCells[i][j][k].cellType = (int)CellTypes.JumpingCancer;
                        cancerBrush.BrushData.fastCells[i][j][k].cellState = 1;
                    }
                }
            }
        }

        GDBrushData _buckyInfectData = new GDBrushData(acidCells);
        buckyInfectBrush = new GDBrushModel(_buckyInfectData);
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    buckyInfectBrush.BrushData.fastCells[i][j][k].cellType = (int)CellTypes.Buckyfiber;
                    buckyInfectBrush.BrushData.fastCells[i][j][k].cellState = 8;
                    buckyInfectBrush.BrushData.fastCells[i][j][k].cellModifier = 0;
                    buckyInfectBrush.BrushData.fastCells[i][j][k].voxel.color = unchecked((int)0x99FF0000);
                }
            }
        }

        GDBrushData _singeData = new GDBrushData(acidCells);
        singeBrush = new GDBrushModel(_singeData);
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    singeBrush.BrushData.fastCells[i][j][k].cellType = (int)CellTypes.Circuit;
                    singeBrush.BrushData.fastCells[i][j][k].cellState = 64;
                    singeBrush.BrushData.fastCells[i][j][k].cellModifier = 0;
                    singeBrush.BrushData.fastCells[i][j][k].voxel.color = unchecked((int)0x33FF3300);
                }
            }
        }
        GDUtils.NullCell(singeBrush.BrushData.fastCells[0][0][0]);
        GDUtils.NullCell(singeBrush.BrushData.fastCells[0][0][2]);
        GDUtils.NullCell(singeBrush.BrushData.fastCells[0][2][0]);
        GDUtils.NullCell(singeBrush.BrushData.fastCells[2][0][0]);
        GDUtils.NullCell(singeBrush.BrushData.fastCells[2][2][0]);
        GDUtils.NullCell(singeBrush.BrushData.fastCells[0][2][2]);
        GDUtils.NullCell(singeBrush.BrushData.fastCells[2][0][2]);
        GDUtils.NullCell(singeBrush.BrushData.fastCells[2][2][2]);

        germCells = GDUtils.GetLightBallCells(7, unchecked((int)0xFFFF0000), 0.1f);
        germCells[3, 3, 3] = unchecked((int)0xFFFF0000);
        germData = new GDBrushData(germCells);

        germPool = new SEPool<GDGerm>(200, CreateGerm);
                    
        germLightData = GDUtils.GetLightBallData(15, unchecked((int)0xFFFF1111), 0.8f);
        germLightPool = new SEPool<GDLight>(50, CreateGermLight);

        juiceCells = GDUtils.GetLightBallCells(7, unchecked((int)0xFFFF5500), 0.2f);
        juiceData = new GDBrushData(juiceCells);
        juicePool = new SEPool<CellJuice>(2000, CreateJuice);

        blockCells = GDUtils.GetLightBallCells(5, unchecked((int)0xFFDDDD00), 0.2f);
        blockData = new GDBrushData(blockCells);
        blockPool = new SEPool<GDStateBall>(500, CreateBlock);

        burnCells = GDUtils.GetLightBallCells(7, unchecked((int)0xFFDD4400), 0.4f);
        burnData = new GDBrushData(burnCells);
        burnPool = new SEPool<GDStateBall>(500, CreateBurn);

        fragCells = GDUtils.GetLightBallCells(7, unchecked((int)0xFFFFFFFF), 0.1f);
        fragCells[3, 3, 3] = unchecked((int)0xFFFFFFFF);
        fragData = new GDBrushData(fragCells);

        fragPool = new SEPool<GDColliderStreaker>(100, CreateFrag);

        buckyFragCells = GDUtils.GetLightBallCells(7, unchecked((int)0xFFFFFF00), 0.1f);
        buckyFragCells[3, 3, 3] = unchecked((int)0xFFFFFF00);
        buckyFragData = new GDBrushData(buckyFragCells);

        buckyFragPool = new SEPool<GDColliderStreaker>(250, CreateBuckyFrag);

        spikeCells = new int[3, 3, 5];
        for (int x = 0; x < 3; x++)
        {
            for (int y = 0; y < 3; y++)
            {
                for (int z = 0; z < 5; z++)
                {
                    spikeCells[x, y, z] = 0;
                }
            }
        }
        spikeCells[1, 1, 4] = 0x00000000;
        spikeCells[1, 2, 4] = 0x00000000;
        spikeCells[1, 1, 3] = 0x40FF0000;
        spikeCells[1, 2, 3] = 0x40FF0000;
        spikeCells[1, 1, 2] = 0x40FF0000;
        spikeCells[1, 2, 2] = 0x40FF0000;
        spikeCells[1, 1, 1] = 0x40FF0000;
        spikeCells[1, 2, 1] = 0x40FF0000;
        spikeCells[1, 1, 0] = 0x10FFFFFF;
        spikeData = new GDBrushData(spikeCells);
        spikePrototype = new GDBrushModel(spikeData);
        spikePrototype.OrientationEnabled = true;
        spikePrototype.PrecalculateOrientationCache();
        spikePool = new SEPool<CellCircuitSpike>(50, CreateSpike);

        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    acidCells[i, j, k] = unchecked((int)0x80FFF600);
                }
            }
        }

        GDBrushData acidData = new GDBrushData(acidCells);
        acidBrush = new GDBrushModel(acidData);
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    acidBrush.BrushData.fastCells[i][j][k].cellType = (int)CellTypes.Acid;
                    acidBrush.BrushData.fastCells[i][j][k].cellState = 16;
                    acidBrush.BrushData.fastCells[i][j][k].cellModifier = 0;
                }
            }
        }

        nanitePool = new SEPool<CellEnemyNanite>(200, CreateEnemyNanite);

        cancerHUDEffect1 = new CellHUDEffectManager(spriteBatch, texture);
        cancerHUDEffect2 = new CellHUDEffectManager(spriteBatch, texture);

        membraneHUDEffect1 = new CellHUDEffectManager(spriteBatch, texture);
        membraneHUDEffect2 = new CellHUDEffectManager(spriteBatch, texture);
        
        seedHUDEffect1 = new CellHUDEffectManager(spriteBatch, texture);
        seedHUDEffect2 = new CellHUDEffectManager(spriteBatch, texture);

        circuitHUDEffect1 = new CellHUDEffectManager(spriteBatch, texture);
        circuitHUDEffect2 = new CellHUDEffectManager(spriteBatch, texture);
        
        initialized = true;
        }
    }
