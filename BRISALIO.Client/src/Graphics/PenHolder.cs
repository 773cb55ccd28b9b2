/*
 * Keeps four pens that share one brush, one dash pattern and two widths, so callers pick a pen by
 * dashed and highlighted flags or by style, fill arrows sized from a pen's width, and switch the
 * brush across every pen in one call.
 */
using System.Drawing;

namespace BRISALIO.Client.Graphics {
    /// <summary>
    /// This class creates a pen for different stylings of drawing lines
    /// </summary>
    internal class PenHolder {    
        public Brush Brush { get; set; }

        private Pen BasicPen { get; init; }
        private Pen HighlightedPen { get; init; }
        private Pen DashedPen { get; init; }
        private Pen DashedHighlightedPen { get; init; }


        public PenHolder(Brush brush, float[] dashPattern, float width, float highlightedWidth) 
        {
            Brush = brush;
            BasicPen = new Pen(brush, width);
            HighlightedPen = new Pen(brush, highlightedWidth);
            DashedPen = new Pen(brush, width) { DashPattern = dashPattern };
            DashedHighlightedPen = new Pen(brush, highlightedWidth) { DashPattern = dashPattern };
        }

        public enum PenStyle {
            None = 0,
            Dashed = 1,
            Highlighted = 2,
            DashedHighlighted = 3
        }

        public Pen GetPen(bool isDashed = false, bool isHighlighted = false) 
        {
            // Dashed adds 1 and highlighted adds 2, so both flags set gives 3, which is
            // DashedHighlighted.
            PenStyle penStyle = (PenStyle)((isDashed ? 1 : 0) + (isHighlighted ? 2 : 0));
            return GetPen(penStyle);
        }


        public Pen GetPen(PenStyle penStyle)
        { 
            // None and any other value outside the named styles fall back to BasicPen.
            return penStyle switch
            {
                PenStyle.Dashed => DashedPen,
                PenStyle.Highlighted => HighlightedPen,
                PenStyle.DashedHighlighted => DashedHighlightedPen,
                _ => BasicPen,
            };
        }

        public void DrawArrow(System.Drawing.Graphics g, PointF offset, CanvasArrow.ARROW_TYPE type, bool isHighlighted = false) 
        {
            PenStyle style = isHighlighted ? PenStyle.Highlighted : PenStyle.None;
            // Only the width is taken, so a highlighted arrow is sized from the highlighted width;
            // it is filled with Brush and never dashed.
            float penWidth = GetPen(style).Width;
            g.FillPolygon(Brush, CanvasArrow.GetArrow(type, penWidth, offset));
        }

        public void SetBrush(Brush brush) {
            Brush = brush;
            // Each pen needs the new brush too, because they were built with the old one.
            BasicPen.Brush = brush;
            HighlightedPen.Brush = brush;
            DashedPen.Brush = brush;
            DashedHighlightedPen.Brush = brush;
        }
    }
}
