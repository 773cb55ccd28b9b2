/*
 * Merges consecutive segments into polylines: AddLine extends the pending run while the pen
 * matches and each segment starts where the last ended, and FlushTrain draws whatever run remains.
 */
using System.Diagnostics;
using System.Drawing;

using BRISALIO.Client.Localization;

namespace BRISALIO.Client.Graphics;

class LinesPainter
{
	public int LinesDrawn;
	private readonly List<PointF> Points = new();
	private Pen? LastPen;
	private PointF?	LastPoint;

	public void AddLine(System.Drawing.Graphics g, Pen pen, PointF from, PointF to)
	{
		// A new pen or a gap draws the pending run and starts a fresh one at from.
		if (LastPen != pen || LastPoint != from)
		{
			if (Points.Count != 0)
			{
				if (LastPen != null) {
					g.DrawLines(LastPen, Points.ToArray());
				}

				Points.Clear();
			}

			Points.Add(from);
			LastPen = pen;
			LastPoint = null;
		}

		// A segment with the same direction as the previous one moves the last point instead of
		// adding one, so LinesDrawn counts only direction changes.
		if
		(
			LastPoint != null &&
			Math.Atan2(Points[^2].Y - from.Y, Points[^2].X - from.X) == Math.Atan2(from.Y - to.Y, from.X - to.X)
		)
			Points [^1] = to;
		else
		{
			Points.Add(to);
			this.LinesDrawn++;
		}

		LastPoint = to;
	}

	public void FlushTrain(System.Drawing.Graphics g)
	{
		if (LastPen != null && Points.Count > 0)
		{
			Trace.Assert(Points.Count > 1, Strings.CannotDrawLineWithOnlyOnePoint);
			g.DrawLines(LastPen, Points.ToArray());
			LastPoint = null;
			Points.Clear();
		}
	}
}
