/*
 * Keeps a camera trailing the game's cursor model and orbits it a quarter turn around the world
 * centre when the player strafes. CalculateOffsets builds a camera offset from a base offset plus
 * a lean for the cursor orientation, rotated for the current camera side. CalculateTargetPosition
 * turns that offset into a desired camera position and look target, which CameraFollows eases
 * toward each frame and MoveToTargetPosition jumps to. Process calls HandleCameraInput, which
 * either moves or zooms the cursor, or sets up circular paths on the tweener, switches the game to
 * Morphing and queues both tweeners. The orbit tweener's "Done" message recomputes the offsets,
 * restores Playing and shows the cursor again.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using SimpleEngine;
using System.Diagnostics;

namespace GameOfDeath
{
    public class GDCameraFollowing : GDCamera
    {
        /// <summary>
        /// Base displacement from the cursor before lean and side rotation; on the Front side with
        /// Front orientation the composed offset is exactly (0, 5, 35), since BackLean is zero and
        /// the rotation is identity.
        /// </summary>
        public Vector3 Offsets = new Vector3(0, 5.0f, 35.0f);
        /// <summary>
        /// Fraction of the remaining gap that CameraFollows closes per call, so with 0.05 each
        /// frame covers 5% of what is left and the approach slows as it nears.
        /// </summary>
        public float Speed = 0.05f;
        /// <summary>
        /// Divisor for the camera's distance from the world centre along the side axis; the result
        /// is added to the desired offset, so a camera 12 units off centre is pushed 2 more units
        /// outward.
        /// </summary>
        public float CameraWidenFactor = 6.0f;

        /// <summary>
        /// Stopwatch milliseconds of the last "move" sound, compared against moveSoundCooldown to
        /// space the sounds out.
        /// </summary>
        public long moveSoundLast;

        /// <summary>
        /// Leans added to Offsets by cursor orientation in CalculateOffsets; the Front orientation
        /// takes BackLean and the Back orientation takes FrontLean.
        /// </summary>
        public Vector3 LeftLean = new Vector3(25.0f, 0, 0);
        public Vector3 RightLean = new Vector3(-25.0f, 0, 0);
        public Vector3 BackLean = new Vector3(0, 0.0f, 0);
        public Vector3 FrontLean = new Vector3(0, 20f, 20.0f);
        public Vector3 UpLean = new Vector3(0, -40f, 10.0f);
        public Vector3 DownLean = new Vector3(0, 30f, -5.0f);     
        /// <summary>
        /// Quarter, half and three-quarter turns about Y that carry side-relative vectors into
        /// world space for the Left, Back and Right camera sides; the Front side uses identity.
        /// </summary>
        public Matrix LeftRotationMatrix = Matrix.CreateRotationY(MathHelper.PiOver2);
        public Matrix BackRotationMatrix = Matrix.CreateRotationY(MathHelper.Pi);
        public Matrix RightRotationMatrix = Matrix.CreateRotationY(MathHelper.Pi + MathHelper.PiOver2);


        /// <summary>
        /// Cached output of CalculateOffsets; it has to be recomputed whenever cameraCurrentSide or
        /// cursorOrientation changes, which the CursorOrientation setter and the orbit "Done"
        /// handler do.
        /// </summary>
        protected Vector3 offsetsComposited = new Vector3(0, 0, 0);
        /// <summary>
        /// Outputs of CalculateTargetPosition, read by CameraFollows, MoveToTargetPosition and the
        /// strafe set-up.
        /// </summary>
        protected Vector3 cameraDesiredPosition = new Vector3();
        protected Vector3 diffToDesired = new Vector3();
        protected Vector3 faceDiff = new Vector3();

        protected Vector3 targetFacePosition = new Vector3();

        /// <summary>
        /// Minimum milliseconds between two "move" sounds.
        /// </summary>
        public int moveSoundCooldown = 50;
        /// <summary>
        /// Integer cell of the bead when the last move sound played, so a sound plays only when the
        /// bead enters a different cell.
        /// </summary>
        public GDVector3Int moveLastBead = new GDVector3Int();
        /// <summary>
        /// Sets the tilt factor used by the look-target formulas, then composes the offsets so
        /// offsetsComposited is valid before the first frame.
        /// </summary>
        public GDCameraFollowing(GDGame _game, int width, int height)
            : base(_game, width, height)
        {
            cameraTiltFactor = 3.2f;
            CalculateOffsets();
        }
        /// <summary>
        /// Setting the orientation immediately recomputes the composed offset, so the next follow
        /// step uses the new lean.
        /// </summary>
        public override GDDirection CursorOrientation
        {
            set
            {
                cursorOrientation = value;
                CalculateOffsets();
            }
        }
        /// <summary>
        /// Picks the rotation for the camera side, then rotates Offsets plus the orientation's
        /// lean. For example, with side Left and orientation Left, (25, 5, 35) rotated a quarter
        /// turn about Y gives (35, 5, -25). An orientation outside the six cases leaves the
        /// previous offsetsComposited in place.
        /// </summary>
        public virtual void CalculateOffsets()
        {
            Matrix rotMatrix = Matrix.Identity;
            switch (cameraCurrentSide)
            {
                case GDCameraSide.Left:
                    rotMatrix = LeftRotationMatrix;
                    break;
                case GDCameraSide.Right:
                    rotMatrix = RightRotationMatrix;
                    break;
                case GDCameraSide.Back:
                    rotMatrix = BackRotationMatrix;
                    break;
            }
            switch (cursorOrientation)
            {
                case GDDirection.Front:
                    offsetsComposited = Vector3.Transform(Offsets + BackLean, rotMatrix);
                    break;
                case GDDirection.Back:
                    offsetsComposited = Vector3.Transform(Offsets + FrontLean, rotMatrix);
                    break;
                case GDDirection.Left:
                    offsetsComposited = Vector3.Transform(Offsets + LeftLean, rotMatrix);
                    break;
                case GDDirection.Right:
                    offsetsComposited = Vector3.Transform(Offsets + RightLean, rotMatrix);
                    break;
                case GDDirection.Up:
                    offsetsComposited = Vector3.Transform(Offsets + UpLean, rotMatrix);
                    break;
                case GDDirection.Down:
                    offsetsComposited = Vector3.Transform(Offsets + DownLean, rotMatrix);
                    break;
            }
        }

        /// <summary>
        /// Points the face tweener at the circular face path, so the look target moves along an arc
        /// during an orbit rather than in a straight line.
        /// </summary>
        public override void Start(long now)
        {
            base.Start(now);

            cameraTweener.cameraFaceTweener.Path = cameraTweener.circlePathForFace;
        }

        /// <summary>
        /// Returns true once terminated and false otherwise. It reads the shared stopwatch instead
        /// of the passed time and stores lastTime after handling input, so the next frame's speed
        /// is scaled by the real elapsed time.
        /// </summary>
        public override Boolean Process(long now)
        {
            long currentTime = 0;

            if (terminated)
            {
                return true;
            }

            currentTime = SECore.stopwatch.ElapsedMilliseconds;
            HandleCameraInput(currentTime);
            lastTime = currentTime;

            return false;
        }

        /// <summary>
        /// The desired position works out to cursor + composed offset + widen term, because
        /// camera.Position + (cursor - camera + offset) cancels the camera position. Example: Front
        /// side, offset (0, 5, 35), cursor (10, 0, 0), centre X 0, camera X 6 gives diffX 1 and a
        /// desired position of (11, 5, 35). The look target pulls the cursor toward the world
        /// centre by 1/cameraTiltFactor on the axis across the view and on Y. With tilt 3.2, a
        /// cursor 32 units right of centre is looked at 22 units right.
        /// </summary>
        public virtual void CalculateTargetPosition()
        {
            Vector3 diff = game.cursor.model.Position - camera.Position;
            diffToDesired = new Vector3();

            float diffX = 0f;
            float diffZ = 0f;
            switch (cameraCurrentSide)
            {
                case GDCameraSide.Front:
                    diffX = (camera.Position.X - game.worldCenter.X) / CameraWidenFactor;
                    break;
                case GDCameraSide.Right:
                    diffZ = (camera.Position.Z - game.worldCenter.Z) / CameraWidenFactor;
                    break;
                case GDCameraSide.Back:
                    diffX = (camera.Position.X - game.worldCenter.X) / CameraWidenFactor;
                    break;
                case GDCameraSide.Left:
                    diffZ = (camera.Position.Z - game.worldCenter.Z) / CameraWidenFactor;
                    break;
            }
            diffToDesired = new Vector3(diff.X + offsetsComposited.X + diffX,
                                               diff.Y + offsetsComposited.Y,
                                               diff.Z + offsetsComposited.Z + diffZ);
            cameraDesiredPosition = camera.Position + diffToDesired;

            switch (cameraCurrentSide)
            {
                case GDCameraSide.Front:
                case GDCameraSide.Back:
                    targetFacePosition = new Vector3(game.cursor.model.Position.X - (game.cursor.model.Position.X - game.worldCenter.X) / cameraTiltFactor,
                                                  game.cursor.model.Position.Y - (game.cursor.model.Position.Y - game.worldCenter.Y + offsetsComposited.Y * cameraCenterShift.Y) / cameraTiltFactor,
                                                  game.cursor.model.Position.Z);

                    faceDiff = targetFacePosition - camera.Target;
                    break;
                case GDCameraSide.Right:
                case GDCameraSide.Left:
                    targetFacePosition = new Vector3(game.cursor.model.Position.X,
                                                 game.cursor.model.Position.Y - (game.cursor.model.Position.Y - game.worldCenter.Y + offsetsComposited.Y * cameraCenterShift.Y) / cameraTiltFactor,
                                                 game.cursor.model.Position.Z - (game.cursor.model.Position.Z - game.worldCenter.Z) / cameraTiltFactor);
                    faceDiff = targetFacePosition - camera.Target;
                    break;
            }
        }
        /// <summary>
        /// Jumps straight to the computed pose with no easing, unlike CameraFollows.
        /// </summary>
        public override void MoveToTargetPosition()
        {
            CalculateTargetPosition();
            camera.Position = cameraDesiredPosition;
            camera.Target = targetFacePosition;
        }
        /// <summary>
        /// Runs only while the game is Playing. In one frame a strafe request takes precedence over
        /// cursor movement and zoom, and keyboard strafing is checked before the gamepad. Whatever
        /// the state, the final part still updates follow, sound, fade zone and scroll history.
        /// </summary>
        public override void HandleCameraInput(long now)
        {
            Vector3 toMove = new Vector3(0, 0, 0);
            if (game.GameState == GameState.Playing)
            {
                bool cameraStrafeCommand = false;
                bool cameraStrafeRight = false;
                bool cursorPosChanged = false;

                // Any of the four keys starts a strafe; it counts as rightward if Right or D is
                // among them, otherwise leftward.
                if (game.keyboardState.IsKeyDown(Keys.Left) ||
                    game.keyboardState.IsKeyDown(Keys.Right) ||
                    game.keyboardState.IsKeyDown(Keys.A) ||
                    game.keyboardState.IsKeyDown(Keys.D))
                {
                    cameraStrafeCommand = true;
                    if (game.keyboardState.IsKeyDown(Keys.Right) ||
                        game.keyboardState.IsKeyDown(Keys.D))
                    {
                        cameraStrafeRight = true;
                    }
                }
                else if (game.gamePadState1.IsConnected)
                {
                    // Triggers count only beyond half travel. The right trigger or right D-pad
                    // makes the strafe rightward.
                    if (game.gamePadState1.Triggers.Left > 0.5f ||
                        game.gamePadState1.Triggers.Right > 0.5f ||
                        game.gamePadState1.DPad.Left == ButtonState.Pressed ||
                        game.gamePadState1.DPad.Right == ButtonState.Pressed)
                    {
                        cameraStrafeCommand = true;
                        if (game.gamePadState1.Triggers.Right > 0.5f ||
                            game.gamePadState1.DPad.Right == ButtonState.Pressed)
                        {
                            cameraStrafeRight = true;
                        }
                    }
                }

                if (cameraStrafeCommand)
                {
                    // Refreshes cameraDesiredPosition for the current side first, because the
                    // orbit end point is that desired position rotated, not the camera's current
                    // position.
                    CalculateTargetPosition();

                    Vector3 currentCamPosition = camera.Position;
                    Vector3 toCamPosition = new Vector3(0, 0, 0);
                    float worldCenterX = game.worldCenter.X;
                    float worldCenterZ = game.worldCenter.Z;


                    if (cameraStrafeRight)
                    {
                        // Rotates the cursor model and remaps its cell: (x, y, z) becomes (z, y,
                        // lengthZ - x). With lengthZ 20, cursor (3, 1, 5) becomes (5, 1, 17).
                        game.cursor.model.RotateLeftAligned();
                        game.CursorPosition = new Vector3(game.cursor.model.Position.Z,
                                           game.cursor.model.Position.Y,
                                           game.gameReactor.model.BrushData.lengthZ - game.cursor.model.Position.X);

                        // Rotates the desired position a quarter turn about the world centre in
                        // XZ, mapping the relative (dx, dz) to (dz, -dx). With the centre at the
                        // origin, (0, 5, 35) becomes (35, 5, 0).
                        toCamPosition = new Vector3(cameraDesiredPosition.Z - worldCenterZ + worldCenterX,
                                                     cameraDesiredPosition.Y,
                                                     -(cameraDesiredPosition.X - worldCenterX) + worldCenterZ);

                        // Strafing right cycles the side Front→Left→Back→Right→Front.
                        switch (cameraCurrentSide)
                        {
                            case GDCameraSide.Front:
                                cameraCurrentSide = GDCameraSide.Left;
                                break;
                            case GDCameraSide.Right:
                                cameraCurrentSide = GDCameraSide.Front;
                                break;
                            case GDCameraSide.Back:
                                cameraCurrentSide = GDCameraSide.Right;
                                break;
                            case GDCameraSide.Left:
                                cameraCurrentSide = GDCameraSide.Back;
                                break;
                        }
                    }
                    else
                    {
                        // The opposite remap: (x, y, z) becomes (lengthX - z, y, x).
                        game.cursor.model.RotateRightAligned();
                        game.CursorPosition = new Vector3(game.gameReactor.model.BrushData.lengthX - game.cursor.model.Position.Z,
                                           game.cursor.model.Position.Y,
                                           game.cursor.model.Position.X);

                        // Relative (dx, dz) maps to (-dz, dx), a quarter turn the other way.
                        toCamPosition = new Vector3(-(cameraDesiredPosition.Z - worldCenterZ) + worldCenterX,
                                                     cameraDesiredPosition.Y,
                                                     cameraDesiredPosition.X - worldCenterX + worldCenterZ);

                        // Strafing left cycles Front→Right→Back→Left→Front.
                        switch (cameraCurrentSide)
                        {
                            case GDCameraSide.Front:
                                cameraCurrentSide = GDCameraSide.Right;
                                break;
                            case GDCameraSide.Right:
                                cameraCurrentSide = GDCameraSide.Back;
                                break;
                            case GDCameraSide.Back:
                                cameraCurrentSide = GDCameraSide.Left;
                                break;
                            case GDCameraSide.Left:
                                cameraCurrentSide = GDCameraSide.Front;
                                break;
                        }
                    }
                    // Hidden for the whole orbit; the orbit tweener's "Done" handler shows it
                    // again.
                    game.HideCursor();

                    // The face end point uses the new side and the remapped cursor.
                    // offsetsComposited still holds the value from before the turn, because
                    // CalculateOffsets runs only when the orbit finishes.
                    Vector3 currentFace = camera.Face;
                    Vector3 toFacePosition = new Vector3(0, 0, 0);

                    switch (cameraCurrentSide)
                    {
                        case GDCameraSide.Front:
                        case GDCameraSide.Back:
                            toFacePosition = new Vector3(game.cursor.model.Position.X - (game.cursor.model.Position.X - game.worldCenter.X) / cameraTiltFactor,
                                         game.cursor.model.Position.Y - (game.cursor.model.Position.Y - game.worldCenter.Y + offsetsComposited.Y * cameraCenterShift.Y) / cameraTiltFactor,
                                         game.cursor.model.Position.Z);
                            break;
                        case GDCameraSide.Right:
                        case GDCameraSide.Left:
                            toFacePosition = new Vector3(game.cursor.model.Position.X,
                                                        game.cursor.model.Position.Y - (game.cursor.model.Position.Y - game.worldCenter.Y + offsetsComposited.Y * cameraCenterShift.Y) / cameraTiltFactor,
                                                        game.cursor.model.Position.Z - (game.cursor.model.Position.Z - game.worldCenter.Z) / cameraTiltFactor);
                            break;
                    }

                    // Both arcs are centred on the world centre at the height of their own start
                    // point, so the path circles horizontally around the world.
                    Vector3 currentCamOrigin = new Vector3(worldCenterX, currentCamPosition.Y, worldCenterZ);
                    cameraTweener.circlePath.Center = currentCamOrigin;
                    cameraTweener.circlePath.Start = currentCamPosition;
                    cameraTweener.circlePath.End = toCamPosition;

                    Vector3 currentFaceOrigin = new Vector3(worldCenterX, currentFace.Y, worldCenterZ);
                    cameraTweener.circlePathForFace.Center = currentFaceOrigin;
                    cameraTweener.circlePathForFace.Start = currentFace;
                    cameraTweener.circlePathForFace.End = toFacePosition;

                    // Morphing blocks the input branch and CameraFollows on later frames until the
                    // orbit tweener reports "Done".
                    game.GameState = GameState.Morphing;
                    game.processHost.Add(cameraTweener.cameraOrbitTweener, now);
                    game.processHost.Add(cameraTweener.cameraFaceTweener, now);
                }
                else
                {
                    bool alternatePlane = false;
                    // Per-frame scale: sensitivity times elapsed seconds, so motion is independent
                    // of frame rate; 16 ms at sensitivity 10 gives 0.16.
                    float speed = game.gamePadStickSensitivity * (now - lastTime) / 1000f;
                    float cameraMoveSensitivityFactor = speed;

                    float moveToX = 0f;
                    float moveToY = 0f;
                    float faceX = 0f;
                    
                    float stickCurveFactor = 0.9f;

                    // Maybe we're using the mouse
                    if (game.viewportCenter.X != game.mouseState.X ||
                        game.viewportCenter.Y != game.mouseState.Y)
                    {
                        // Re-centres the pointer so its offset from the viewport centre is a
                        // per-frame delta. Mouse movement takes precedence over the sticks.
                        Mouse.SetPosition(game.viewportCenter.X, game.viewportCenter.Y);
                        moveToX = game.mouseState.X - game.viewportCenter.X;
                        moveToY = game.mouseState.Y - game.viewportCenter.Y;
                        // Middle button, Space or either Shift switches mouse movement to the
                        // alternate plane for the current orientation.
                        if (game.mouseState.MiddleButton == ButtonState.Pressed ||
                            game.keyboardState.IsKeyDown(Keys.Space) ||
                            game.keyboardState.IsKeyDown(Keys.LeftShift) ||
                            game.keyboardState.IsKeyDown(Keys.RightShift))
                        {
                            alternatePlane = true;
                        }
                    }
                    else if (game.gamePadState1.ThumbSticks.Left.X != 0f ||
                        game.gamePadState1.ThumbSticks.Left.Y != 0f ||
                        game.gamePadState1.ThumbSticks.Right.X != 0f)
                    {
                        // Gamepad
                        moveToX = game.gamePadState1.ThumbSticks.Left.X;
                        // The right stick's X is mixed into horizontal cursor movement below.
                        faceX = game.gamePadState1.ThumbSticks.Right.X;
                        moveToY = game.gamePadState1.ThumbSticks.Left.Y;

                        // Stick response curve to allow bigger acceleration
                        moveToX = (float)(Math.Pow(Math.Abs(moveToX / stickCurveFactor), 3.5) * Math.Sign(moveToX));
                        // Each stick axis goes through (|v| / 0.9)^3.5 with its sign kept. Full
                        // deflection gives about 1.45 and half deflection about 0.13, so small
                        // tilts give fine control and large tilts accelerate.
                        moveToY = (float)(Math.Pow(Math.Abs(moveToY / stickCurveFactor), 3.5) * Math.Sign(moveToY));
                        faceX = (float)(Math.Pow(Math.Abs(faceX / stickCurveFactor), 3.5) * Math.Sign(faceX));

                        cameraMoveSensitivityFactor = speed;
                        float moveToFactor = speed;
                        // Pressing the left stick raises the movement scale from 0.3 to 0.7 of
                        // speed.
                        if (game.gamePadState1.Buttons.LeftStick == ButtonState.Pressed)
                        {
                            cameraMoveSensitivityFactor *= 0.7f;
                        }
                        else
                        {
                            cameraMoveSensitivityFactor *= 0.3f;
                        }

                        moveToX *= cameraMoveSensitivityFactor;
                        // Y is negated so stick up and mouse up move the cursor the same way,
                        // since mouse Y grows downward.
                        moveToY *= -cameraMoveSensitivityFactor;

                        // Pressing the right stick likewise raises its own contribution from 0.3
                        // to 0.7.
                        if (game.gamePadState1.Buttons.RightStick == ButtonState.Pressed)
                        {
                            moveToFactor *= 0.7f;
                        }
                        else
                        {
                            moveToFactor *= 0.3f;
                        }
                        faceX *= moveToFactor;

                        moveToX += faceX;
                    }

                    // Each axis is scaled by 0.02, so a 10-pixel mouse move shifts the cursor 0.2
                    // units. The axes are chosen by orientation, then rotated into world space by
                    // the camera side.
                    if (moveToX != 0f || moveToY != 0f)
                    {
                        toMove = new Vector3(0, 0, 0);
                        Matrix rotMatrix = Matrix.Identity;
                        switch (cameraCurrentSide)
                        {
                            case GDCameraSide.Left:
                                rotMatrix = LeftRotationMatrix;
                                break;
                            case GDCameraSide.Right:
                                rotMatrix = RightRotationMatrix;
                                break;
                            case GDCameraSide.Back:
                                rotMatrix = BackRotationMatrix;
                                break;
                        }

                        switch (cursorOrientation)
                        {
                            case GDDirection.Front:
                            case GDDirection.Back:
                                if (alternatePlane)
                                {
                                    toMove = new Vector3(moveToX * 0.02f, 0, moveToY * 0.02f);
                                }
                                else
                                {
                                    toMove = new Vector3(moveToX * 0.02f, -moveToY * 0.02f, 0);
                                }
                                break;
                            case GDDirection.Left:
                            case GDDirection.Right:
                                if (alternatePlane)
                                {
                                    toMove = new Vector3(moveToX * 0.02f, -moveToY * 0.02f, 0);
                                }
                                else
                                {
                                    toMove = new Vector3(0, -moveToY * 0.02f, moveToX * 0.02f);
                                }
                                break;
                            case GDDirection.Up:
                            case GDDirection.Down:
                                if (alternatePlane)
                                {
                                    toMove = new Vector3(moveToX * 0.02f, moveToY * 0.02f, 0);
                                }
                                else
                                {
                                    toMove = new Vector3(moveToX * 0.02f, 0, moveToY * 0.02f);
                                }
                                break;

                        }
                        toMove = Vector3.Transform(toMove, rotMatrix);

                        // Assigned through CursorPosition; bounds are checked once at the end of
                        // input handling.
                        Vector3 newPos = game.cursor.model.Position + toMove;
                        game.CursorPosition = newPos;
                        cursorPosChanged = true;

                    }
                    
                    float moveFactor = 0f;
                    // The mouse wheel delta since the last frame takes precedence; the right
                    // stick's Y is used only when the wheel has not changed.
                    if (game.lastScrollWheelValue != game.mouseState.ScrollWheelValue)
                    {
                        // Mouse
                        moveFactor = game.mouseState.ScrollWheelValue - game.lastScrollWheelValue;
                    }
                    else if (game.gamePadState1.ThumbSticks.Right.Y != 0f)
                    {
                        // Gamepad
                        moveFactor = game.gamePadState1.ThumbSticks.Right.Y;

                        // Stick response curve to allow bigger acceleration
                        moveFactor = (float)(Math.Pow(Math.Abs(moveFactor / stickCurveFactor), 3.5) * Math.Sign(moveFactor));
                        cameraMoveSensitivityFactor = speed;

                        if (game.gamePadState1.Buttons.RightStick == ButtonState.Pressed)
                        {
                            cameraMoveSensitivityFactor *= 0.7f;
                        }
                        else
                        {
                            cameraMoveSensitivityFactor *= 0.3f;
                        }
                        // Negated so that pushing the stick up matches scrolling the wheel
                        // forward.
                        moveFactor *= -cameraMoveSensitivityFactor; 
                    }

                    // Zoom in or out with respect to the cursor
                    if (moveFactor != 0f)
                    {
                        Matrix rotMatrix = Matrix.Identity;
                        switch (cameraCurrentSide)
                        {
                            case GDCameraSide.Left:
                                rotMatrix = LeftRotationMatrix;
                                break;
                            case GDCameraSide.Right:
                                rotMatrix = RightRotationMatrix;
                                break;
                            case GDCameraSide.Back:
                                rotMatrix = BackRotationMatrix;
                                break;
                        }

                        toMove = new Vector3(0, 0, 0);
                        // Zoom moves the cursor along its orientation axis by 0.01 per unit, so a
                        // wheel delta of 120 moves it 1.2 units.
                        switch (cursorOrientation)
                        {
                            case GDDirection.Front:
                                toMove = new Vector3(0, 0, -moveFactor * 0.01f);
                                break;
                            case GDDirection.Back:
                                toMove = new Vector3(0, 0, moveFactor * 0.01f);
                                break;
                            case GDDirection.Left:
                                toMove = new Vector3(-moveFactor * 0.01f, 0, 0);
                                break;
                            case GDDirection.Right:
                                toMove = new Vector3(moveFactor * 0.01f, 0, 0);
                                break;
                            case GDDirection.Up:
                                toMove = new Vector3(0, moveFactor * 0.01f, 0);
                                break;
                            case GDDirection.Down:
                                toMove = new Vector3(0, -moveFactor * 0.01f, 0);
                                break;
                        }
                        toMove = Vector3.Transform(toMove, rotMatrix);

                        Vector3 newPos = game.cursor.model.Position + toMove;
                        game.CursorPosition = newPos;
                        cursorPosChanged = true;
                    }
                }

                // Bounds are checked once, after any move or zoom, rather than per change.
                if (cursorPosChanged)
                {
                    game.CheckCursorBounds();
                }
            }

            // Don't turn this into else of the above Playing, and don't change the order
            if (game.GameState == GameState.Playing)
            {
                // GameState is read again here, so a strafe begun above (now Morphing) skips
                // following on that same frame.
                CameraFollows();

                // Plays "move" only when the cooldown has passed and the bead's integer cell
                // differs from the last one. A bead X of 10000 is excluded.
                if (SECore.stopwatch.ElapsedMilliseconds - moveSoundLast > moveSoundCooldown &&
                    game.bead.model.Position.X != 10000f &&
                    new GDVector3Int(game.bead.model.Position) != moveLastBead)
                {
                    moveSoundLast = SECore.stopwatch.ElapsedMilliseconds;
                    moveLastBead = new GDVector3Int(game.bead.model.Position);
                    game.audioManager.Play("move");
                }
                else if (game.bead.model.Position.X == 10000f &&
                         moveLastBead.X != 10000)
                {
                    // While the bead sits at X 10000, the last cell is set to all 10000 once, so
                    // the bead's next real cell counts as different.
                    moveLastBead = new GDVector3Int(10000, 10000, 10000);
                }
            }
            else
            {
                // Outside Playing the fade zone rides exactly on the camera.
                cameraFadeZone.model.Position = camera.Position;
            }

            // Stored every call, even while not Playing, so wheel turns made during an orbit are
            // not applied as a zoom afterward.
            game.lastScrollWheelValue = game.mouseState.ScrollWheelValue;
        }

        /// <summary>
        /// Places the cursor fade zone 8 units back along the view direction from the cursor. It
        /// then moves the camera and its target by Speed times their gaps, offsets the camera fade
        /// zone from the camera along the side's axis, and finally calls game.UpdateSight.
        /// </summary>
        protected virtual void CameraFollows()
        {
            Vector3 look = camera.Look;
            look.Normalize();
            game.cursorFadeZone.model.Position = game.cursor.model.Position - look * 8;

            CalculateTargetPosition();
            camera.Position += diffToDesired * Speed;
            camera.Target += faceDiff * Speed;

            switch (cameraCurrentSide)
            {
                case GDCameraSide.Front:
                    cameraFadeZone.model.Position = camera.Position + 
                                                    new Vector3(0, 0, - cameraFadeZoneOffset);
                    break;
                case GDCameraSide.Back:
                    cameraFadeZone.model.Position = camera.Position +
                                                    new Vector3(0, 0, cameraFadeZoneOffset);
                    break;
                case GDCameraSide.Left:
                    cameraFadeZone.model.Position = camera.Position +
                                                    new Vector3(-cameraFadeZoneOffset, 0, 0);
                    break;
                case GDCameraSide.Right:
                    cameraFadeZone.model.Position = camera.Position +
                                                    new Vector3(cameraFadeZoneOffset, 0, 0);
                    break;
            }

            game.UpdateSight();
        }
        /// <summary>
        /// Only "Done" from the sender named CameraOrbitTweener ends the orbit; "Done" from any
        /// other sender, such as the face tweener, changes nothing here. Offsets are recomputed
        /// because the side changed during the turn.
        /// </summary>
        public override void MessageReceived(SEMessage message)
        {
            switch (message.name)
            {
                case "Done":
                    switch (message.from.Name)
                    {
                        case "CameraOrbitTweener":
                            CalculateOffsets();
                            game.GameState = GameState.Playing;
                            game.ShowCursor();
                            break;
                    }
                    break;
            }
        }
    }
}
