/*
 * Registers the game's sound effects and voice clips with the shared audioManager under string
 * keys, tunes each one, and loads the cutscene and logo textures into fields of Cell. For most
 * sounds the steps run in a fixed order. LoadSound creates the entry, and then the Sounds[key]
 * indexer is used to set an instance count, looping on the first instance and a DuckType.
 * AdjustVolumes or AdjustVolume applies a level read from saveGameData.Settings. Numbered variants
 * of one effect are then wrapped in GDSoundSequence objects, each built from the same audioManager
 * and a list of keys that must already be loaded, and stored in fields. Textures come from two
 * content managers, the game's Content and SECore.contentScratch, so they have two separate
 * lifetimes. The method dereferences saveGameData, audioManager and SECore.contentScratch, so all
 * three must be set before XNA calls it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using GameOfDeath;
using SimpleEngine;

public partial class Cell : GDGame
{
    /// <summary>
    /// Loads every sound, play sequence, cutscene panel and logo texture once at startup. Each
    /// sound is fetched back by the same string key it was loaded under, so a key that is mistyped
    /// in one place but not the other is not caught by the compiler.
    /// </summary>
    protected override void LoadContent()
    {
        // The base load runs first, so anything the base class prepares is in place before the
        // sound setup below starts.
        base.LoadContent();
        // One instance count shared by the antibody boost and the five shoot sounds. Changing it
        // here changes all six together.
        int numI = 4 ;

        // This is a static XNA setting, so it applies to every 3D-positioned sound instance in the
        // game, not just the ones loaded here.
        SoundEffect.DistanceScale = 700;
        // Copied once from the saved settings at load time. A later change to the setting is not
        // picked up by this line.
        SESound.DuckPercent = saveGameData.Settings.DuckPercent;


        // Every sound below follows the same order. LoadSound must come before any Sounds[key]
        // access, because the indexer looks up an entry that only exists after loading.
        audioManager.LoadSound("FX_Antibody_Boost");
        // The instance count is set right after loading and before the volume call.
        audioManager.Sounds["FX_Antibody_Boost"].NumInstances = numI;
        // Like DuckPercent above, this reads saveGameData.Settings while loading, so the saved
        // settings must already be in place before LoadContent runs. AntibodyBoostVolume is read
        // by no other sound in this method.
        audioManager.AdjustVolumes("FX_Antibody_Boost", saveGameData.Settings.AntibodyBoostVolume);
        // Most effects are given DuckType.None. The few set to SEDuckType.ShouldCauseDuck below are the large
        // explosions, the win/lose stingers, the radiation pulse and the moan voices.
        audioManager.Sounds["FX_Antibody_Boost"].DuckType = SEDuckType.None;

        // The eight membrane-hit variants set no NumInstances, so each keeps whatever instance
        // count LoadSound gives it. All eight read MembraneHitVolume, so that one setting scales
        // the whole group, and nothing here can balance one variant against another.
        audioManager.LoadSound("FX_membranehit_01");
        audioManager.AdjustVolumes("FX_membranehit_01", saveGameData.Settings.MembraneHitVolume);
        audioManager.Sounds["FX_membranehit_01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membranehit_02");
        audioManager.AdjustVolumes("FX_membranehit_02", saveGameData.Settings.MembraneHitVolume);
        audioManager.Sounds["FX_membranehit_02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membranehit_03");
        audioManager.AdjustVolumes("FX_membranehit_03", saveGameData.Settings.MembraneHitVolume);
        audioManager.Sounds["FX_membranehit_03"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membranehit_04");
        audioManager.AdjustVolumes("FX_membranehit_04", saveGameData.Settings.MembraneHitVolume);
        audioManager.Sounds["FX_membranehit_04"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membranehit_05");
        audioManager.AdjustVolumes("FX_membranehit_05", saveGameData.Settings.MembraneHitVolume);
        audioManager.Sounds["FX_membranehit_05"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membranehit_06");
        audioManager.AdjustVolumes("FX_membranehit_06", saveGameData.Settings.MembraneHitVolume);
        audioManager.Sounds["FX_membranehit_06"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membranehit_07");
        audioManager.AdjustVolumes("FX_membranehit_07", saveGameData.Settings.MembraneHitVolume);
        audioManager.Sounds["FX_membranehit_07"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membranehit_08");
        audioManager.AdjustVolumes("FX_membranehit_08", saveGameData.Settings.MembraneHitVolume);
        audioManager.Sounds["FX_membranehit_08"].DuckType = SEDuckType.None;
        // The eight names must match the keys loaded just above, character for character. The
        // number 3 is passed to the sequence unchanged from here.
        membraneHitSounds = new GDSoundSequence(audioManager, 3, new string[] { 
            "FX_membranehit_01", 
            "FX_membranehit_02", 
            "FX_membranehit_03", 
            "FX_membranehit_04", 
            "FX_membranehit_05", 
            "FX_membranehit_06", 
            "FX_membranehit_07", 
            "FX_membranehit_08" 
                    });

        // The five shoot variants are loaded one by one and are not grouped into a
        // GDSoundSequence, unlike most of the other variant sets.
        audioManager.LoadSound("shoot1");
        // With numI at 4, each shoot key is set to 4 instances, 20 across the five variants. The
        // count is set before AdjustVolumes, which is the order used by every sound in this method
        // that sets both.
        audioManager.Sounds["shoot1"].NumInstances = numI;
        // All five shoot variants read the same ShootVolume, so changing that setting moves them
        // together. No GDSoundSequence groups them here, so each is reached only by its own key.
        audioManager.AdjustVolumes("shoot1", saveGameData.Settings.ShootVolume);
        audioManager.Sounds["shoot1"].DuckType = SEDuckType.None;
        audioManager.LoadSound("shoot2");
        audioManager.Sounds["shoot2"].NumInstances = numI;
        audioManager.AdjustVolumes("shoot2", saveGameData.Settings.ShootVolume);
        audioManager.Sounds["shoot2"].DuckType = SEDuckType.None;
        audioManager.LoadSound("shoot3");
        audioManager.Sounds["shoot3"].NumInstances = numI;
        audioManager.AdjustVolumes("shoot3", saveGameData.Settings.ShootVolume);
        audioManager.Sounds["shoot3"].DuckType = SEDuckType.None;
        audioManager.LoadSound("shoot4");
        audioManager.Sounds["shoot4"].NumInstances = numI;
        audioManager.AdjustVolumes("shoot4", saveGameData.Settings.ShootVolume);
        audioManager.Sounds["shoot4"].DuckType = SEDuckType.None;
        audioManager.LoadSound("shoot5");
        audioManager.Sounds["shoot5"].NumInstances = numI;
        audioManager.AdjustVolumes("shoot5", saveGameData.Settings.ShootVolume);
        audioManager.Sounds["shoot5"].DuckType = SEDuckType.None;

        // The Daisy shot has its own setting, DaisyShootVolume. It is not scaled by ShootVolume,
        // even though it is also a shot sound loaded right after the shoot group.
        audioManager.LoadSound("daisyshoot");
        // This count is set separately from numI, so changing numI does not affect it.
        audioManager.Sounds["daisyshoot"].NumInstances = 3;
        audioManager.AdjustVolumes("daisyshoot", saveGameData.Settings.DaisyShootVolume);
        audioManager.Sounds["daisyshoot"].DuckType = SEDuckType.None;


        // Like the membrane hits, the seven bucky-burst variants set only volume and DuckType and
        // leave the instance count as LoadSound sets it. They share BuckyBurstVolume, which is
        // separate from the BuckyConnectVolume used just below.
        audioManager.LoadSound("FX_BuckyBurst_01");
        audioManager.AdjustVolumes("FX_BuckyBurst_01", saveGameData.Settings.BuckyBurstVolume);
        audioManager.Sounds["FX_BuckyBurst_01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_BuckyBurst_02");
        audioManager.AdjustVolumes("FX_BuckyBurst_02", saveGameData.Settings.BuckyBurstVolume);
        audioManager.Sounds["FX_BuckyBurst_02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_BuckyBurst_03");
        audioManager.AdjustVolumes("FX_BuckyBurst_03", saveGameData.Settings.BuckyBurstVolume);
        audioManager.Sounds["FX_BuckyBurst_03"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_BuckyBurst_04");
        audioManager.AdjustVolumes("FX_BuckyBurst_04", saveGameData.Settings.BuckyBurstVolume);
        audioManager.Sounds["FX_BuckyBurst_04"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_BuckyBurst_05");
        audioManager.AdjustVolumes("FX_BuckyBurst_05", saveGameData.Settings.BuckyBurstVolume);
        audioManager.Sounds["FX_BuckyBurst_05"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_BuckyBurst_06");
        audioManager.AdjustVolumes("FX_BuckyBurst_06", saveGameData.Settings.BuckyBurstVolume);
        audioManager.Sounds["FX_BuckyBurst_06"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_BuckyBurst_07");
        audioManager.AdjustVolumes("FX_BuckyBurst_07", saveGameData.Settings.BuckyBurstVolume);
        audioManager.Sounds["FX_BuckyBurst_07"].DuckType = SEDuckType.None;

        audioManager.LoadSound("FX_buckyconnect");
        // Set to 5 instances and ducked with SEDuckType.ShouldCauseDuck, unlike the bucky burst variants above
        // it.
        audioManager.Sounds["FX_buckyconnect"].NumInstances = 5;
        // BuckyConnectVolume is used only by this key. The connect sound can therefore be balanced
        // apart from the bursts, even though the two are set up side by side.
        audioManager.AdjustVolumes("FX_buckyconnect", saveGameData.Settings.BuckyConnectVolume);
        audioManager.Sounds["FX_buckyconnect"].DuckType = SEDuckType.ShouldCauseDuck;

        // The burst variants are grouped only after the connect sound is loaded. The sequence uses
        // only the seven burst keys.
        BuckyBurstSounds = new GDSoundSequence(audioManager, 4, new string[] { "FX_BuckyBurst_01", "FX_BuckyBurst_02", "FX_BuckyBurst_03", "FX_BuckyBurst_04", "FX_BuckyBurst_05", "FX_BuckyBurst_06", "FX_BuckyBurst_07" });

        // The key says misfire while the setting is FizzleVolume. Both names are used as they
        // stand, so a search by one name will not find the other. Two instances are set, before
        // the volume as elsewhere.
        audioManager.LoadSound("FX_misfire");
        audioManager.Sounds["FX_misfire"].NumInstances = 2;
        audioManager.AdjustVolumes("FX_misfire", saveGameData.Settings.FizzleVolume);
        audioManager.Sounds["FX_misfire"].DuckType = SEDuckType.None;

        // All six burn-start variants share the acid-start volume setting and use 2 instances
        // each.
        audioManager.LoadSound("BurnStart01");
        // The count of 2 is written out for each burn-start key, so raising it means editing six
        // lines rather than one variable as with numI.
        audioManager.Sounds["BurnStart01"].NumInstances = 2;
        audioManager.AdjustVolumes("BurnStart01", saveGameData.Settings.AcidStartVolume);
        audioManager.Sounds["BurnStart01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("BurnStart02");
        audioManager.Sounds["BurnStart02"].NumInstances = 2;
        audioManager.AdjustVolumes("BurnStart02", saveGameData.Settings.AcidStartVolume);
        audioManager.Sounds["BurnStart02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("BurnStart03");
        audioManager.Sounds["BurnStart03"].NumInstances = 2;
        audioManager.AdjustVolumes("BurnStart03", saveGameData.Settings.AcidStartVolume);
        audioManager.Sounds["BurnStart03"].DuckType = SEDuckType.None;
        audioManager.LoadSound("BurnStart04");
        audioManager.Sounds["BurnStart04"].NumInstances = 2;
        audioManager.AdjustVolumes("BurnStart04", saveGameData.Settings.AcidStartVolume);
        audioManager.Sounds["BurnStart04"].DuckType = SEDuckType.None;
        audioManager.LoadSound("BurnStart05");
        audioManager.Sounds["BurnStart05"].NumInstances = 2;
        audioManager.AdjustVolumes("BurnStart05", saveGameData.Settings.AcidStartVolume);
        audioManager.Sounds["BurnStart05"].DuckType = SEDuckType.None;
        audioManager.LoadSound("BurnStart06");
        audioManager.Sounds["BurnStart06"].NumInstances = 2;
        audioManager.AdjustVolumes("BurnStart06", saveGameData.Settings.AcidStartVolume);
        audioManager.Sounds["BurnStart06"].DuckType = SEDuckType.None;
        // The six burn-start keys are listed in the order they were loaded. The sequence is built
        // only after the last of them, BurnStart06, has been loaded and configured.
        burnStartSounds = new GDSoundSequence(audioManager, 3, new string[] { "BurnStart01", "BurnStart02", "BurnStart03", "BurnStart04", "BurnStart05", "BurnStart06" });

        // The electric booms use a single instance each and are all ducked with SEDuckType.ShouldCauseDuck.
        audioManager.LoadSound("FX_electricboom_01");
        // The count of 1 is set on each boom key separately, giving five instances across the five
        // variants. All of them share ElectricBoomVolume.
        audioManager.Sounds["FX_electricboom_01"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_electricboom_01", saveGameData.Settings.ElectricBoomVolume);
        audioManager.Sounds["FX_electricboom_01"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("FX_electricboom_02");
        audioManager.Sounds["FX_electricboom_02"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_electricboom_02", saveGameData.Settings.ElectricBoomVolume);
        audioManager.Sounds["FX_electricboom_02"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("FX_electricboom_03");
        audioManager.Sounds["FX_electricboom_03"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_electricboom_03", saveGameData.Settings.ElectricBoomVolume);
        audioManager.Sounds["FX_electricboom_03"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("FX_electricboom_04");
        audioManager.Sounds["FX_electricboom_04"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_electricboom_04", saveGameData.Settings.ElectricBoomVolume);
        audioManager.Sounds["FX_electricboom_04"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("FX_electricboom_05");
        audioManager.Sounds["FX_electricboom_05"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_electricboom_05", saveGameData.Settings.ElectricBoomVolume);
        audioManager.Sounds["FX_electricboom_05"].DuckType = SEDuckType.ShouldCauseDuck;

        // The electric burn loop gets no volume call and no instance count, so its level and count
        // are whatever LoadSound leaves. No settings value can change it from here.
        audioManager.LoadSound("FX_ElectricBurnLoop");
        // Only Instances[0] is marked as looping. Any other instance of this sound keeps the
        // default, which is not looped.
        audioManager.Sounds["FX_ElectricBurnLoop"].Instances[0].IsLooped = true;
        audioManager.Sounds["FX_ElectricBurnLoop"].DuckType = SEDuckType.None;

        // The boom sequence is built after the electric burn loop has loaded. It refers only to
        // the five boom keys.
        FX_electricboomSounds = new GDSoundSequence(audioManager, 2, new string[] { "FX_electricboom_01", "FX_electricboom_02", "FX_electricboom_03", "FX_electricboom_04", "FX_electricboom_05" });

        // The antibody-eat keys are named AntibodiesCancer, while the setting is AntibodyEatVolume
        // and the field is antibodyEatSounds. The three names have to be matched by hand when any
        // of them is renamed. Instance counts are left as loaded.
        audioManager.LoadSound("FX_AntibodiesCancer_01");
        audioManager.AdjustVolumes("FX_AntibodiesCancer_01", saveGameData.Settings.AntibodyEatVolume);
        audioManager.Sounds["FX_AntibodiesCancer_01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_AntibodiesCancer_02");
        audioManager.AdjustVolumes("FX_AntibodiesCancer_02", saveGameData.Settings.AntibodyEatVolume);
        audioManager.Sounds["FX_AntibodiesCancer_02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_AntibodiesCancer_03");
        audioManager.AdjustVolumes("FX_AntibodiesCancer_03", saveGameData.Settings.AntibodyEatVolume);
        audioManager.Sounds["FX_AntibodiesCancer_03"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_AntibodiesCancer_04");
        audioManager.AdjustVolumes("FX_AntibodiesCancer_04", saveGameData.Settings.AntibodyEatVolume);
        audioManager.Sounds["FX_AntibodiesCancer_04"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_AntibodiesCancer_05");
        audioManager.AdjustVolumes("FX_AntibodiesCancer_05", saveGameData.Settings.AntibodyEatVolume);
        audioManager.Sounds["FX_AntibodiesCancer_05"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_AntibodiesCancer_06");
        audioManager.AdjustVolumes("FX_AntibodiesCancer_06", saveGameData.Settings.AntibodyEatVolume);
        audioManager.Sounds["FX_AntibodiesCancer_06"].DuckType = SEDuckType.None;
        // The sequence receives 3 and the six keys in numeric order. The list must match the
        // loaded keys exactly, because the sequence is given only their names and the same
        // audioManager.
        antibodyEatSounds = new GDSoundSequence(audioManager, 3, new string[] { "FX_AntibodiesCancer_01", "FX_AntibodiesCancer_02", "FX_AntibodiesCancer_03", "FX_AntibodiesCancer_04", "FX_AntibodiesCancer_05", "FX_AntibodiesCancer_06" });

        // Each vulnerable-membrane variant is limited to one instance and takes its volume from
        // the juice volume setting.
        audioManager.LoadSound("FX_membrane_vulnerable_01");
        audioManager.Sounds["FX_membrane_vulnerable_01"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_membrane_vulnerable_01", saveGameData.Settings.JuiceVolume);
        audioManager.Sounds["FX_membrane_vulnerable_01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membrane_vulnerable_02");
        audioManager.Sounds["FX_membrane_vulnerable_02"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_membrane_vulnerable_02", saveGameData.Settings.JuiceVolume);
        audioManager.Sounds["FX_membrane_vulnerable_02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membrane_vulnerable_03");
        audioManager.Sounds["FX_membrane_vulnerable_03"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_membrane_vulnerable_03", saveGameData.Settings.JuiceVolume);
        audioManager.Sounds["FX_membrane_vulnerable_03"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membrane_vulnerable_04");
        audioManager.Sounds["FX_membrane_vulnerable_04"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_membrane_vulnerable_04", saveGameData.Settings.JuiceVolume);
        audioManager.Sounds["FX_membrane_vulnerable_04"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membrane_vulnerable_05");
        audioManager.Sounds["FX_membrane_vulnerable_05"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_membrane_vulnerable_05", saveGameData.Settings.JuiceVolume);
        audioManager.Sounds["FX_membrane_vulnerable_05"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membrane_vulnerable_06");
        audioManager.Sounds["FX_membrane_vulnerable_06"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_membrane_vulnerable_06", saveGameData.Settings.JuiceVolume);
        audioManager.Sounds["FX_membrane_vulnerable_06"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membrane_vulnerable_07");
        audioManager.Sounds["FX_membrane_vulnerable_07"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_membrane_vulnerable_07", saveGameData.Settings.JuiceVolume);
        audioManager.Sounds["FX_membrane_vulnerable_07"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_membrane_vulnerable_08");
        audioManager.Sounds["FX_membrane_vulnerable_08"].NumInstances = 1;
        audioManager.AdjustVolumes("FX_membrane_vulnerable_08", saveGameData.Settings.JuiceVolume);
        audioManager.Sounds["FX_membrane_vulnerable_08"].DuckType = SEDuckType.None;
        // Built right after the eighth vulnerable key is configured. Like membraneHitSounds it
        // lists eight keys and passes 3, although the two groups read different volume settings.
        membraneVulnerableSounds = new GDSoundSequence(audioManager, 3, new string[] { 
            "FX_membrane_vulnerable_01", 
            "FX_membrane_vulnerable_02", 
            "FX_membrane_vulnerable_03", 
            "FX_membrane_vulnerable_04", 
            "FX_membrane_vulnerable_05", 
            "FX_membrane_vulnerable_06", 
            "FX_membrane_vulnerable_07", 
            "FX_membrane_vulnerable_08" 
                    });

        // The six germ-death variants read GermDieVolume and keep the instance count LoadSound
        // gives them. They set DuckType to None explicitly, whereas the rotate and move sounds
        // below leave it unset.
        audioManager.LoadSound("FX_germdie_01");
        audioManager.AdjustVolumes("FX_germdie_01", saveGameData.Settings.GermDieVolume);
        audioManager.Sounds["FX_germdie_01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_germdie_02");
        audioManager.AdjustVolumes("FX_germdie_02", saveGameData.Settings.GermDieVolume);
        audioManager.Sounds["FX_germdie_02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_germdie_03");
        audioManager.AdjustVolumes("FX_germdie_03", saveGameData.Settings.GermDieVolume);
        audioManager.Sounds["FX_germdie_03"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_germdie_04");
        audioManager.AdjustVolumes("FX_germdie_04", saveGameData.Settings.GermDieVolume);
        audioManager.Sounds["FX_germdie_04"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_germdie_05");
        audioManager.AdjustVolumes("FX_germdie_05", saveGameData.Settings.GermDieVolume);
        audioManager.Sounds["FX_germdie_05"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_germdie_06");
        audioManager.AdjustVolumes("FX_germdie_06", saveGameData.Settings.GermDieVolume);
        audioManager.Sounds["FX_germdie_06"].DuckType = SEDuckType.None;

        // The arguments here, 3 and six keys, are the same as those of antibodyEatSounds,
        // burnStartSounds and cancerPenetrateSounds. Each call passes its own literal, so giving
        // one group a different number does not change the others.
        germDieSounds = new GDSoundSequence(audioManager, 3, new string[] { "FX_germdie_01", "FX_germdie_02", "FX_germdie_03", "FX_germdie_04", "FX_germdie_05", "FX_germdie_06" });

        // BurnLoop, WireBurnLoop and corrosion all skip AdjustVolumes and NumInstances. None of
        // the three responds to any volume setting read in this method.
        audioManager.LoadSound("BurnLoop");
        // This is the same looping pattern as above: only the first instance loops.
        audioManager.Sounds["BurnLoop"].Instances[0].IsLooped = true;
        audioManager.Sounds["BurnLoop"].DuckType = SEDuckType.None;

        audioManager.LoadSound("WireBurnLoop");
        audioManager.Sounds["WireBurnLoop"].Instances[0].IsLooped = true;
        audioManager.Sounds["WireBurnLoop"].DuckType = SEDuckType.None;

        audioManager.LoadSound("corrosion");
        audioManager.Sounds["corrosion"].Instances[0].IsLooped = true;
        audioManager.Sounds["corrosion"].DuckType = SEDuckType.None;

        // daisy is set to 3 instances like daisyshoot, but the two literals are separate, so
        // keeping them equal means editing both. It is the only sound that reads daisyvolume.
        audioManager.LoadSound("daisy");
        audioManager.Sounds["daisy"].NumInstances = 3;
        // The lower-case settings member is used exactly as it is declared.
        audioManager.AdjustVolumes("daisy", saveGameData.Settings.daisyvolume);
        audioManager.Sounds["daisy"].DuckType = SEDuckType.None;


        // Of the looping sounds loaded here, only this one and FX_UI_bodymoveloop read a volume
        // from the settings. The others play at their loaded level.
        audioManager.LoadSound("FX_BuckyLoop");
        // Looping is set before the volume call, the reverse of the order used for the non-looping
        // sounds.
        audioManager.Sounds["FX_BuckyLoop"].Instances[0].IsLooped = true;
        audioManager.AdjustVolumes("FX_BuckyLoop", saveGameData.Settings.BuckyfiberDrawVolume);
        audioManager.Sounds["FX_BuckyLoop"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_AntibodyLoop_Many");
        // Neither antibody loop gets a volume from the settings, so both play at whatever level
        // they were loaded with.
        audioManager.Sounds["FX_AntibodyLoop_Many"].Instances[0].IsLooped = true;
        audioManager.Sounds["FX_AntibodyLoop_Many"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_AntibodyLoop_Few");
        audioManager.Sounds["FX_AntibodyLoop_Few"].Instances[0].IsLooped = true;
        audioManager.Sounds["FX_AntibodyLoop_Few"].DuckType = SEDuckType.None;

        // The six bucky-hit variants read BuckyfiberHitVolume. This is a different setting from
        // the BuckyBurstVolume used by the burst group, so hits and bursts are balanced
        // separately.
        audioManager.LoadSound("FX_buckyhit_01");
        audioManager.AdjustVolumes("FX_buckyhit_01", saveGameData.Settings.BuckyfiberHitVolume);
        audioManager.Sounds["FX_buckyhit_01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_buckyhit_02");
        audioManager.AdjustVolumes("FX_buckyhit_02", saveGameData.Settings.BuckyfiberHitVolume);
        audioManager.Sounds["FX_buckyhit_02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_buckyhit_03");
        audioManager.AdjustVolumes("FX_buckyhit_03", saveGameData.Settings.BuckyfiberHitVolume);
        audioManager.Sounds["FX_buckyhit_03"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_buckyhit_04");
        audioManager.AdjustVolumes("FX_buckyhit_04", saveGameData.Settings.BuckyfiberHitVolume);
        audioManager.Sounds["FX_buckyhit_04"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_buckyhit_05");
        audioManager.AdjustVolumes("FX_buckyhit_05", saveGameData.Settings.BuckyfiberHitVolume);
        audioManager.Sounds["FX_buckyhit_05"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_buckyhit_06");
        audioManager.AdjustVolumes("FX_buckyhit_06", saveGameData.Settings.BuckyfiberHitVolume);
        audioManager.Sounds["FX_buckyhit_06"].DuckType = SEDuckType.None;
        // This sequence passes 2, lower than the 4 given to BuckyBurstSounds, for the six keys
        // loaded just above.
        buckyHitSounds = new GDSoundSequence(audioManager, 2, new string[] { "FX_buckyhit_01", "FX_buckyhit_02", "FX_buckyhit_03", "FX_buckyhit_04", "FX_buckyhit_05", "FX_buckyhit_06" });

        // The rotate sounds never set DuckType, so they keep whatever value LoadSound left in
        // place.
        audioManager.LoadSound("rotate01");
        // Each rotate key is limited to one instance, like the electric booms, and all five read
        // RotateVolume.
        audioManager.Sounds["rotate01"].NumInstances = 1;
        audioManager.AdjustVolumes("rotate01", saveGameData.Settings.RotateVolume);
        audioManager.LoadSound("rotate02");
        audioManager.Sounds["rotate02"].NumInstances = 1;
        audioManager.AdjustVolumes("rotate02", saveGameData.Settings.RotateVolume);
        audioManager.LoadSound("rotate03");
        audioManager.Sounds["rotate03"].NumInstances = 1;
        audioManager.AdjustVolumes("rotate03", saveGameData.Settings.RotateVolume);
        audioManager.LoadSound("rotate04");
        audioManager.Sounds["rotate04"].NumInstances = 1;
        audioManager.AdjustVolumes("rotate04", saveGameData.Settings.RotateVolume);
        audioManager.LoadSound("rotate05");
        audioManager.Sounds["rotate05"].NumInstances = 1;
        audioManager.AdjustVolumes("rotate05", saveGameData.Settings.RotateVolume);
        // Built from the five rotate keys in load order, with the number 2.
        rotateSounds = new GDSoundSequence(audioManager, 2, new string[] { "rotate01", "rotate02", "rotate03", "rotate04", "rotate05" });

        // Like the rotate sounds, move sets no DuckType, so it keeps the value LoadSound gave it.
        // MoveVolume is read only here.
        audioManager.LoadSound("move");
        // "move" has the largest instance count in this method, at 20.
        audioManager.Sounds["move"].NumInstances = 20;
        audioManager.AdjustVolumes("move", saveGameData.Settings.MoveVolume);

        // The twelve seed keys use two-digit suffixes from 01 to 12, and the list in
        // cancerSeedSounds must use the same spelling. Each variant is set to one instance and
        // shares CancerSeedVolume.
        audioManager.LoadSound("cancer_seed_01");
        audioManager.Sounds["cancer_seed_01"].NumInstances = 1;
        audioManager.AdjustVolumes("cancer_seed_01", saveGameData.Settings.CancerSeedVolume);
        audioManager.Sounds["cancer_seed_01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_seed_02");
        audioManager.Sounds["cancer_seed_02"].NumInstances = 1;
        audioManager.AdjustVolumes("cancer_seed_02", saveGameData.Settings.CancerSeedVolume);
        audioManager.Sounds["cancer_seed_02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_seed_03");
        audioManager.Sounds["cancer_seed_03"].NumInstances = 1;
        audioManager.AdjustVolumes("cancer_seed_03", saveGameData.Settings.CancerSeedVolume);
        audioManager.Sounds["cancer_seed_03"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_seed_04");
        audioManager.Sounds["cancer_seed_04"].NumInstances = 1;
        audioManager.AdjustVolumes("cancer_seed_04", saveGameData.Settings.CancerSeedVolume);
        audioManager.Sounds["cancer_seed_04"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_seed_05");
        audioManager.Sounds["cancer_seed_05"].NumInstances = 1;
        audioManager.AdjustVolumes("cancer_seed_05", saveGameData.Settings.CancerSeedVolume);
        audioManager.Sounds["cancer_seed_05"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_seed_06");
        audioManager.Sounds["cancer_seed_06"].NumInstances = 1;
        audioManager.AdjustVolumes("cancer_seed_06", saveGameData.Settings.CancerSeedVolume);
        audioManager.Sounds["cancer_seed_06"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_seed_07");
        audioManager.Sounds["cancer_seed_07"].NumInstances = 1;
        audioManager.AdjustVolumes("cancer_seed_07", saveGameData.Settings.CancerSeedVolume);
        audioManager.Sounds["cancer_seed_07"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_seed_08");
        audioManager.Sounds["cancer_seed_08"].NumInstances = 1;
        audioManager.AdjustVolumes("cancer_seed_08", saveGameData.Settings.CancerSeedVolume);
        audioManager.Sounds["cancer_seed_08"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_seed_09");
        audioManager.Sounds["cancer_seed_09"].NumInstances = 1;
        audioManager.AdjustVolumes("cancer_seed_09", saveGameData.Settings.CancerSeedVolume);
        audioManager.Sounds["cancer_seed_09"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_seed_10");
        audioManager.Sounds["cancer_seed_10"].NumInstances = 1;
        audioManager.AdjustVolumes("cancer_seed_10", saveGameData.Settings.CancerSeedVolume);
        audioManager.Sounds["cancer_seed_10"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_seed_11");
        audioManager.Sounds["cancer_seed_11"].NumInstances = 1;
        audioManager.AdjustVolumes("cancer_seed_11", saveGameData.Settings.CancerSeedVolume);
        audioManager.Sounds["cancer_seed_11"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_seed_12");
        audioManager.Sounds["cancer_seed_12"].NumInstances = 1;
        audioManager.AdjustVolumes("cancer_seed_12", saveGameData.Settings.CancerSeedVolume);
        audioManager.Sounds["cancer_seed_12"].DuckType = SEDuckType.None;

        // The twelve seed variants are passed with 8, the largest number given to any sequence
        // here.
        cancerSeedSounds = new GDSoundSequence(audioManager, 8, new string[] { "cancer_seed_01", "cancer_seed_02", "cancer_seed_03", "cancer_seed_04", "cancer_seed_05", "cancer_seed_06", "cancer_seed_07", "cancer_seed_08", "cancer_seed_09", "cancer_seed_10", "cancer_seed_11", "cancer_seed_12" });
        // No DuckType is assigned to cancer_sprout_end, unlike the sprout variants below. Its
        // volume comes from CancerSproutEndVolume rather than CancerSproutVolume.
        audioManager.LoadSound("cancer_sprout_end");
        // The sprout end sound has 9 instances, set separately from the six sprout variants that
        // follow.
        audioManager.Sounds["cancer_sprout_end"].NumInstances = 9;
        audioManager.AdjustVolumes("cancer_sprout_end", saveGameData.Settings.CancerSproutEndVolume);
        // The sprout keys use a single digit with no leading zero, cancer_sprout_1 to
        // cancer_sprout_6. This differs from the two-digit suffixes of the seed and eat groups, so
        // copying a key pattern between groups needs care.
        audioManager.LoadSound("cancer_sprout_1");
        audioManager.AdjustVolumes("cancer_sprout_1", saveGameData.Settings.CancerSproutVolume);
        audioManager.Sounds["cancer_sprout_1"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_sprout_2");
        audioManager.AdjustVolumes("cancer_sprout_2", saveGameData.Settings.CancerSproutVolume);
        audioManager.Sounds["cancer_sprout_2"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_sprout_3");
        audioManager.AdjustVolumes("cancer_sprout_3", saveGameData.Settings.CancerSproutVolume);
        audioManager.Sounds["cancer_sprout_3"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_sprout_4");
        audioManager.AdjustVolumes("cancer_sprout_4", saveGameData.Settings.CancerSproutVolume);
        audioManager.Sounds["cancer_sprout_4"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_sprout_5");
        audioManager.AdjustVolumes("cancer_sprout_5", saveGameData.Settings.CancerSproutVolume);
        audioManager.Sounds["cancer_sprout_5"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_sprout_6");
        audioManager.AdjustVolumes("cancer_sprout_6", saveGameData.Settings.CancerSproutVolume);
        audioManager.Sounds["cancer_sprout_6"].DuckType = SEDuckType.None;

        // Built with 3 after all six sprout keys are loaded. cancer_sprout_end is not part of it.
        cancerSproutSounds = new GDSoundSequence(audioManager, 3, new string[] { "cancer_sprout_1", "cancer_sprout_2", "cancer_sprout_3", "cancer_sprout_4", "cancer_sprout_5", "cancer_sprout_6" });
        // The seven eat variants share CancerEatVolume and set no instance count.
        audioManager.LoadSound("cancer_eat_01");
        audioManager.AdjustVolumes("cancer_eat_01", saveGameData.Settings.CancerEatVolume);
        audioManager.Sounds["cancer_eat_01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_eat_02");
        audioManager.AdjustVolumes("cancer_eat_02", saveGameData.Settings.CancerEatVolume);
        audioManager.Sounds["cancer_eat_02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_eat_03");
        audioManager.AdjustVolumes("cancer_eat_03", saveGameData.Settings.CancerEatVolume);
        audioManager.Sounds["cancer_eat_03"].DuckType = SEDuckType.None;
        // The variants are loaded in the order 05 before 04. The sequence below lists them in
        // numeric order, so the loading order does not affect it.
        audioManager.LoadSound("cancer_eat_05");
        // Each eat variant gets the same CancerEatVolume whatever its load position, so the
        // swapped order makes no difference to volume either.
        audioManager.AdjustVolumes("cancer_eat_05", saveGameData.Settings.CancerEatVolume);
        audioManager.Sounds["cancer_eat_05"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_eat_04");
        audioManager.AdjustVolumes("cancer_eat_04", saveGameData.Settings.CancerEatVolume);
        audioManager.Sounds["cancer_eat_04"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_eat_06");
        audioManager.AdjustVolumes("cancer_eat_06", saveGameData.Settings.CancerEatVolume);
        audioManager.Sounds["cancer_eat_06"].DuckType = SEDuckType.None;
        audioManager.LoadSound("cancer_eat_07");
        audioManager.AdjustVolumes("cancer_eat_07", saveGameData.Settings.CancerEatVolume);
        audioManager.Sounds["cancer_eat_07"].DuckType = SEDuckType.None;

        // Lists keys 01 to 07 in numeric order. All seven were loaded above, in spite of the
        // 05-before-04 load order.
        cancerEatSounds = new GDSoundSequence(audioManager, 3, new string[] { "cancer_eat_01", "cancer_eat_02", "cancer_eat_03", "cancer_eat_04", "cancer_eat_05", "cancer_eat_06", "cancer_eat_07" });
        // The penetrate variants set neither an instance count nor a DuckType after loading.
        audioManager.LoadSound("cancer_penetrate_01");
        // Because no DuckType is assigned, the penetrate sounds keep whatever LoadSound gives
        // them, the same as the rotate and move sounds.
        audioManager.AdjustVolumes("cancer_penetrate_01", saveGameData.Settings.CancerPenetrateVolume);
        audioManager.LoadSound("cancer_penetrate_02");
        audioManager.AdjustVolumes("cancer_penetrate_02", saveGameData.Settings.CancerPenetrateVolume);
        audioManager.LoadSound("cancer_penetrate_03");
        audioManager.AdjustVolumes("cancer_penetrate_03", saveGameData.Settings.CancerPenetrateVolume);
        audioManager.LoadSound("cancer_penetrate_04");
        audioManager.AdjustVolumes("cancer_penetrate_04", saveGameData.Settings.CancerPenetrateVolume);
        audioManager.LoadSound("cancer_penetrate_05");
        audioManager.AdjustVolumes("cancer_penetrate_05", saveGameData.Settings.CancerPenetrateVolume);
        audioManager.LoadSound("cancer_penetrate_06");
        audioManager.AdjustVolumes("cancer_penetrate_06", saveGameData.Settings.CancerPenetrateVolume);

        // The penetrate sequence takes 3 and six keys, and is built on sounds whose DuckType and
        // instance counts were left as LoadSound set them.
        cancerPenetrateSounds = new GDSoundSequence(audioManager, 3, new string[] { "cancer_penetrate_01", "cancer_penetrate_02", "cancer_penetrate_03", "cancer_penetrate_04", "cancer_penetrate_05", "cancer_penetrate_06" });
        // SeedBoom is set to 5 instances and is one of the sounds given
        // SEDuckType.ShouldCauseDuck. SeedBoomVolume is read only here.
        audioManager.LoadSound("SeedBoom");
        audioManager.Sounds["SeedBoom"].NumInstances = 5;
        audioManager.AdjustVolumes("SeedBoom", saveGameData.Settings.SeedBoomVolume);
        audioManager.Sounds["SeedBoom"].DuckType = SEDuckType.ShouldCauseDuck;

        // The three loop-start variants share BuckyLoopVolume, which is a different setting from
        // BuckyfiberDrawVolume used by FX_BuckyLoop.
        audioManager.LoadSound("FX_BuckyLoopStart_01");
        // Each loop-start variant is set to 2 instances. The three are not grouped into a
        // GDSoundSequence, so each is reached only through its own key.
        audioManager.Sounds["FX_BuckyLoopStart_01"].NumInstances = 2;
        audioManager.AdjustVolumes("FX_BuckyLoopStart_01", saveGameData.Settings.BuckyLoopVolume);
        audioManager.Sounds["FX_BuckyLoopStart_01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_BuckyLoopStart_02");
        audioManager.Sounds["FX_BuckyLoopStart_02"].NumInstances = 2;
        audioManager.AdjustVolumes("FX_BuckyLoopStart_02", saveGameData.Settings.BuckyLoopVolume);
        audioManager.Sounds["FX_BuckyLoopStart_02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_BuckyLoopStart_03");
        audioManager.Sounds["FX_BuckyLoopStart_03"].NumInstances = 2;
        audioManager.AdjustVolumes("FX_BuckyLoopStart_03", saveGameData.Settings.BuckyLoopVolume);
        audioManager.Sounds["FX_BuckyLoopStart_03"].DuckType = SEDuckType.None;

        // This explosion reads BuckyBoomVolume even though its key does not say "bucky".
        audioManager.LoadSound("FX_stereo_explosion1");
        // The count of five here matches SeedBoom, FX_buckyconnect and SmoulderImpact. The
        // explosion is also set to ShouldCauseDuck, while SmoulderImpact is not.
        audioManager.Sounds["FX_stereo_explosion1"].NumInstances = 5;
        audioManager.AdjustVolumes("FX_stereo_explosion1", saveGameData.Settings.BuckyBoomVolume);
        audioManager.Sounds["FX_stereo_explosion1"].DuckType = SEDuckType.ShouldCauseDuck;

        // The splat keys join a word and a digit with no underscore or leading zero, seedsplat1 to
        // seedsplat5. The sequence below uses the same spellings.
        audioManager.LoadSound("seedsplat1");
        audioManager.AdjustVolumes("seedsplat1", saveGameData.Settings.SeedSplatVolume);
        audioManager.Sounds["seedsplat1"].DuckType = SEDuckType.None;
        audioManager.LoadSound("seedsplat2");
        audioManager.AdjustVolumes("seedsplat2", saveGameData.Settings.SeedSplatVolume);
        audioManager.Sounds["seedsplat2"].DuckType = SEDuckType.None;
        audioManager.LoadSound("seedsplat3");
        audioManager.AdjustVolumes("seedsplat3", saveGameData.Settings.SeedSplatVolume);
        audioManager.Sounds["seedsplat3"].DuckType = SEDuckType.None;
        audioManager.LoadSound("seedsplat4");
        audioManager.AdjustVolumes("seedsplat4", saveGameData.Settings.SeedSplatVolume);
        audioManager.Sounds["seedsplat4"].DuckType = SEDuckType.None;
        audioManager.LoadSound("seedsplat5");
        audioManager.AdjustVolumes("seedsplat5", saveGameData.Settings.SeedSplatVolume);
        audioManager.Sounds["seedsplat5"].DuckType = SEDuckType.None;

        // Built with 2 from the five splat keys, in load order.
        seedSplatSounds = new GDSoundSequence(audioManager, 2, new string[] { "seedsplat1", "seedsplat2", "seedsplat3", "seedsplat4", "seedsplat5" });

        // SmoulderImpact is set to 5 instances and is the only sound that reads
        // SmoulderImpactVolume. It is a single key with no sequence.
        audioManager.LoadSound("SmoulderImpact");
        audioManager.Sounds["SmoulderImpact"].NumInstances = 5;
        audioManager.AdjustVolumes("SmoulderImpact", saveGameData.Settings.SmoulderImpactVolume);
        audioManager.Sounds["SmoulderImpact"].DuckType = SEDuckType.None;

        // The six circuit-hit variants read CircuitHitVolume and keep the instance count LoadSound
        // gives them.
        audioManager.LoadSound("FX_circuithit_01");
        audioManager.AdjustVolumes("FX_circuithit_01", saveGameData.Settings.CircuitHitVolume);
        audioManager.Sounds["FX_circuithit_01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_circuithit_02");
        audioManager.AdjustVolumes("FX_circuithit_02", saveGameData.Settings.CircuitHitVolume);
        audioManager.Sounds["FX_circuithit_02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_circuithit_03");
        audioManager.AdjustVolumes("FX_circuithit_03", saveGameData.Settings.CircuitHitVolume);
        audioManager.Sounds["FX_circuithit_03"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_circuithit_04");
        audioManager.AdjustVolumes("FX_circuithit_04", saveGameData.Settings.CircuitHitVolume);
        audioManager.Sounds["FX_circuithit_04"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_circuithit_05");
        audioManager.AdjustVolumes("FX_circuithit_05", saveGameData.Settings.CircuitHitVolume);
        audioManager.Sounds["FX_circuithit_05"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_circuithit_06");
        audioManager.AdjustVolumes("FX_circuithit_06", saveGameData.Settings.CircuitHitVolume);
        audioManager.Sounds["FX_circuithit_06"].DuckType = SEDuckType.None;

        // This sequence passes 4, the same number as BuckyBurstSounds, for its six keys.
        circuitHitSounds = new GDSoundSequence(audioManager, 4, new string[] { "FX_circuithit_01", "FX_circuithit_02", "FX_circuithit_03", "FX_circuithit_04", "FX_circuithit_05", "FX_circuithit_06" });

        // The six ineffective-hit variants share HitIneffectiveVolume and use DuckType.None.
        audioManager.LoadSound("FX_hitineffective_01");
        audioManager.AdjustVolumes("FX_hitineffective_01", saveGameData.Settings.HitIneffectiveVolume);
        audioManager.Sounds["FX_hitineffective_01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_hitineffective_02");
        audioManager.AdjustVolumes("FX_hitineffective_02", saveGameData.Settings.HitIneffectiveVolume);
        audioManager.Sounds["FX_hitineffective_02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_hitineffective_03");
        audioManager.AdjustVolumes("FX_hitineffective_03", saveGameData.Settings.HitIneffectiveVolume);
        audioManager.Sounds["FX_hitineffective_03"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_hitineffective_04");
        audioManager.AdjustVolumes("FX_hitineffective_04", saveGameData.Settings.HitIneffectiveVolume);
        audioManager.Sounds["FX_hitineffective_04"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_hitineffective_05");
        audioManager.AdjustVolumes("FX_hitineffective_05", saveGameData.Settings.HitIneffectiveVolume);
        audioManager.Sounds["FX_hitineffective_05"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_hitineffective_06");
        audioManager.AdjustVolumes("FX_hitineffective_06", saveGameData.Settings.HitIneffectiveVolume);
        audioManager.Sounds["FX_hitineffective_06"].DuckType = SEDuckType.None;

        // Built with 2 from the six ineffective-hit keys loaded above.
        hitIneffectiveSounds = new GDSoundSequence(audioManager, 2, new string[] { "FX_hitineffective_01", "FX_hitineffective_02", "FX_hitineffective_03", "FX_hitineffective_04", "FX_hitineffective_05", "FX_hitineffective_06" });
        audioManager.LoadSound("FX_purplehit_01");
        // The purple-hit variants take their volume from StructureImpactVolume.
        audioManager.AdjustVolumes("FX_purplehit_01", saveGameData.Settings.StructureImpactVolume);
        audioManager.Sounds["FX_purplehit_01"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_purplehit_02");
        audioManager.AdjustVolumes("FX_purplehit_02", saveGameData.Settings.StructureImpactVolume);
        audioManager.Sounds["FX_purplehit_02"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_purplehit_03");
        audioManager.AdjustVolumes("FX_purplehit_03", saveGameData.Settings.StructureImpactVolume);
        audioManager.Sounds["FX_purplehit_03"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_purplehit_04");
        audioManager.AdjustVolumes("FX_purplehit_04", saveGameData.Settings.StructureImpactVolume);
        audioManager.Sounds["FX_purplehit_04"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_purplehit_05");
        audioManager.AdjustVolumes("FX_purplehit_05", saveGameData.Settings.StructureImpactVolume);
        audioManager.Sounds["FX_purplehit_05"].DuckType = SEDuckType.None;
        audioManager.LoadSound("FX_purplehit_06");
        audioManager.AdjustVolumes("FX_purplehit_06", saveGameData.Settings.StructureImpactVolume);
        audioManager.Sounds["FX_purplehit_06"].DuckType = SEDuckType.None;


        // The purple-hit sequence takes 2 and six keys. Its volume setting's name does not mention
        // purple, so the link between the two rests only on the AdjustVolumes calls above.
        purpleHitSounds = new GDSoundSequence(audioManager, 2, new string[] { "FX_purplehit_01", "FX_purplehit_02", "FX_purplehit_03", "FX_purplehit_04", "FX_purplehit_05", "FX_purplehit_06" });
        // The melt keys start at 3. The sequence below refers only to these three keys.
        audioManager.LoadSound("StructureMelt3");
        // The melt sounds set an instance count and a DuckType but call no volume adjustment, so
        // no settings value scales them from here.
        audioManager.Sounds["StructureMelt3"].NumInstances = 2;
        audioManager.Sounds["StructureMelt3"].DuckType = SEDuckType.None;
        audioManager.LoadSound("StructureMelt4");
        audioManager.Sounds["StructureMelt4"].NumInstances = 2;
        audioManager.Sounds["StructureMelt4"].DuckType = SEDuckType.None;
        audioManager.LoadSound("StructureMelt5");
        audioManager.Sounds["StructureMelt5"].NumInstances = 2;
        audioManager.Sounds["StructureMelt5"].DuckType = SEDuckType.None;

        // 1 is the smallest number passed to any sequence here.
        structureMeltSounds = new GDSoundSequence(audioManager, 1, new string[] { "StructureMelt3", "StructureMelt4", "StructureMelt5" });

        // CircuitDrawStart is set to 4 instances, the same as each shoot variant. The 4 is written
        // as a literal rather than numI, so changing numI leaves this count unchanged.
        audioManager.LoadSound("CircuitDrawStart");
        audioManager.Sounds["CircuitDrawStart"].NumInstances = 4;
        audioManager.AdjustVolumes("CircuitDrawStart", saveGameData.Settings.CircuitDrawStartVolume);
        audioManager.Sounds["CircuitDrawStart"].DuckType = SEDuckType.None;

        // RadiationPulse is set to 2 instances, reads RadiationPulseVolume and is set to
        // ShouldCauseDuck.
        audioManager.LoadSound("RadiationPulse");
        audioManager.Sounds["RadiationPulse"].NumInstances = 2;
        audioManager.AdjustVolumes("RadiationPulse", saveGameData.Settings.RadiationPulseVolume);
        audioManager.Sounds["RadiationPulse"].DuckType = SEDuckType.ShouldCauseDuck;

        // The win and lose stingers are each set to one instance and both use ShouldCauseDuck.
        // They read separate settings, HUDWinVolume and HUDLoseVolume, so the two can be balanced
        // apart.
        audioManager.LoadSound("HUD_won");
        audioManager.Sounds["HUD_won"].NumInstances = 1;
        audioManager.AdjustVolumes("HUD_won", saveGameData.Settings.HUDWinVolume);
        audioManager.Sounds["HUD_won"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("HUD_lose");
        audioManager.Sounds["HUD_lose"].NumInstances = 1;
        audioManager.AdjustVolumes("HUD_lose", saveGameData.Settings.HUDLoseVolume);
        audioManager.Sounds["HUD_lose"].DuckType = SEDuckType.ShouldCauseDuck;
        // FX_UI_change and FX_UI_choose share HUDButtonVolume and 2 instances each. Neither of
        // them assigns a DuckType.
        audioManager.LoadSound("FX_UI_change");
        audioManager.Sounds["FX_UI_change"].NumInstances = 2;
        audioManager.AdjustVolumes("FX_UI_change", saveGameData.Settings.HUDButtonVolume);
        audioManager.LoadSound("FX_UI_choose");
        audioManager.Sounds["FX_UI_choose"].NumInstances = 2;
        audioManager.AdjustVolumes("FX_UI_choose", saveGameData.Settings.HUDButtonVolume);
        // The body-move loop reads BodyMoveVolume. It is the only looping sound here whose volume
        // call comes before IsLooped is set.
        audioManager.LoadSound("FX_UI_bodymoveloop");
        audioManager.AdjustVolumes("FX_UI_bodymoveloop", saveGameData.Settings.BodyMoveVolume);
        // Looping is set after the volume here, and no DuckType is assigned.
        audioManager.Sounds["FX_UI_bodymoveloop"].Instances[0].IsLooped = true;

        // The voice lines are loaded by content path and use no volume or instance setup.
        audioManager.LoadSound("Voice/Global/g_nanitename");
        // Each of these keys is the content path itself, so the exact string passed to LoadSound
        // is the one any later Sounds lookup must use.
        audioManager.LoadSound("Voice/Global/g_deleted");

        // The generic lose clip and the win clip get no volume, instance count or DuckType here,
        // unlike the HUD_won and HUD_lose stingers.
        audioManager.LoadSound("Voice/Global/g_lose_generic_01");
        audioManager.LoadSound("Voice/Global/g_win_cleared_adequate_01");
        // Eighteen moan clips follow, six each for P1, P2 and P3. Every one of them calls
        // AdjustVolume with MoanVolume and sets ShouldCauseDuck, so one setting scales all
        // eighteen.
        audioManager.LoadSound("Voice/Global/MOAN_P1_1");
        // The moan voices use AdjustVolume (singular), where the effects above use AdjustVolumes.
        audioManager.AdjustVolume("Voice/Global/MOAN_P1_1", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P1_1"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P1_2");
        audioManager.AdjustVolume("Voice/Global/MOAN_P1_2", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P1_2"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P1_3");
        audioManager.AdjustVolume("Voice/Global/MOAN_P1_3", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P1_3"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P1_4");
        audioManager.AdjustVolume("Voice/Global/MOAN_P1_4", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P1_4"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P1_5");
        audioManager.AdjustVolume("Voice/Global/MOAN_P1_5", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P1_5"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P1_6");
        audioManager.AdjustVolume("Voice/Global/MOAN_P1_6", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P1_6"].DuckType = SEDuckType.ShouldCauseDuck;




        // The P2 set repeats the P1 pattern key for key; only the path segment differs.
        audioManager.LoadSound("Voice/Global/MOAN_P2_1");
        audioManager.AdjustVolume("Voice/Global/MOAN_P2_1", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P2_1"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P2_2");
        audioManager.AdjustVolume("Voice/Global/MOAN_P2_2", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P2_2"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P2_3");
        audioManager.AdjustVolume("Voice/Global/MOAN_P2_3", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P2_3"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P2_4");
        audioManager.AdjustVolume("Voice/Global/MOAN_P2_4", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P2_4"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P2_5");
        audioManager.AdjustVolume("Voice/Global/MOAN_P2_5", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P2_5"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P2_6");
        audioManager.AdjustVolume("Voice/Global/MOAN_P2_6", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P2_6"].DuckType = SEDuckType.ShouldCauseDuck;

        // The P3 set is the last moan group and uses the same setting and DuckType as P1 and P2.
        audioManager.LoadSound("Voice/Global/MOAN_P3_1");
        audioManager.AdjustVolume("Voice/Global/MOAN_P3_1", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P3_1"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P3_2");
        audioManager.AdjustVolume("Voice/Global/MOAN_P3_2", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P3_2"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P3_3");
        audioManager.AdjustVolume("Voice/Global/MOAN_P3_3", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P3_3"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P3_4");
        audioManager.AdjustVolume("Voice/Global/MOAN_P3_4", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P3_4"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P3_5");
        audioManager.AdjustVolume("Voice/Global/MOAN_P3_5", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P3_5"].DuckType = SEDuckType.ShouldCauseDuck;
        audioManager.LoadSound("Voice/Global/MOAN_P3_6");
        audioManager.AdjustVolume("Voice/Global/MOAN_P3_6", saveGameData.Settings.MoanVolume);
        audioManager.Sounds["Voice/Global/MOAN_P3_6"].DuckType = SEDuckType.ShouldCauseDuck;

        // Loaded under its full path, which is also its key.
        audioManager.LoadSound("Voice/CS14/CS14");

        // Cutscene panels go through the game's own Content manager, so they live as long as that
        // manager.
        tex_01_01 = Content.Load<Texture2D>("Textures/Scenes/CS14/CS14_Page01_Panel01");
        // The four panel textures are assigned straight to fields. Content.Load takes an asset
        // name without a file extension, so these strings name built content assets rather than
        // files on disk.
        tex_01_02 = Content.Load<Texture2D>("Textures/Scenes/CS14/CS14_Page01_Panel02");
        tex_01_03 = Content.Load<Texture2D>("Textures/Scenes/CS14/CS14_Page01_Panel03");
        // tex_02_01 is the only panel taken from Page02. The field names follow the page and panel
        // numbers in the asset names.
        tex_02_01 = Content.Load<Texture2D>("Textures/Scenes/CS14/CS14_Page02_Panel01");

        // Loaded through SECore.contentScratch instead of Content, so this texture is released
        // whenever that manager is unloaded, independent of the game content.
        tex_QUAVEVEL = SECore.contentScratch.Load<Texture2D>("Textures/logos/SelvoTix");
        // Title logos loaded through Content, whose lifetime is separate from the scratch-loaded
        // logos.
        tex_cell = Content.Load<Texture2D>("Textures/logos/Cell Title Only HD");
        // The emergence logo shares the Content manager with the title logo above, so the two are
        // released together with the rest of the game content.
        tex_emergence = Content.Load<Texture2D>("Textures/logos/Cell Emergence Only");
        // The XRay texture sits under Textures rather than Textures/logos, but it is loaded
        // through the same Content manager as the two title logos.
        tex_xray = Content.Load<Texture2D>("Textures/XRay");
        // These three logos also go through contentScratch and share its lifetime.
        tex_torranix = SECore.contentScratch.Load<Texture2D>("Textures/logos/torranix");
        tex_garvimex = SECore.contentScratch.Load<Texture2D>("Textures/logos/garvimex");
        tex_garberex = SECore.contentScratch.Load<Texture2D>("Textures/logos/garberex");
    }
}
