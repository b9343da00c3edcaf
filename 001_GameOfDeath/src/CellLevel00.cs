/*
 * Builds and runs the opening cutscene level of a voxel cell game and defines the cell rules for T
 * cells and membrane. CellLevel00 seeds the board in BuildLevel: a jumping-cancer sphere, membrane
 * planes textured from an image loaded in Preload, T-cell ellipsoids and three bucky streakers.
 * StartFinalize then starts an endless camera orbit, and End removes it again. In play,
 * TCell.ProcessCell marks neighbouring membrane and buckyfiber cells as antibody carriers, and
 * Membrane.ProcessCell passes that carrier state from cell to cell. The rules change cells only by
 * staging values with the SetChange delegates and then calling CommitChange on a target cell.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameOfDeath;
using SimpleEngine;

/// <summary>
/// Cutscene level: audio muted, cursor hidden, stats off, and input limited to the B button. The
/// camera circles the board while the cell rules animate the scene.
/// </summary>
public class CellLevel00 : CellLevel {
  #region Camera Orbit Tweener
  // Supports assembling circle path tweener on demand.
  private CellLevel00CameraTweener cameraTweener;

  // Used to delay path construction until needed.
  private bool cameraTweenerInitialized;

  // Used to build CellLevel00CameraTweener.
  public struct CellLevel00CameraTweener {
    /// <summary>
    /// Moves the camera along circlePath; added to processHost in StartCameraTweener and removed in
    /// End.
    /// </summary>
    public SETweenerPosition cameraOrbitTweener;
    /// <summary>
    /// Turns the camera along circlePathForFace; End removes it together with the orbit tweener.
    /// </summary>
    public SETweenerFace cameraFaceTweener;
    public SEFunctionCircleVector3 circlePath;
    public SEFunctionCircleVector3 circlePathForFace;
  }
  #endregion

  /// <summary>
  /// Cell pattern shared by every bucky streaker launched from BuildLevel; filled once before the
  /// launch loop.
  /// </summary>
  private int[,,] buckyStreakerCells;

  public CellLevel00(GDGame _game)
    : base(_game) {
    Name = "CellLevel00";
    muteVolume = true;
    hideSprites = true;
    updateFailureSongs = false;
    budFormationChance2 = 12;
  }

  /// <summary>
  /// Membrane texture colours indexed [y, x], filled in Preload. FillMembrane and FillMembraneSide
  /// read it by voxel coordinates, so the texture must cover those ranges.
  /// </summary>
  private Color[,] membranePixels;
  public override void Preload() {
    membranePixels = GDUtils.LoadTextureData("Textures/BrownGround");
    for (int y = 0; y < membranePixels.GetLength(0); y++) {
      for (int x = 0; x < membranePixels.GetLength(1); x++) {
        // Every texel gets alpha 15 before any membrane cell copies its packed colour.
        membranePixels[y, x].A = 15;
      }
    }
    ((Cell)game).transitioningFromPreviousLevel = false;
    ((Cell)game).returnToMainMenu.ActiveItem = 0;
    // The texture is prepared before base.Preload runs, so it is ready before BuildLevel fills the
    // membrane.
    base.Preload();
  }

  public override void Start(long now) {
    base.Start(now);
    // Muted again after base.Start; StartMusic, UpdateVoice and UpdateVoiceAmbient are empty, so
    // the level stays silent.
    game.audioManager.Mute = true;
    pressingB = false;
  }

  public override void StartFinalize() {
    base.StartFinalize();
    // base.StartFinalize runs first, then the orbit starts and the game state switches to
    // Cutscene.
    StartCameraTweener();
    game.HideCursor();
    stats.Active = false;
    game.GameState = GameState.Cutscene;
  }

  public override void StartMusic() {
  }

  public override void PlayIntro() {
    base.PlayIntro();
  }

  protected bool pressingB;
  /// <summary>
  /// Returns true when base handling took the frame or the level is terminated, so the B-button
  /// logic is skipped; otherwise false.
  /// </summary>
  public override bool Process(long now) {
    bool handled = base.Process(now);
    if (terminated || handled) {
      return true;
    }

    // pressingB stays true while B is held and clears on release, so one press triggers only once.
    if (pressingB) {
      GamePadButtons buttons = game.gamePadState1.Buttons;
      if (buttons.B != ButtonState.Pressed) {
        pressingB = false;
      }
    }
    // A new B press only acts on the credits screen, where it runs the same path as escape.
    if (game.gamePadState1.Buttons.B == ButtonState.Pressed && !pressingB) {
      pressingB = true;
      if (((Cell)game).screenCurrent == CellScreens.Credits) {
        game.HandleEscape();
      }
    }
    return false;
  }

  /// <summary>
  /// Builds the tweener struct once, then on every start places the camera and sets up the orbit
  /// again.
  /// </summary>
  protected void StartCameraTweener() {
    if (cameraTweenerInitialized == false) {
      // Need to initialize tweener.
      cameraTweenerInitialized = true;
      cameraTweener = BuildCameraTweener();
    }
    // Orbit centre is half the brush lengths on each axis; e.g. lengths 100, 80, 100 give (50, 40,
    // 50).
    Vector3 rotAxis = new Vector3(((GDBrushModel)game.gameReactor.model).BrushData.lengthX / 2,
                                  ((GDBrushModel)game.gameReactor.model).BrushData.lengthY / 2,
                                  ((GDBrushModel)game.gameReactor.model).BrushData.lengthZ / 2);
    // The camera starts level with the centre on X and Y, 60 units in front of the board at z =
    // -60.
    game.camera.camera.Position = new Vector3(rotAxis.X, rotAxis.Y, -60);
    // Setup the circle path and assign it to the circle path tweener.
    cameraTweener.circlePath.Start = game.camera.camera.Position;
    // 6000 full turns, so within the tweener's long duration the orbit never visibly ends.
    float totalAngle = 6000 * 2 * (float)Math.PI;
    cameraTweener.circlePath.Center = rotAxis;
    // End point mirrors the start on X around the centre, set back to z = 0.
    cameraTweener.circlePath.End = new Vector3(rotAxis.X * 2 + 60, rotAxis.Y, 0);
    cameraTweener.circlePath.EndAngle = totalAngle;
    Vector3 direction = new Vector3(rotAxis.X, rotAxis.Y, rotAxis.Z);
    game.camera.camera.SetFace(direction);
    // Only the orbit tweener is added here; the face tweener is built and later removed but not
    // added in this method.
    game.processHost.Add(cameraTweener.cameraOrbitTweener);
  }

  /// <summary>
  /// Fills the board in this order: clear and seed the sphere, texture the membrane planes, add
  /// T-cell blobs, clear a box, then launch streakers. Unsafe because ac is pinned to write cells
  /// through a pointer.
  /// </summary>
  public override unsafe void BuildLevel() {
    base.BuildLevel();
    game.skybox = new SimpleEngine.SESkyBox(game.Content, "skyboxes\\Lungs");
    SECore.DefaultInstancedModel.AmbientLight = new Vector4(0f, 0f, 0.4f, 1);
    int[] boardSize = game.BoardSize;

    GDCell[][][] cells = ((GDBrushModel)game.gameReactor.model)
        .BrushData.fastCells;

    int r, y, g;
    // ac is reused as a jumping-cancer bud template; all four changed flags are set so WriteCell
    // applies every field.
    ac.cellType = (int)CellTypes.JumpingCancer;
    ac.cellTypeChanged = ac.colorChanged = ac.cellStateChanged = ac.cellModifierChanged = true;
    ac.color = JumpingCancer.GetBudColor(300);
    ac.cellState = 2;
    ac.cellModifier = 300;
    // The sphere sits 35 cells in from the far X and Z edges and 15 below the Y middle; e.g. a
    // 100-cell board gives (65, 35, 65).
    GDVector3Int sphereCenter = new GDVector3Int(boardSize[0] - 35, boardSize[1] / 2 - 15, boardSize[2] - 35);
    int sphereRadius = 9;

    for (r = 0; r < boardSize[0]; r++) {
      for (y = 0; y < boardSize[1]; y++) {
        for (g = 0; g < boardSize[2]; g++) {

          // The bounds are inclusive, so a cell lying exactly on ReactionAreaStart or
          // ReactionAreaEnd is also cleared.
          if (r <= game.gameReactor.reactor.ReactionAreaStart.X ||
              r >= game.gameReactor.reactor.ReactionAreaEnd.X ||
              y <= game.gameReactor.reactor.ReactionAreaStart.Y ||
              y >= game.gameReactor.reactor.ReactionAreaEnd.Y ||
              g <= game.gameReactor.reactor.ReactionAreaStart.Z ||
              g >= game.gameReactor.reactor.ReactionAreaEnd.Z) {
            cells[r][y][g].voxel.color = 0;
            continue;
          }
          GDVector3Int pos = new GDVector3Int(r, y, g);
          if (InsideSphere(pos, sphereCenter, sphereRadius)) {
            float dist = (float)Math.Sqrt((pos.X - sphereCenter.X) * (pos.X - sphereCenter.X) +
                                          (pos.Y - sphereCenter.Y) * (pos.Y - sphereCenter.Y) +
                                          (pos.Z - sphereCenter.Z) * (pos.Z - sphereCenter.Z));
            int spawnPercent = 5 + (int)(70 * ((sphereRadius - dist - 1) / sphereRadius));
            // Distance is rounded before the band checks. Math.Round rounds halves to even, so 2.5
            // becomes 2 and 3.5 becomes 4.
            dist = (float)Math.Round(dist);
            // Rounded distance picks the fill chance: 0–3 always, 5–6 at 45, the 9 shell at 30,
            // and 4, 7, 8 or more at 0.
            if (dist == 0 || dist == 1 || dist == 2 || dist == 3) {
              spawnPercent = 100;
            }
            else if (dist == 5 || dist == 6) {
              spawnPercent = 45;
            }
            else if (dist == 9) {
              spawnPercent = 30 ;
            }
            else {
              spawnPercent = 0;
            }
            // A cell is filled only when the random roll is below the band's chance; otherwise it
            // gets the dim seed setup in the else branch.
            int rando = GDUtils.Random();
            if (rando < spawnPercent) {
              // The distance-2 shell becomes jumping-cancer buds with modifier Random()+100, and
              // each bud's colour comes from that modifier.
              if (dist == 2) {
                int modifier = GDUtils.Random() + 100;
                ac.cellModifier = modifier;
                ac.color = JumpingCancer.GetBudColor(modifier);
                ac.x = cells[r][y][g].voxel.X;
                ac.y = cells[r][y][g].voxel.Y;
                ac.z = cells[r][y][g].voxel.Z;
                // ac is pinned so its address can be passed to WriteCell. The x, y, z set just
                // above tell it which voxel to write.
                fixed (GDCellChangeList* c2 = &ac) {
                  GDUtils.gameReactor.model.WriteCell(c2,
                      game.gameReactor.model.uberCells[r][y][g],
                      ((CellGameDef)((GDBrushModel)GDUtils.gameReactor.model).BrushData.GameDef).cancerBudAuto);
                }
                continue;
              }
              // Cells passing the roll outside the distance-2 shell become dark seeds with a
              // random shade.
              cells[r][y][g].cellType = (int)CellTypes.Seed;
              cells[r][y][g].cellState = unchecked((int)0xFF000000);
              cells[r][y][g].cellModifier = unchecked((int)0xFFFF0000);
              // Shade = round(Random2()/25 + 0.5); e.g. 60 gives 2.9, so 3. A result outside 1–4,
              // such as 0.5 rounding to 0, matches no case and leaves the colour unchanged.
              int shade = (int)Math.Round((float)GDUtils.Random2()/25 + .5f);
              switch (shade) {
                case 1: cells[r][y][g].voxel.color = unchecked((int)0xFF000000); break;
                case 2: cells[r][y][g].voxel.color = unchecked((int)0xFF110000); break;
                case 3: cells[r][y][g].voxel.color = unchecked((int)0xFF220000); break;
                case 4: cells[r][y][g].voxel.color = unchecked((int)0xFF330000); break;
              }
            }
            else {
              // Cells that fail the roll are still seeds, with a fixed state, modifier and colour.
              cells[r][y][g].cellType = (int)CellTypes.Seed;
              cells[r][y][g].cellState = unchecked((int)0xFF111111);
              cells[r][y][g].cellModifier = unchecked((int)0xFF000000);
              cells[r][y][g].voxel.color = unchecked((int)0xFF111111);
            }
          }
          else {
            cells[r][y][g].voxel.color = 0;
          }

        }
      }
      // FillMembrane gets its colour from texture [Y, X]. The plane below is 5% of Z thick and
      // offset 15% into Z.
      GDDelegateCell f = new GDDelegateCell(FillMembrane);
      float shift = 15.0f;
      int bundles = 3;
      GDVector3Int xSize = new GDVector3Int(boardSize[0], boardSize[1], 0);

      //  YZ PLANE BOT
      GDVector3Int ySize = new GDVector3Int(0, boardSize[1], (int)(boardSize[2] * 0.05f));
      GDVector3Int zSize = new GDVector3Int(boardSize[0], 0, (int)(boardSize[2] * 0.1f));
      GDVector3Int offset = new GDVector3Int(0, 0, (int)(boardSize[2] * 0.15f));
      GDUtils.FillPlane(f, bundles, xSize, ySize, zSize, offset, new float[] { shift, 0.5f }, new float[] { 0.5f, 7f }, new float[] { shift, 0.5f }, new float[] { 0.5f, 5f }
                                                                                                                                           );
      //Rest
      GDDelegateCell f2 = new GDDelegateCell(FillMembraneSide);

      // Side planes use FillMembraneSide, which reads texture [Y, Z], and start 30% into Z at the
      // top Y edge.
      int bundles2 = 3;

      // XY PLANE  ___to____
      GDVector3Int xSize2 = new GDVector3Int(5, 0, boardSize[2]);
      GDVector3Int ySize2 = new GDVector3Int(0, 0, (int)(boardSize[2] * 0.8f));
      GDVector3Int zSize2 = new GDVector3Int(40, boardSize[1], boardSize[2]);
      GDVector3Int offset2 = new GDVector3Int(0, boardSize[1], (int)(boardSize[2] * 0.3f));
      GDUtils.FillPlane(f2, bundles2, xSize2, ySize2, zSize2, offset2, new float[] { shift, 0.5f }, new float[] { 0.5f, 7f }, new float[] { shift, 0.5f }, new float[] { 0.5f, 5f }
                                                                                                                                            );
    }
    #region T Cells
    // T cells gather near low X, 15 below top Y and 20 before the far Z edge; the streakers launch
    // from the same point.
    GDVector3Int center = new GDVector3Int(20, boardSize[1] - 15, boardSize[2] - 20);
    for (int i = 0; i < 4; i++) {
      // Each blob's centre is jittered per axis by Random/25 − 2, and its radii are 2 + Random/33.
      GDVector3Int offset = new GDVector3Int(GDUtils.Random() / 25 - 2, GDUtils.Random2() / 25 - 2, GDUtils.Random3() / 25 - 2);
      GDUtils.FillEllipsoid(
        new GDDelegateCell(FillTCell), //delegate
        center + offset,       //center
        2 + GDUtils.Random()  / 33,            //RX
        2 + GDUtils.Random2() / 33,            //RY
        2 + GDUtils.Random3() / 33             //RZ
        );
    }
    #endregion T Cells
    // Applies FillNull to a box from ReactionAreaStart.Y covering half the X width and the full Z
    // depth.
    GDUtils.FillBox(new GDDelegateCell(FillNull), new GDVector3Int(0, game.gameReactor.reactor.ReactionAreaStart.Y, 0),
                     new GDVector3Int(boardSize[0] / 2, 0, boardSize[2]));

    // Built once and shared by the three streakers launched below.
    buckyStreakerCells = GDUtils.GetLightBallCells(5, 0x04FFFFFF, 0.01f);
    Vector3 awayVec = new Vector3(1, -.6f, -.6f);
    //Launch Bucky Streakers!
    for (int i = 0; i < 3; i++) {
      LaunchBuckyStreaker(center, awayVec);
    }
  }

  /// <summary>
  /// Membrane cells keep their texture colour in cellModifier as well as voxel.color.
  /// Membrane.MoveAntibodyToMembrane reads it back to restore the colour when an antibody leaves.
  /// </summary>
  public override void FillMembrane(GDCell cell) {
    int color = (int)membranePixels[cell.voxel.Y, cell.voxel.X].PackedValue;
    cell.cellType = (int)CellTypes.Membrane;
    cell.cellState = 0;
    cell.cellModifier = color;
    cell.voxel.color = color;
  }
  public virtual void FillMembraneSide(GDCell cell) {
    int color = (int)membranePixels[cell.voxel.Y, cell.voxel.Z].PackedValue;
    cell.cellType = (int)CellTypes.Membrane;
    cell.cellState = 0;
    cell.cellModifier = color;
    cell.voxel.color = color;
  }


  /// <summary>
  /// Each streaker goes roughly along the given velocity with random jitter, at speed 5. A sideways
  /// acceleration at a random angle around its path makes it curve.
  /// </summary>
  public void LaunchBuckyStreaker(GDVector3Int startPos, Vector3 velocity) {
    GDColliderStreaker cs = new GDColliderStreaker(game, 
        buckyStreakerCells,
        game.gameReactor.model,
        game.gameReactor.view
        );
    cs.collider.CollisionMask = 16;
    cs.collider.AutoTerminate = true;
    cs.streaker.CellType = 128;
    cs.streaker.CellState = 1;
    cs.streaker.CellModifier = 2;
    cs.streaker.Color = unchecked((int)0xFFFFFFFF);
    cs.streaker.ShouldClipToReactionArea = true;
    cs.streaker.OverwriteCells = false;
    cs.streaker.ReactionArea = new GDRegion(
        game.gameReactor.reactor.ReactionAreaStart,
        game.gameReactor.reactor.ReactionAreaEnd);

    // Each axis gets a jitter of Random()/50 − 1; e.g. a roll of 75 adds 0.5. The vector is then
    // normalised and scaled to speed 5.
    velocity += new Vector3(GDUtils.Random() / 50f - 1, GDUtils.Random()/ 50f - 1, GDUtils.Random()/ 50f - 1);
    velocity.Normalize();
    velocity *= 5f;
    Vector3 perpVec;
    // The helper vector must not be parallel to velocity, or the cross product below is zero. When
    // velocity lies on the Y axis, X is nudged instead of Y.
    if (velocity.X == 0 && velocity.Z == 0)
      perpVec = new Vector3(velocity.X + 1, velocity.Y, velocity.Z);
    else
      perpVec = new Vector3(velocity.X, velocity.Y + 1, velocity.Z);
    // spinAxis is perpendicular to velocity and normalised to length 1.
    Vector3 spinAxis = Vector3.Cross(velocity, perpVec);
    spinAxis.Normalize();
    // Rotates that perpendicular around the flight direction by Random()/300 of a full turn, so
    // each streaker curves a different way.
    Matrix spinMatrix = Matrix.CreateFromAxisAngle(Vector3.Normalize(velocity),
      GDUtils.Random() / 300f * 2 * (float)Math.PI);

    cs.collider.Position = (Vector3)startPos;
    cs.collider.Velocity = velocity;
    // Rotation keeps length, so the acceleration always has magnitude 1/6, at right angles to the
    // velocity.
    cs.collider.Acceleration = Vector3.Transform(spinAxis, spinMatrix)/6f;
    cs.Show();
    return;
  }
  public override void UpdateState() {
    base.UpdateState();
  }
  public override void UpdateVoice() {
    //do nothing
  }
  public override void UpdateVoiceAmbient(bool force) {
    //do nothing
  }

  /// <summary>
  /// Runs only once: a terminated level skips it. It restores the cursor and detaches both camera
  /// tweeners before base.End.
  /// </summary>
  public override void End() {
    if (terminated == false) {
      // Sync cursor mesh and 3d model.
      ((Cell)game).cursorReticle.model.Position = game.cursor.model.Position;
      // Remove the tweener from the game process group.
      game.processHost.Remove(cameraTweener.cameraOrbitTweener);
      game.processHost.Remove(cameraTweener.cameraFaceTweener);
      game.ShowCursor();
      base.End();
    }
  }

  /// <summary>
  /// Calls SEProcessable.MessageReceived(SEMessage).
  /// </summary>
  /// <param name="message">A message this object should listen for.</param>
  public override void MessageReceived(SEMessage message) {
    base.MessageReceived(message);
  }

  /// <summary>
  /// Both tweeners orbit the brush centre and never end when interrupted. StartCameraTweener later
  /// replaces the orbit path's centre and endpoints.
  /// </summary>
  public virtual CellLevel00CameraTweener BuildCameraTweener() {
    CellLevel00CameraTweener b;
    b.cameraOrbitTweener = new SETweenerPosition(game.camera.camera); ;
    b.cameraOrbitTweener.Duration = 360000000;
    b.cameraOrbitTweener.EndAllWhenInterrupted = false;
    // Define the circle path used to animate the camera during CellBriefing.
    b.circlePath = new SEFunctionCircleVector3();
    b.circlePath.Center = (Vector3)((GDBrushModel)game.gameReactor.model).BrushData.Center;
    // Define another circle path to be used as the path for the camera-to-
    // .lookAt-object LERP.
    b.circlePathForFace = new SEFunctionCircleVector3();
    b.circlePathForFace.Center = (Vector3)((GDBrushModel)game.gameReactor.model).BrushData.Center;
    // Connect the circle path to the circle path tweener.
    b.cameraOrbitTweener.Path = b.circlePath;

    b.cameraFaceTweener = new SETweenerFace(game.camera.camera);
    b.cameraFaceTweener.Duration = 360000000;
    b.cameraFaceTweener.EndAllWhenInterrupted = false;
    b.cameraFaceTweener.Path = b.circlePathForFace;

    // Finish tweener configuration.
    b.cameraOrbitTweener.Name = "CallLevel00CameraTweener";
    // The level listens to the orbit tweener; MessageReceived just passes its messages to the
    // base.
    b.cameraOrbitTweener.Listeners.Add(this);
    return b;
  }
}

/// <summary>
/// Rule for T cells: state 0 cells sometimes arm themselves, and armed cells mark neighbouring
/// membrane and buckyfiber as antibody carriers, then go back to state 0.
/// </summary>
public static class TCell {
  #region Cell Properties

  public static Vector3 connectSoundPosition;
  private static CellOpDelegate
    SetChangeColor = GDUtils.setChangeColorOp,
    SetChangeType = GDUtils.setChangeTypeOp,
    SetChangeState = GDUtils.setChangeStateOp,
    SetChangeModifier = GDUtils.setChangeModifierOp;
  private static CommitOpDelegate
    CommitChange = GDUtils.commitChangeOp;
  #endregion

  static long connectSoundLastTime = 0;
  static long connectSoundCooldown = 500;
  #region Rule Entry Point
  public static unsafe Rule GetDelegate() {
    return new Rule(ProcessCell);
  }

  /// <summary>
  /// Works on the six neighbours at indices 0–5 and only changes cells through the staged-change
  /// delegates.
  /// </summary>
  public static unsafe void ProcessCell(GDCell cell, GDCell[] neighbors, RuleRegisters* registers) {

    switch (cell.cellState) {

      #region T Cells
      // Idle cell: a roll below 30 sets type 64, state 1; otherwise no change this step.
      case 0:
        int r = GDUtils.Random();
        if (r < 30) { //1/30 chance to Colonize and RePURPOSE
          SetChangeType(64, (*registers).changes);
          SetChangeState(1, (*registers).changes);
          SetChangeColor(unchecked((int)0xFF5555FF), (*registers).changes);
          CommitChange(cell, (*registers).changes);
        }
        break;
      // Any nonzero state sends antibodies to every membrane or buckyfiber neighbour. Only
      // buckyfiber sets membraneFound.
      default:
        bool membraneFound = false;
        for (int i = 0; i < 6; i++) {
          GDCell neighbor = neighbors[i];
          if (neighbor.cellType == (int)CellTypes.Buckyfiber) {
            membraneFound = true;
            EmitAntibody(neighbor, registers);
          }
          else if (neighbor.cellType == (int)CellTypes.Membrane) {
            EmitAntibody(neighbor, registers);
          }
        }

        // The cell always returns to type 64, state 0 after emitting, so it has to re-arm through
        // case 0.
        SetChangeType(64, (*registers).changes);
        SetChangeState(0, (*registers).changes);
        SetChangeColor(unchecked((int)0xFF7777FF), (*registers).changes);
        // Modifier becomes 1 when buckyfiber is found and 0 when it is not, and is staged only
        // when that changes.
        if (cell.cellModifier == 0 && membraneFound != false) {
          SetChangeModifier(1, (*registers).changes);
        }
        else if (cell.cellModifier != 0 && !membraneFound) {
          SetChangeModifier(0, (*registers).changes);
        }
        CommitChange(cell, (*registers).changes);
        break;
        #endregion
    }

  }
  #endregion Rule Entry Point

  #region Bevcell Operators
  /// <summary>
  /// Turns a neighboring membrane or bucky streaker cell into an antibody carrier.
  /// </summary>
  /// <param name="cell">Neighbor cell to process.</param>
  /// <param name="registers">Change registers.</param>
  public static unsafe void EmitAntibody(GDCell cell, RuleRegisters* registers) {
    // Membrane becomes carrier state 9998765, which Membrane.ProcessCell moves around; buckyfiber
    // becomes type 128, state 4.
    if (cell.cellType == (int)CellTypes.Membrane) {
      SetChangeType(16, (*registers).changes);
      SetChangeState(9998765, (*registers).changes);
      SetChangeColor(0x44FED0D0, (*registers).changes);
    }
    else if (cell.cellType == (int)CellTypes.Buckyfiber) {
      SetChangeType(128, (*registers).changes);
      SetChangeState(4, (*registers).changes);
      SetChangeColor(unchecked((int)0x995555FF), (*registers).changes);
    }
    // Commits for any cell type; callers here pass only membrane or buckyfiber.
    CommitChange(cell, (*registers).changes);
  }
  #endregion
}

/// <summary>
/// Membrane rule: a carrier (state 9998765) moves its antibody to one random neighbour each step.
/// States 3 and 4 let cells pick the carrier state up from neighbours.
/// </summary>
public class Membrane {
  #region Cell Properties

  private static CellOpDelegate
    SetChangeColor = GDUtils.setChangeColorOp,
    SetChangeType = GDUtils.setChangeTypeOp,
    SetChangeState = GDUtils.setChangeStateOp,
    SetChangeModifier = GDUtils.setChangeModifierOp;
  private static CommitOpDelegate
    CommitChange = GDUtils.commitChangeOp;
  public static NeighborsFastDelegate GetOrthoNeighborsFast
    = GDUtils.orthoNeighborsFastOp;
  #endregion Cell Properties

  #region Cell Fields

  /// <summary>
  /// Maps the random roll onto six directions; e.g. 40 / 16.67 = 2.4, so direction 2.
  /// </summary>
  float directionRangeFactor = 100.0f / 6.0f;
  protected GDCell[] neighborCells = new GDCell[6];
  protected int[] sort = new int[] { 0, 1, 2, 3, 4, 5 };
  #endregion Cell Fields

  #region Rule Entry Point

  public unsafe Rule GetDelegate() {
    return new Rule(ProcessCell);
  }

  /// <summary>
  /// Moves antibodies through the membrane and spreads them from carrier cells.
  /// </summary>
  /// <param name="cell">Membrane-type generic GDCell.</param>
  public unsafe void ProcessCell(GDCell cell, GDCell[] neighbors, RuleRegisters* registers) {
    GDCell nbrCell;
    int direction;
    switch (cell.cellState) {
      case 9998765:
        // A roll of 100 would give 100 / 16.67 = 6, past the last neighbour index, so it is
        // clamped to 5.
        direction = (int)Math.Floor((float)(GDUtils.Random() / directionRangeFactor));
        if (direction == 6) { direction = 5; }
        // Only one random neighbour is tried each step; if it is neither idle membrane nor state-2
        // buckyfiber, the antibody stays.
        nbrCell = neighbors[direction];
        if (nbrCell.cellType == (int)CellTypes.Membrane && nbrCell.cellState == 0) {
          MoveAntibodyToMembrane(nbrCell, cell, (*registers).changes);
        }
        else if (nbrCell.cellType == (int)CellTypes.Buckyfiber && nbrCell.cellState == 2) {
          MoveAntibodyToBuckyfiber(nbrCell, cell, (*registers).changes);
        }
        break;
      // A state-3 cell becomes type 16, state 4 when any membrane neighbour is a carrier or in
      // state 4; several matches commit the same change again.
      case 3:
          for (direction = 0; direction < 6; direction++) {
            nbrCell = neighbors[direction];
            if (nbrCell.cellType == (int)CellTypes.Membrane) {
              if (nbrCell.cellState == 9998765 ||
                  nbrCell.cellState == 4)
              {
                SetChangeType(16, (*registers).changes);
                SetChangeState(4, (*registers).changes);
                CommitChange(cell, (*registers).changes);
              }
            }
          }
        break;
      // A state-4 cell rolls below 5 to become a carrier itself, but only next to idle membrane.
      case 4:
        int r = GDUtils.Random();
        if (r < 5) {
          for (direction = 0; direction < 6; direction++) {
            nbrCell = neighbors[direction];
            if (nbrCell.cellType == (int)CellTypes.Membrane &&
                nbrCell.cellState == 0) {
              SetChangeType(16, (*registers).changes);
              SetChangeState(9998765, (*registers).changes);
              SetChangeColor(0x44FED0D0, (*registers).changes);
              CommitChange(cell, (*registers).changes);
            }
          }
        }
        break;
   }
 }
#endregion Rule Entry Point

  #region Bevcell Operators
  /// <summary>
  /// Turns a membrane or bucky streaker cell into an antibody carrier.
  /// </summary>
  /// <param name="cell">Cell to process.</param>
  /// <param name="registers">Change registers.</param>
  public static unsafe void EmitAntibody(GDCell cell, RuleRegisters* registers) {
    if (cell.cellType == (int)CellTypes.Membrane) {
      SetChangeType(16, (*registers).changes);
      SetChangeState(9998765, (*registers).changes);
      SetChangeColor(0x44FED0D0, (*registers).changes);
    }
    else if (cell.cellType == (int)CellTypes.Buckyfiber) {
      SetChangeType(128, (*registers).changes);
      SetChangeState(4, (*registers).changes);
      SetChangeColor(unchecked((int)0x995555FF), (*registers).changes);
    }
    CommitChange(cell, (*registers).changes);
  }

  /// <summary>
  /// Moves the carrier state from startCell to cell. The source is always reset to state 0 with its
  /// colour restored from its cellModifier.
  /// </summary>
  public static unsafe void MoveAntibodyToMembrane(GDCell cell, GDCell startCell, GDCellChangeList** changes) {
    // The target is marked as carrier unless both rolls fail, i.e. Random2 ≥ 99 and Random3 ≥ 90;
    // otherwise the antibody is lost.
    if (GDUtils.Random2() < 99 || GDUtils.Random3() < 90) {
      SetChangeType(16, changes);
      SetChangeState(9998765, changes);
      SetChangeColor(0x44FED0D0, changes);
      CommitChange(cell, changes);
    }
    // Runs even when the target was not marked.
    SetChangeType(16, changes);
    SetChangeState(0, changes);
    SetChangeColor(startCell.cellModifier, changes);

    CommitChange(startCell, changes);
  }
  /// <summary>
  /// Target becomes type 16, state 2 with modifier one lower; the source is restored the same way
  /// as in MoveAntibodyToMembrane.
  /// </summary>
  public static unsafe void MoveAntibodyKillerToMembrane(GDCell cell, GDCell startCell, GDCellChangeList** changes) {
    SetChangeType(16, changes);
    SetChangeState(2, changes);
    SetChangeModifier(cell.cellModifier - 1, changes);
    SetChangeColor(unchecked((int)0xFF00FF00), changes);
    CommitChange(cell, changes);
    SetChangeType(16, changes);
    SetChangeState(0, changes);
    SetChangeColor(startCell.cellModifier, changes);
    CommitChange(startCell, changes);
  }

  /// <summary>
  /// The target buckyfiber gets the same type 128, state 4 as EmitAntibody sets; the membrane
  /// source goes back to idle.
  /// </summary>
  public static unsafe void MoveAntibodyToBuckyfiber(GDCell cell, GDCell startCell, GDCellChangeList** changes) {
    SetChangeType(128, changes);
    SetChangeState(4, changes);
    SetChangeColor(unchecked((int)0x995555FF), changes);
    CommitChange(cell, changes);
    SetChangeType(16, changes);
    SetChangeState(0, changes);
    SetChangeColor(startCell.cellModifier, changes);
    CommitChange(startCell, changes);
  }
  #endregion Bevcell Operators
}
