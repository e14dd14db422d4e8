/*
 * Gizmo, drawn in edit mode as well, that outlines 4:3 and 16:9 frames of
 * FollowCamera.screenWidthRef width around this object and a horizontal line for the player
 * horizon.
 */
using System;
using UnityEngine;

namespace SynoRo
{
	[ExecuteInEditMode]
	public class AniHelper : MonoBehaviour
	{
		private const float ratio4_3 = 4.0f / 3.0f;
		private const float ratio16_9 = 16.0f / 9.0f;
		
		[Range(0.0f, 1.0f)]
		public float playerHorizon;

		public Color aspectRatio16_9;
		public Color aspectRatio4_3;
		public Color HorizonLine;

		void OnDrawGizmos()
		{
			float worldWidth = FollowCamera.screenWidthRef;
			float worldHeight = worldWidth / ratio4_3;
			
			DrawWireCubeWithColor(new Vector3(worldWidth, worldHeight, 1f), aspectRatio4_3);
			
			worldHeight = worldWidth / ratio16_9;
			
			DrawWireCubeWithColor(new Vector3(worldWidth, worldHeight, 1f), aspectRatio16_9);

			Gizmos.color = HorizonLine;
			// Uses the 16:9 height set just above; playerHorizon 0 puts the line at the frame's
			// bottom edge, 1 at its top, 0.5 at its centre.
			float horizonPosY = (worldHeight * playerHorizon) - (worldHeight / 2f);
			
			Gizmos.DrawLine(new Vector3(-(worldWidth/2f), horizonPosY, 0f), new Vector3((worldWidth/2f), horizonPosY, 0f));

		}

		void DrawWireCubeWithColor(Vector3 size, Color color)
		{
			Gizmos.color = color;
			Gizmos.DrawWireCube(transform.position, size);
		}
		
		
	}
}
