namespace App.Diagnostics
{
    using System.Collections.Generic;

    /// <summary>
    /// One line of a group that CostCalculator lays out: the field it shows, the group it belongs
    /// to and where it is placed.
    /// </summary>
    internal class LayoutLine
    {
        public LayoutLine()
        {
            this.Field = new LineField();
            this.Group = new LineGroup();
            this.Position = new LinePosition();
        }

        public LineField Field { get; set; }

        public LineGroup Group { get; set; }

        public LinePosition Position { get; set; }
    }

    /// <summary>
    /// The lines of one group.
    /// </summary>
    internal class LayoutGraph
    {
        public LayoutGraph()
        {
            this.Contexts = new List<LayoutLine>();
        }

        public List<LayoutLine> Contexts { get; private set; }
    }

    internal enum LineSpacingMode
    {
        Constant,
        Proportional,
        Squared
    }

    /// <summary>
    /// What a line shows and how it is spaced: its size, spacing and progression in each
    /// direction, its margins and whether it is fixed.
    /// </summary>
    internal class LineField
    {
        public LineField()
        {
            this.Margins = new LineMargin[4];
            for (int i = 0; i < this.Margins.Length; i++)
            {
                this.Margins[i] = new LineMargin();
            }
        }

        public string Name { get; set; }

        public bool IsFixed { get; set; }

        public bool IsFixedVertically { get; set; }

        public bool IsDynamic { get; set; }

        public double LineWidth { get; set; }

        public double ColumnWidth { get; set; }

        public double Height { get; set; }

        public double Size { get; set; }

        public double Spacing { get; set; }

        public double LineSpacing { get; set; }

        public LineSpacingMode Progression { get; set; }

        public LineSpacingMode LineProgression { get; set; }

        public LineMargin[] Margins { get; private set; }
    }

    internal class LineMargin
    {
        public double Horizontal { get; set; }

        public double Vertical { get; set; }
    }

    internal class LineGroup
    {
        public LineGroup()
        {
            this.Layout = new LineLayout();
        }

        public int Index { get; set; }

        public LineLayout Layout { get; set; }
    }

    internal class LineLayout
    {
        public ModeCode Mode { get; set; }
    }

    internal class LinePosition
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double XRemaining { get; set; }

        public double YRemaining { get; set; }
    }
}
