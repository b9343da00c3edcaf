/*
 * Moves a point along a circular arc about center, beginning at start. Setup must run after Start,
 * End and Center are set: it makes U the unit direction to start, N the unit normal of the
 * start/end plane and V = N × U, takes the radius from start's distance, and derives the sweep
 * unless EndAngle was set. Value then returns center + radius·(cos θ·U + sin θ·V) with θ =
 * progress·endAngle.
 */
using System;
using Microsoft.Xna.Framework;
namespace SimpleEngine
{
	public class SEFunctionCircleVector3 : SEFunctionVector3
	{
		protected static Vector3 defaultCenter = new Vector3(0f,0f,0f);
		protected static Vector3 defaultCircleStart = new Vector3(-1f,-1f,-1f);
		
		protected Vector3 center;
		protected Vector3 N;
		protected Vector3 U;
		protected Vector3 V;
		protected float endAngle;
		protected bool endAngleDefined = false;
		protected float radius = 1f;
		
		protected Vector3 curPosition;
		
		public SEFunctionCircleVector3 ()
		{
			center = defaultCenter;
			start = defaultCircleStart;
		}
		
		public Vector3 Center
		{
			get { return center; }
			set { center = value; }
		}
		public float EndAngle
		{
			get { return endAngle; }
			set { endAngleDefined = true; endAngle = value; }
		}
		
		public override void Setup ()
		{
			U = start - center;
			
			radius = (float)Math.Sqrt(U.X*U.X + U.Y*U.Y + U.Z*U.Z);
			
			Vector3 endPosition = end - center;
			float eMag = (float)Math.Sqrt(endPosition.X*endPosition.X + 
				endPosition.Y*endPosition.Y + endPosition.Z*endPosition.Z);
			
			N = Vector3.Cross(U,endPosition);
			
			// A zero cross product means start and end lie on one line through center, so no plane
			// is defined; the Y axis is taken as the normal and the default sweep becomes a
			// quarter turn.
			if(N.X == 0f && N.Y == 0f && N.Z == 0f)
			{
				// Choose any normal (0,1,0)
				N.Y = 1f;
				
				// U is normalized so that only Value applies the radius.
				U.Normalize();
				V = Vector3.Cross(N,U); 
				
				if (!endAngleDefined)
					endAngle = 1.5707964f; // 90 degrees
			}
			else
			{
				U.Normalize();
				N.Normalize();
				
				V = Vector3.Cross(N,U); 
				
				Vector3 difference = end - start;
				float diffM = (float)Math.Sqrt(difference.X*difference.X + difference.Y*difference.Y + difference.Z*difference.Z) / 2f;
				
				Vector3 avg = (end + start) * 0.5f;
				Vector3 newV = avg - center;
				float newM = (float)Math.Sqrt(newV.X*newV.X + newV.Y*newV.Y + newV.Z*newV.Z);
				
				// Half the chord over the midpoint's distance from center gives half the angle:
				// center at the origin, start (1,0,0) and end (0,1,0) yield 2·atan(1) = π/2.
				if (!endAngleDefined)
					endAngle = 2f * (float)Math.Atan(diffM/newM);
			}
		}
		public override Vector3 Value (float _percentDone) 
		{
			float theta = _percentDone * endAngle;
			curPosition = center + (float)(radius * Math.Cos(theta)) * U 
				+ (float)(radius * Math.Sin(theta)) * V;
			
			return curPosition;
		}
	}
}
