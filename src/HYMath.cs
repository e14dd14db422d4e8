using UnityEngine;

public static class HYMath 
{
	public static float NormalizeAngleDegrees(float angle) 
	{
		// Floor keeps negatives in [0, 360): -30 becomes -30 - (-1 * 360) = 330.
		return angle - Mathf.Floor(angle / 360) * 360;
	}

	/// <summary>
	/// Both bounds are inclusive and may wrap: min 350, max 10 accepts 355 and 5.
	/// </summary>
	public static bool IsAngleWithinRange(float angle, float min, float max)
	{
		float normalizedAngle = NormalizeAngleDegrees(angle);
		float normalizedMin = NormalizeAngleDegrees(min);
		float normalizedMax = NormalizeAngleDegrees(max);

		// if the range goes from 350 to 10 degrees, it should mean the angles 
		// between 350 and 360 as well as the angles between 0 and 10. So we 
		// normalized the values so that we get something like 350 to 370.
		if(normalizedMax < normalizedMin)
		{
			if(normalizedAngle <= normalizedMax)
			{
				// Example: angle 5 becomes 365, inside 350..370.
				normalizedAngle += 360.0f;
			}
			normalizedMax += 360.0f;
		}

		return normalizedMin <= normalizedAngle && normalizedAngle <= normalizedMax;
	}
}
