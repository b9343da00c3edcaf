/*
 * Moves a game camera around a grid in response to the mouse, and keeps a fade sphere and a grid
 * cursor placed relative to it. Each Process tick calls HandleCameraInput, which does one of two
 * things. A mouse button starts a quarter-turn orbit tween. Otherwise, mouse motion pans and the
 * scroll wheel zooms, both clamped to bounds, and the camera is then re-aimed. Start must run
 * before the first Process, since it computes the bounds and creates the tweener and fade zone
 * that input handling uses. While an orbit runs, GameState is Morphing, so input is skipped until
 * the orbit tweener's Done message or StopAllScripts sets Playing again.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;

using SimpleEngine;
using Microsoft.Xna.Framework;

namespace GameOfDeath
{
	/// <summary>
	/// Processable wrapper that owns an SECamera; cameraCurrentSide selects which world axes
	/// panning, zooming, aiming and the fade offset use.
	/// </summary>
	public class GDCamera : SEProcessable
	{		
		/// <summary>
		/// Underlying camera whose Position, Look and Face are read and written by input handling,
		/// the cursor update and the tweeners.
		/// </summary>
		public SECamera camera;
		
		protected GDGame game;
		/// <summary>
		/// Current side; the constructor starts it at Back, and each orbit rotates it one step
		/// clockwise or counter-clockwise.
		/// </summary>
		public GDCameraSide cameraCurrentSide;
		
		// tweener
		protected GDOrbitCameraTweener cameraTweener;
		/// <summary>
		/// Keeps BuildCameraTweener to a single call, so repeated Start calls reuse the same
		/// tweener objects and listener registration.
		/// </summary>
		protected bool cameraTweenerInitilized;
		
		// camera fade zone
		public GDEntity cameraFadeZone;
		
		// clock
		protected Int64 lastTime;
		
		#region cursor orientation
		protected GDDirection cursorOrientation = GDDirection.Front;
		#endregion
		#region camera bounds
		/// <summary>
		/// Closest and farthest allowed distance from worldCenter along the viewing axis, enforced
		/// only by the scroll-wheel zoom.
		/// </summary>
		public float cameraClosestPosition = 5f;
		public float cameraFarthestPosition = 50f;
		/// <summary>
		/// Vertical and lateral pan limits around worldCenter; Start overwrites all three from the
		/// view bounds.
		/// </summary>
		public float cameraHighestPosition = 45f;
		public float cameraWidestPositionFront = 25f;
		public float cameraWidestPositionSide = 25f;
		#endregion
		/// <summary>
		/// Divisor for aim height: the target sits this many times closer to center height than the
		/// camera, e.g. camera 30 above center with 6 gives a target 5 above, so the camera looks
		/// slightly down.
		/// </summary>
		public float cameraTiltFactor = 6;
		public Vector3 cameraCenterShift = new Vector3(0f, 0f, 0f);
		/// <summary>
		/// Distance the fade zone is pushed from the camera toward the grid along the viewing axis
		/// of the current side.
		/// </summary>
		public int cameraFadeZoneOffset = 5;
		
		#region camera initialize
		/// <summary>
		/// Only creates the camera and sets the starting side; bounds, tweener and fade zone are
		/// deferred to Start because they need the game's reactor view.
		/// </summary>
		public GDCamera(GDGame _game, int width, int height)
		{
			game = _game;
			name = "GDCamera_" + SECore.ObjectCounter;
			camera = new SECamera(width, height);
			
			// must assign value or will have null reference exception
			cameraCurrentSide= GDCameraSide.Back;
		}
		
		/// <summary>
		/// Creates the alpha ball entity in the reactor's view with alpha writes off and the And
		/// render operation, then shows it; HandleCameraInput repositions it every tick.
		/// </summary>
		protected virtual void InitializeCameraFadeZone()
		{
			// alpha zone
			GDBrushModel model = GDUtils.GetAlphaBallModel(
				24,
				2f
			);
			cameraFadeZone = new GDEntity(
				game,
				model,
				game.gameReactor.view
			);
			cameraFadeZone.view.ShouldWriteAlpha = false;
			cameraFadeZone.view.RenderOperation = GDRenderOperation.And;
			cameraFadeZone.Show();
		}
		#endregion
		#region cursor orientation
		public virtual GDDirection CursorOrientation
		{
			get {
				return cursorOrientation;
			}
			set {
				cursorOrientation  = value;
			}
		}
		#endregion
		
		#region process
		
		public override void Start(Int64 now)
		{
			base.Start(now);
			lastTime = now;
			

			// Each bound is half the view's extent on that axis plus a margin, e.g. Y bounds 0 and
			// 40 give cameraHighestPosition 20 + 25 = 45.
			Vector3[] viewBounds = game.gameReactor.view.GetBounds();
			cameraHighestPosition = System.Math.Abs(viewBounds[1].Y - viewBounds[0].Y) / 2 + 25f;
			cameraWidestPositionFront = System.Math.Abs(viewBounds[1].X - viewBounds[0].X) / 2 + 5f;
			cameraWidestPositionSide = System.Math.Abs(viewBounds[1].Z - viewBounds[0].Z) / 2 + 5f;
			
			if (!cameraTweenerInitilized)
			{
				cameraTweener = BuildCameraTweener();
				cameraTweenerInitilized = true;
			}
			
			// The fade zone is created only once, so it survives repeated Start calls.
			if (cameraFadeZone == null)
			{
				InitializeCameraFadeZone();
			}
		}
		
		/// <summary>
		/// Returns true only once terminated; otherwise it handles input and returns false, timing
		/// with the shared stopwatch rather than the passed-in now.
		/// </summary>
		public override bool Process(Int64 now)
		{
			if (terminated)
			{
				return true;
			}
			
			Int64 nowSw = SECore.stopwatch.ElapsedMilliseconds;

			HandleCameraInput(nowSw);
			
			lastTime = nowSw;
			
			return false;
		}
		#endregion
		
		#region core method
		
		public virtual void MoveToTargetPosition()
		{		
			
		}
		
		/// <summary>
		/// Updates the cursor position in front of the camera.
		/// </summary>
		public virtual void UpdateCursor()
		{
			// Distance, in grid units, that the cursor is placed ahead of the camera along its
			// dominant look axis.
			float lookAtTarget = 2 * 23;
			
			Vector3 lookVector = camera.Look;
			lookVector.Normalize();
			Vector3 position = camera.Position;
							
			Vector3 spacing = game.gameReactor.view.Spacing;
			Vector3[] viewBounds = game.gameReactor.view.GetBounds();
			
			GDVector3Int gridStart = game.gameReactor.model.StartPosition;
			Vector3 start = new Vector3(
				gridStart.X,
				gridStart.Y,
				gridStart.Z
			);
			
			Vector3 targetShiftVector = new Vector3(0, 0, 0);
			
			// Exactly one of the three branches runs: X wins ties with Y and Z, Y wins ties with
			// Z, and Z only when strictly largest. E.g. look (0.2, -0.3, -0.93) takes the Z
			// branch, giving shift Z -46 and Y -12.
			if (
				System.Math.Abs(lookVector.X) >= System.Math.Abs(lookVector.Y)
				&& System.Math.Abs(lookVector.X) >= System.Math.Abs(lookVector.Z)
			)
			{
				if (lookVector.X > 0)
				{
					targetShiftVector.X = lookAtTarget;
				}
				else
				{
					targetShiftVector.X = -lookAtTarget;
				}
				
				// For horizontal dominant axes the cursor also rises or drops with the look's Y
				// component, scaled by 40.
				targetShiftVector.Y = lookVector.Y * 40;
			}
			
			if (
				System.Math.Abs(lookVector.Y) > System.Math.Abs(lookVector.X)
				&& System.Math.Abs(lookVector.Y) >= System.Math.Abs(lookVector.Z)
			)
			{
				if (lookVector.Y > 0)
				{
					targetShiftVector.Y = lookAtTarget;
				}
				else
				{
					targetShiftVector.Y = -lookAtTarget;
				}
			}
			
			if (
				System.Math.Abs(lookVector.Z) > System.Math.Abs(lookVector.X)
				&& System.Math.Abs(lookVector.Z) > System.Math.Abs(lookVector.Y)
			)
			{
				if (lookVector.Z > 0)
				{
					targetShiftVector.Z = lookAtTarget;
				}
				else
				{
					targetShiftVector.Z = -lookAtTarget;
				}
				
				targetShiftVector.Y = lookVector.Y * 40;
			}
			
			// Converts world position to grid coordinates by subtracting the view's lower bound,
			// dividing by spacing and adding the model's start position, e.g. X 10 with bound 0,
			// spacing 2 and start 0 gives 5.
			Vector3 gridPosition = new Vector3(
				(position.X - viewBounds[0].X) / spacing.X,
				(position.Y - viewBounds[0].Y) / spacing.Y,
				(position.Z - viewBounds[0].Z) / spacing.Z
			) + start;
			Vector3 cursorPosition = new Vector3(
				gridPosition.X + targetShiftVector.X,
				gridPosition.Y + targetShiftVector.Y,
				gridPosition.Z + targetShiftVector.Z
			);
			
			game.CursorPosition = cursorPosition;
			// Cursor fade sphere sits 8 units back from the cursor toward the camera along the
			// look direction.
			game.cursorFadeZone.model.Position = cursorPosition - lookVector * 8f;
		}
		
		public virtual void HandleCameraInput(Int64 now)
		{
			// Pan, zoom and orbit input are handled only while Playing, so nothing here can start
			// a second orbit during Morphing.
			if (game.GameState == GameState.Playing)
			{
				#region orbit camera
				if (
					game.mouseState.LeftButton == ButtonState.Pressed
					|| game.mouseState.RightButton == ButtonState.Pressed
				)
				{
					// When both buttons are held, the right button wins.
					bool rightButton = false;
					if (game.mouseState.RightButton == ButtonState.Pressed)
					{
						rightButton = true;
					}
					
					Vector3 cameraPosition = camera.Position;
					
					Vector3 cameraLookAtTarget = new Vector3(0, 0, 0);
					
					// Half the brush extents are used as the grid center in X and Z and as the
					// centre height in Y.
					float cameraLengthX = game.gameReactor.model.BrushData.lengthX / 2;
					float cameraLengthY = game.gameReactor.model.BrushData.lengthY / 2;
					float cameraLengthZ = game.gameReactor.model.BrushData.lengthZ / 2;
					
					if (rightButton)
					{
						game.cursor.model.RotateLeftAligned();	// it's roate around y axis
						
						// Rotates the camera position a quarter turn about (cameraLengthX,
						// cameraLengthZ) in the XZ plane, e.g. center (10,10) and camera (10, y,
						// -20) give (-20, y, 10); the side update below follows the same
						// direction.
						cameraLookAtTarget = new Vector3(cameraPosition.Z - cameraLengthZ + cameraLengthX, cameraPosition.Y, -(cameraPosition.X - cameraLengthX) + cameraLengthZ);
						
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
						game.cursor.model.RotateRightAligned();
						
						// Opposite quarter turn: x = centerX - dz and z = centerZ + dx, where dx
						// and dz are the camera's offsets from the center.
						cameraLookAtTarget = new Vector3(-(cameraPosition.Z - cameraLengthZ) + cameraLengthX, cameraPosition.Y, cameraPosition.X - cameraLengthX + cameraLengthZ);
						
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
					
					
					// The end face is a point on the far bounding plane of the new side, tilted
					// like the panning aim, so the view direction after the orbit matches what
					// panning would produce.
					Vector3 cameraPreviousFace = camera.Face;
					Vector3 cameraEndFace = new Vector3(0, 0, 0);
					
					Vector3[] viewBounds = game.gameReactor.view.GetBounds();
					
					switch (cameraCurrentSide)
					{
						case GDCameraSide.Front:
							cameraEndFace = new Vector3(cameraLookAtTarget.X, cameraLengthY + (camera.Position.Y - cameraLengthY) / cameraTiltFactor, viewBounds[0].Z);
							break;
						case GDCameraSide.Back:
							cameraEndFace = new Vector3(cameraLookAtTarget.X, cameraLengthY + (camera.Position.Y - cameraLengthY) / cameraTiltFactor, viewBounds[1].Z);
							break;
						case GDCameraSide.Right:
							cameraEndFace = new Vector3(viewBounds[1].X, cameraLengthY + (camera.Position.Y - cameraLengthY) / cameraTiltFactor, cameraLookAtTarget.Z);
							break;
						case GDCameraSide.Left:
							cameraEndFace = new Vector3(viewBounds[0].X, cameraLengthY + (camera.Position.Y - cameraLengthY) / cameraTiltFactor, cameraLookAtTarget.Z);
							break;
					}
					
					// The circle centre is raised to the camera's current height so the orbit
					// stays level.
					Vector3 circleCenter = new Vector3(cameraLengthX, cameraPosition.Y, cameraLengthZ);
					
					cameraTweener.circlePath.Center = circleCenter;
					cameraTweener.circlePath.Start = cameraPosition;
					cameraTweener.circlePath.End = cameraLookAtTarget;
					cameraTweener.cameraFaceTweener.Path.Start = cameraPreviousFace;
					cameraTweener.cameraFaceTweener.Path.End = cameraEndFace;
					
					// Set before the tweeners are added; only the orbit tweener's Done message in
					// MessageReceived, or StopAllScripts, sets Playing again.
					game.GameState = GameState.Morphing;  // correctly and trully stop inputs
					
					game.processHost.Add(cameraTweener.cameraOrbitTweener, now);
					game.processHost.Add(cameraTweener.cameraFaceTweener, now);
				#endregion
				}
				else
				{
					#region mouse moving
					// Panning only runs when the mouse has left the viewport center; the cursor is
					// snapped back each time, so movement is measured per tick as pixels from
					// center.
					if (
						game.viewportCenter.X != game.mouseState.X
						|| game.viewportCenter.Y != game.mouseState.Y
					)
					{
						// recenter mouse. if not, probably to much pixel movement that can't introduce smooth moves
						Mouse.SetPosition(
							game.viewportCenter.X,
							game.viewportCenter.Y
						);
						
						// At 0.1 world units per pixel, mapped so horizontal mouse motion moves
						// along the side's screen-right axis; e.g. 20 pixels right on Front moves
						// X by +2.
						int offsetX = game.mouseState.X - game.viewportCenter.X;
						int offsetY = game.mouseState.Y - game.viewportCenter.Y;
						
						Vector3 cameraMovingOffset = new Vector3(0, 0, 0);
						switch (cameraCurrentSide)
						{
							case GDCameraSide.Front:
								cameraMovingOffset = new Vector3(offsetX * 0.1f, -offsetY * 0.1f, 0);
								break;
							case GDCameraSide.Right:
								cameraMovingOffset = new Vector3(0, -offsetY * 0.1f, offsetX * 0.1f);
								break;
							case GDCameraSide.Back:
								cameraMovingOffset = new Vector3(-offsetX * 0.1f, -offsetY * 0.1f, 0);
								break;
							case GDCameraSide.Left:
								cameraMovingOffset = new Vector3(0, -offsetY * 0.1f, -offsetX * 0.1f);
								break;
						}
						Vector3 tmpPosition = camera.Position + cameraMovingOffset;
						
						// Clamps height to within cameraHighestPosition of worldCenter.Y on either
						// side.
						if (System.Math.Abs(tmpPosition.Y - game.worldCenter.Y) > cameraHighestPosition)
						{
							if (tmpPosition.Y > game.worldCenter.Y)
							{
								tmpPosition.Y = game.worldCenter.Y + cameraHighestPosition;
							}
							else
							{
								tmpPosition.Y = game.worldCenter.Y - cameraHighestPosition;
							}
						}
						
						// camera side restrictions
						switch (cameraCurrentSide)
						{
							case GDCameraSide.Front:
							case GDCameraSide.Back:
								if (System.Math.Abs(tmpPosition.X - game.worldCenter.X) > cameraWidestPositionFront)
								{
									if (tmpPosition.X > game.worldCenter.X)
									{
										tmpPosition.X = game.worldCenter.X + cameraWidestPositionFront;
									}
									else
									{
										tmpPosition.X = game.worldCenter.X - cameraWidestPositionFront;
									}
								}
								break;
							case GDCameraSide.Right:
							case GDCameraSide.Left:
								if (System.Math.Abs(tmpPosition.Z - game.worldCenter.Z) > cameraWidestPositionSide)
								{
									if (tmpPosition.Z > game.worldCenter.Z)
									{
										tmpPosition.Z = game.worldCenter.Z + cameraWidestPositionSide;
									}
									else
									{
										tmpPosition.Z = game.worldCenter.Z - cameraWidestPositionSide;
									}
								}
								break;
						}
						
						camera.Position = tmpPosition;
						
					}
					#endregion
				
					#region scroll wheel
					if (game.lastScrollWheelValue != game.mouseState.ScrollWheelValue)
					{
						// Wheel delta is scaled by 0.01, e.g. a delta of 120 moves 1.2 units along
						// the side's viewing axis.
						float scrollWheelOffset = game.mouseState.ScrollWheelValue - game.lastScrollWheelValue;
						Vector3 cameraMovingOffset = new Vector3(0, 0, 0);
						switch (cameraCurrentSide)
						{
							case GDCameraSide.Front:
								cameraMovingOffset = new Vector3(0, 0, scrollWheelOffset * 0.01f);
								break;
							case GDCameraSide.Right:
								cameraMovingOffset = new Vector3(-scrollWheelOffset * 0.01f, 0, 0);
								break;
							case GDCameraSide.Back:
								cameraMovingOffset = new Vector3(0, 0, -scrollWheelOffset * 0.01f);
								break;
							case GDCameraSide.Left:
								cameraMovingOffset = new Vector3(scrollWheelOffset * 0.01f, 0, 0);
								break;
						}
						Vector3 tmpPosition = camera.Position + cameraMovingOffset;
						
						// bounds has been set, set additional bound (Z axis to closest and farthest
						float distance = 0;
						// Distance is measured from the camera toward worldCenter on the side's
						// axis and clamped into [cameraClosestPosition, cameraFarthestPosition];
						// e.g. Back with center Z 0 and new Z -3 gives distance 3, so Z becomes
						// -5.
						switch (cameraCurrentSide)
						{
							case GDCameraSide.Back:
								distance = game.worldCenter.Z - tmpPosition.Z;
								if (distance < cameraClosestPosition)
								{
									tmpPosition.Z = game.worldCenter.Z - cameraClosestPosition;
								}
								if (distance > cameraFarthestPosition)
								{
									tmpPosition.Z = game.worldCenter.Z - cameraFarthestPosition;
								}
								break;
							case GDCameraSide.Front:
								distance = tmpPosition.Z - game.worldCenter.Z;
								if (distance < cameraClosestPosition)
								{
									tmpPosition.Z = game.worldCenter.Z + cameraClosestPosition;
								}
								if (distance > cameraFarthestPosition)
								{
									tmpPosition.Z = game.worldCenter.Z + cameraFarthestPosition;
								}
								break;
							case GDCameraSide.Right:
								distance = game.worldCenter.X - tmpPosition.X;
								if (distance < cameraClosestPosition)
								{
									tmpPosition.X = game.worldCenter.X - cameraClosestPosition;
								}
								if (distance > cameraFarthestPosition)
								{
									tmpPosition.X = game.worldCenter.X - cameraFarthestPosition;
								}
								break;
							case GDCameraSide.Left:
								distance = tmpPosition.X - game.worldCenter.X;
								if (distance < cameraClosestPosition)
								{
									tmpPosition.X = game.worldCenter.X + cameraClosestPosition;
								}
								if (distance > cameraFarthestPosition)
								{
									tmpPosition.X = game.worldCenter.X + cameraFarthestPosition;
								}
								break;
						}
						
						camera.Position = tmpPosition;
					}		
					
					// The camera is re-aimed every Playing tick, even without movement, at the far
					// grid bound straight ahead, with height tilted by cameraTiltFactor.
					Vector3[] gridBounds = game.gameReactor.view.GetBounds();
					switch (cameraCurrentSide)
					{
						case GDCameraSide.Front:
							camera.SetTarget(new Vector3(camera.Position.X, game.worldCenter.Y + (camera.Position.Y - game.worldCenter.Y) / cameraTiltFactor, gridBounds[0].Z));
							break;
						case GDCameraSide.Right:
							camera.SetTarget(new Vector3(gridBounds[1].X, game.worldCenter.Y + (camera.Position.Y - game.worldCenter.Y) / cameraTiltFactor, camera.Position.Z));
							break;
						case GDCameraSide.Back:
							camera.SetTarget(new Vector3(camera.Position.X, game.worldCenter.Y + (camera.Position.Y - game.worldCenter.Y) / cameraTiltFactor, gridBounds[1].Z));
							break;
						case GDCameraSide.Left:
							camera.SetTarget(new Vector3(gridBounds[0].X, game.worldCenter.Y + (camera.Position.Y - game.worldCenter.Y) / cameraTiltFactor, camera.Position.Z));
							break;
					}
					#endregion
				}
				
				#region cursor fade zone
				// Places the fade zone cameraFadeZoneOffset units in front of the camera, in the
				// direction the current side faces.
				switch (cameraCurrentSide)
				{
					case GDCameraSide.Front:
						cameraFadeZone.model.Position = camera.Position
							+ new Vector3(0, 0, -cameraFadeZoneOffset);
						break;
					case GDCameraSide.Back:
						cameraFadeZone.model.Position = camera.Position
							+ new Vector3(0, 0, cameraFadeZoneOffset);
						break;
					case GDCameraSide.Left:
						cameraFadeZone.model.Position = camera.Position
							+ new Vector3(-cameraFadeZoneOffset, 0, 0);
						break;
					case GDCameraSide.Right:
						cameraFadeZone.model.Position = camera.Position
							+ new Vector3(cameraFadeZoneOffset, 0, 0);
						break;
				}
				#endregion
			}
			else
			{
				// reset cursor fade zone
				cameraFadeZone.model.Position = camera.Position;
			}
			
			// Stored every call, including outside Playing, so scrolling during an orbit is
			// discarded rather than applied afterwards.
			game.lastScrollWheelValue = game.mouseState.ScrollWheelValue;
			
			// The cursor follows the camera on every call, including during an orbit.
			UpdateCursor();
		}
		#endregion
		
		#region update state
		/// <summary>
		/// Outside Playing, keeps the fade zone on the camera and refreshes the game's sight.
		/// </summary>
		public virtual void ExtraUpdate()
		{
			if (game.GameState != GameState.Playing)
			{
				cameraFadeZone.model.Position = camera.Position;
				game.UpdateSight();
			}
		}
		#endregion
		
		#region tweener callback
		
		/// <summary>
		/// Only a Done from the tweener named "CameraOrbitTweener" ends Morphing; the face tweener
		/// has the same 500 ms duration and sends nothing handled here.
		/// </summary>
		public override void MessageReceived(SEMessage message)
		{
			base.MessageReceived(message);
			switch (message.name)
			{
				case "Done":
					switch (message.from.Name)
					{
						case "CameraOrbitTweener":
							game.GameState = GameState.Playing;
							break;
						default:
							break;
					}
					break;
				default:
					break;
			}
		}
		#endregion
		
		#region tweener
		/// <summary>
		/// Builds the orbit position tweener along circlePath and a face tweener on the same
		/// camera; HandleCameraInput fills in their start, end and centre before each orbit.
		/// </summary>
		public virtual GDOrbitCameraTweener BuildCameraTweener()
		{
			GDOrbitCameraTweener cameraTweener = new GDOrbitCameraTweener();
			
			// main path
			cameraTweener.cameraOrbitTweener = new SETweenerPosition(camera);
			cameraTweener.cameraOrbitTweener.Duration = 500;
			
			// circle path...head will be pointed to center
			cameraTweener.circlePath = new SEFunctionCircleVector3();
			
			cameraTweener.circlePath.Center = game.gameReactor.model.BrushData.Center;
			
			// circle path for face tweener, the same thing, different object
			cameraTweener.circlePathForFace = new SEFunctionCircleVector3();
			cameraTweener.circlePathForFace.Center = game.gameReactor.model.BrushData.Center;  // not used
			
			cameraTweener.cameraOrbitTweener.Path = cameraTweener.circlePath;
			
			// camera face tweener
			cameraTweener.cameraFaceTweener = new SETweenerFace(camera);
			cameraTweener.cameraFaceTweener.Duration = 500;
			
			// This name is what MessageReceived matches, and registering this camera as listener
			// is what delivers the Done message.
			cameraTweener.cameraOrbitTweener.Name = "CameraOrbitTweener";
			cameraTweener.cameraOrbitTweener.Listeners.Add(this);
			
			return cameraTweener;
		}

		#endregion
		
		#region script
		/// <summary>
		/// If the face tweener is still in the process host, ends both tweeners and sets Playing
		/// again; otherwise does nothing.
		/// </summary>
		public virtual void StopAllScripts()
		{
			if (game.processHost.Processables.Contains(cameraTweener.cameraFaceTweener))
			{
				cameraTweener.cameraFaceTweener.End();
				cameraTweener.cameraOrbitTweener.End();
				
				game.GameState = GameState.Playing;
			}
		}
		#endregion
	}
}
