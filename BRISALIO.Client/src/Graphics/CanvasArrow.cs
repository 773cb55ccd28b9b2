/*
 * Computes the three corner points of an arrowhead: fixed base coordinates are stretched by size,
 * mirrored on each axis by the type flags, then shifted by offset.
 */
using System.Drawing;

namespace BRISALIO.Client.Graphics;

class CanvasArrow
{
	/// <summary>
	/// Flags combine: LEFT and ABOVE each mirror one axis, and OUTWARD picks the second point set;
	/// with no flags the points lie at positive x and y from offset.
	/// </summary>
	[Flags]
	public enum ARROW_TYPE
	{
		LEFT = 1,
		ABOVE = 2,
		OUTWARD = 4,
	}

	const float IN_A_X = 33f, IN_A_Y = 30f;
	const float IN_B_X = 26f, IN_B_Y = 26f;
	const float IN_C_X = 30f, IN_C_Y = 33f;

	const float OUT_A_X = 26f, OUT_A_Y = 29f;
	const float OUT_B_X = 39f, OUT_B_Y = 39f;
	const float OUT_C_X = 29f, OUT_C_Y = 26f;

	public CanvasArrow()
	{
	}

	public static PointF[] GetArrow(CanvasArrow.ARROW_TYPE type, float size, System.Drawing.PointF offset)
	{
		// Doubling means size 3 adds 6 to the stretched coordinates, so inward point A's x becomes
		// 39 before mirroring.
		size *= 2f;

		// The sign is -1 when the flag is set, so LEFT with size 0 and offset X 100 puts inward
		// point A at x 67 rather than 133.
		sbyte horAxis = (sbyte)(type.HasFlag(ARROW_TYPE.LEFT)  ? -1 : 1);
		sbyte verAxis = (sbyte)(type.HasFlag(ARROW_TYPE.ABOVE) ? -1 : 1);

		if (type.HasFlag(CanvasArrow.ARROW_TYPE.OUTWARD))
		{
			return new System.Drawing.PointF[]
			{
				new System.Drawing.PointF(horAxis * (OUT_A_X            ) + offset.X, verAxis * (OUT_A_Y + size) + offset.Y),
				new System.Drawing.PointF(horAxis * (OUT_B_X + size     ) + offset.X, verAxis * (OUT_B_Y + size) + offset.Y),
				new System.Drawing.PointF(horAxis * (OUT_C_X + size     ) + offset.X, verAxis * (OUT_C_Y       ) + offset.Y),
			};
		}
		else
		{
			return new System.Drawing.PointF[]
			{
				new System.Drawing.PointF(horAxis * (IN_A_X + size)     + offset.X, verAxis * (IN_A_Y       ) + offset.Y),
				new System.Drawing.PointF(horAxis * (IN_B_X - size)     + offset.X, verAxis * (IN_B_Y - size) + offset.Y),
				new System.Drawing.PointF(horAxis * (IN_C_X        )    + offset.X, verAxis * (IN_C_Y + size) + offset.Y),
			};
		}
	}
}
