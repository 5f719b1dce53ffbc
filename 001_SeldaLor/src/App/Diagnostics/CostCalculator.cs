/*
 * Positions a group's layout lines by repeated passes, first horizontally and then vertically.
 * CalculateGroup builds one run of lines for each fixed context and hands it first to SolveCurrent
 * and then to SolveRevised. Each solver sizes every line from its spacing mode, then walks the run
 * front to back, placing each line from the previous one and a shrinking sum of sizes. The solvers
 * share state only through each line's Position, so a non-initialising call starts from the X or Y
 * values the previous call left. Each solver returns the last shift of a non-fixed line, and
 * CalculateGroup repeats it until that shift is no greater than 0.01.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Engine.Codec;
using App.Outline;

namespace App.Diagnostics
{
	internal class CostCalculator
	{
		public void CalculateGroup(BitAlignment aGroup)
		{
			// Each fixed context seeds one run, so if several fixed contexts share a group index,
			// that group's run is built and solved once per such context.
			var lFieldsWA = aGroup.Graph.Contexts.Where(y => y.Field.IsFixed).ToList();

			foreach (var lFieldWA in lFieldsWA)
			{
				List<LayoutLine> lSubLines = new List<LayoutLine>();
				
				// The scan keeps every context with the seed's group index. Once at least one is
				// collected, it also appends the contexts that follow while they are dynamic and
				// not fixed, and the first that fails ends the run. Because the seed comes from
				// Contexts itself, the run holds at least that line, and the solvers read
				// aLines[0].
				foreach (var lLine in aGroup.Graph.Contexts)
				{
					if (lLine.Group.Index == lFieldWA.Group.Index)
					{
						lSubLines.Add(lLine);
					}
					else if (lSubLines.Count >= 1)
					{
						if (lLine.Field.IsDynamic == false || lLine.Field.IsFixed)
						{
							break;
						}
						lSubLines.Add(lLine);
					}
				}

				// The initialising call resets every X to the line width. A result of exactly 0
				// skips refinement, and a line pushed below zero also returns 0.
				double lNetOffset = this.SolveCurrent(lSubLines, true);
				if (!lNetOffset.Equals(0))
				{
					do
					{
						// Later passes keep the X values the previous pass left. The loop ends
						// once the returned shift is 0.01 or less, and a negative shift also ends
						// it.
						lNetOffset = this.SolveCurrent(lSubLines, false);
					}
					while (lNetOffset > 0.01);
				}

				// The vertical solve runs on the same run only after the horizontal one has
				// settled, and it works on Y and Height instead of X and Width.
				lNetOffset = this.SolveRevised(lSubLines, true);

				if (!lNetOffset.Equals(0))
				{
					do
					{
						lNetOffset = this.SolveRevised(lSubLines, false);
					}
					while (lNetOffset > 0.01);
				}
			}
		}

		
		/// <summary>
		/// Recomputes Width, X and XRemaining for the run. It returns the last placed non-fixed
		/// line's X before this pass minus its X after, or 0 when a line lands below zero.
		/// </summary>
		public double SolveCurrent(List<LayoutLine> aLines, bool aInitialisation)
		{
			Boolean lStopCompute = false;
            double lPageWidth = aLines[0].Field.LineWidth;

            if (aInitialisation)
            {
                foreach (var lLine in aLines)
                {
                    lLine.Position.X = lPageWidth;
                }
            }

			double lLineWidth = 0;
			// Widths are computed back to front, each from the line's current X. Example: in
			// Constant mode, Size 2, Spacing 10 and X 100 give lLineWidth 24*2+10 = 58 and Width
			// 0.58.
			foreach (var lLine in aLines.AsEnumerable().Reverse())
			{
				if (lLine.Field.IsFixed)
				{
					lLine.Position.Width = lLine.Field.Size;
					continue;
				}
				
				// Because lLineWidth lives outside the loop, a line whose Progression matches none
				// of the three modes takes the value computed for the line after it, or 0.
				if (lLine.Field.Progression == LineSpacingMode.Constant)
				{
					lLineWidth = 24 * lLine.Field.Size + lLine.Field.Spacing;
				}
				else if (lLine.Field.Progression == LineSpacingMode.Proportional)
				{
					lLineWidth = 24 * lLine.Field.Size + (lLine.Field.Spacing * lLine.Position.X);
				}
				else if (lLine.Field.Progression == LineSpacingMode.Squared)
				{
					if (lLine.Field.Spacing != 0)
					{
						lLineWidth = 24 * lLine.Field.Size + (lLine.Position.X * lLine.Position.X / lLine.Field.Spacing);
					}
					else
					{
						lLineWidth = 24 * lLine.Field.Size;
					}
				}

				// Dividing by the current X ties each pass's widths to the placement the previous
				// pass left.
				lLine.Position.Width = lLineWidth / lLine.Position.X;
			}

			double lSumWidth = aLines.Sum(y => y.Position.Width);
			LayoutLine lPreviousLine = null;
			double lPets = 0;
			double lRealWidth = 0;

			foreach (var lLine in aLines)
			{
				// Once a line has hit zero, every later line is pinned to X 0 with nothing
				// remaining.
				if (lStopCompute)
				{
					lLine.Position.X = 0;
					lLine.Position.XRemaining = 0;
					lPreviousLine = lLine;
					continue;
				}

				if (lLine.Field.IsFixed)
				{
					double lRatio = 0;
					string lCheckSize = lLine.Field.Name;
					// The Name is compared with eight localized scale names, and each divides
					// Height by its own factor before multiplying by 0.035. An unmatched name
					// leaves the ratio at 0, which places the line at the page width. Example:
					// Height 3 under the 1.5 name gives 0.07, so a remaining sum of 10 and a page
					// width of 100 give an X of 99.3.
					if (lCheckSize == Localization.Messages.ScaleName075())
					{
						lRatio = lLine.Field.Height / 0.75 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName100())
					{
						lRatio = lLine.Field.Height / 1 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName150())
					{
						lRatio = lLine.Field.Height / 1.5 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName250())
					{
						lRatio = lLine.Field.Height / 2.5 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName400())
					{
						lRatio = lLine.Field.Height / 4 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName600())
					{
						lRatio = lLine.Field.Height / 6 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName1000())
					{
						lRatio = lLine.Field.Height / 10 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName1600())
					{
						lRatio = lLine.Field.Height / 16 * 0.035;
					}

					lLine.Position.X = lPageWidth - lSumWidth * lRatio;
					lLine.Position.XRemaining = lSumWidth;
					lSumWidth -= lLine.Field.Size;
					lPreviousLine = lLine;
				}
				else
				{
					// A non-fixed line reached before any fixed line has no line to offset from,
					// so it keeps its X and does not reduce the sum.
					if (lPreviousLine != null)
					{
						// Modes 2 to 4 take the previous line's margin at index 1 to 3. Any other
						// mode keeps the value set for an earlier line, which starts at 0.
						switch (lLine.Group.Layout.Mode)
						{
							case ModeCode.Mode2: 
								lPets = lPreviousLine.Field.Margins[1].Horizontal;  
								break;
				
							case ModeCode.Mode3: 
								lPets = lPreviousLine.Field.Margins[2].Horizontal;  
								break;
				
							case ModeCode.Mode4:
								lPets = lPreviousLine.Field.Margins[3].Horizontal;  
								break;
						}

						double lRatio;

						// Names carrying the marker scale with Height, so Height 2 gives 0.22.
						// Other names scale inversely, so Height 2 gives 0.0875.
						if (lLine.Field.Name.Contains(Localization.Messages.ScaledNameMarker()))
						{
							lRatio = 0.11 * lLine.Field.Height;
						}
						else
						{
							lRatio = (0.175 / lLine.Field.Height);
						}

						double lPos = lLine.Field.Margins[0].Horizontal + lPets + lRatio;

						lRealWidth = lLine.Position.X;

						// Example: a previous X of 99.3, a remaining sum of 9.42 and an lPos of
						// 0.1 place this line at 99.3 - 0.942 = 98.358.
						lLine.Position.X = lPreviousLine.Position.X - lSumWidth * lPos;

					    // A negative X is clamped to 0 and halts the walk, and the pass then
					    // reports 0.
					    if (lLine.Position.X < 0)
					    {
					        lLine.Position.X = 0;
					        lLine.Position.XRemaining = 0;

					        lPreviousLine = lLine;
					        lStopCompute = true;
					    }
					    else
					    {
					        // lRealWidth becomes the old X minus the new X. Each placed non-fixed
					        // line overwrites it, so only the last one reaches the caller.
					        lRealWidth -= lLine.Position.X;
					        lLine.Position.XRemaining = lSumWidth;
					        lSumWidth -= lLine.Position.Width;
					        lPreviousLine = lLine;
					    }

					}
				}
			}

			if (lStopCompute)
			{
				return 0;
			}

			return lRealWidth;
		}

		/// <summary>
		/// Vertical counterpart of SolveCurrent. It starts from ColumnWidth, sizes Height from
		/// LineProgression and LineSpacing, and places Y with vertical margins.
		/// </summary>
		public double SolveRevised(List<LayoutLine> aLines, bool aInitialisation)
		{
			Boolean lStopCompute = false;
			double lPageWidth = aLines[0].Field.ColumnWidth;

            if (aInitialisation)
            {
                foreach (var lLine in aLines)
                {
                    lLine.Position.Y = lPageWidth;
                    lLine.Position.Height = 0;
                }
            }

			double lLineWidth = 0;
			
			// Unlike the horizontal pass, fixed lines are sized here too, and there is no size
			// term. Example: in Squared mode, Y 50 and LineSpacing 25 give 50*50/25 = 100 and a
			// Height of 2.
			foreach (var lLine in aLines.AsEnumerable().Reverse())
			{
				if (lLine.Field.LineProgression == LineSpacingMode.Constant)
				{
					lLineWidth = lLine.Field.LineSpacing;
				}
				else if (lLine.Field.LineProgression == LineSpacingMode.Proportional)
				{
					lLineWidth = lLine.Field.LineSpacing * lLine.Position.Y;
				}
				else if (lLine.Field.LineProgression == LineSpacingMode.Squared)
				{
					if (lLine.Field.LineSpacing != 0)
					{
						lLineWidth = lLine.Position.Y * lLine.Position.Y / lLine.Field.LineSpacing;
					}
					else
					{
						lLineWidth = 0;
					}
				}

				lLine.Position.Height = lLineWidth / lLine.Position.Y;
			}

			double lSumWidth = aLines.Sum(y => y.Position.Height);
			double lPinc = 0;
			double lRealWidth = 0;
			LayoutLine lPreviousLine = null;

			foreach (var lLine in aLines)
			{
				if (lStopCompute)
				{
					lLine.Position.Y = 0;
					lLine.Position.YRemaining = 0;
					continue;
				}

				// Vertically fixed lines use the same eight-name ratio table, offset from the
				// column width.
				if (lLine.Field.IsFixedVertically)
				{
					double lRatio = 0;
					string lCheckSize = lLine.Field.Name;
					if (lCheckSize == Localization.Messages.ScaleName075())
					{
						lRatio = lLine.Field.Height / 0.75 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName100())
					{
						lRatio = lLine.Field.Height / 1 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName150())
					{
						lRatio = lLine.Field.Height / 1.5 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName250())
					{
						lRatio = lLine.Field.Height / 2.5 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName400())
					{
						lRatio = lLine.Field.Height / 4 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName600())
					{
						lRatio = lLine.Field.Height / 6 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName1000())
					{
						lRatio = lLine.Field.Height / 10 * 0.035;
					}
					else if (lCheckSize == Localization.Messages.ScaleName1600())
					{
						lRatio = lLine.Field.Height / 16 * 0.035;
					}
				
					lLine.Position.Y = lPageWidth - lSumWidth * lRatio;
					// Vertically fixed lines take their computed Height off the running sum.
					lLine.Position.YRemaining = lSumWidth;
					lSumWidth -= lLine.Position.Height;
					lPreviousLine = lLine;
				}
				else
				{
					if (lPreviousLine != null)
					{
						// The extra vertical margin follows the same mode-to-index choice as the
						// horizontal pass and carries over for other modes in the same way.
						switch (lLine.Group.Layout.Mode)
						{
							case ModeCode.Mode2: 
								lPinc = lPreviousLine.Field.Margins[1].Vertical; 
								break;

							case ModeCode.Mode3: 
								lPinc = lPreviousLine.Field.Margins[2].Vertical; 
								break;
							
							case ModeCode.Mode4:
								lPinc = lPreviousLine.Field.Margins[3].Vertical;
								break;
						}

						double lRatio;

						if (lLine.Field.Name.Contains(Localization.Messages.ScaledNameMarker()))
						{
							lRatio = 0.11 * lLine.Field.Height;
						}
						else
						{
							lRatio = (0.175 / lLine.Field.Height);
						}

						double lPos = lLine.Field.Margins[0].Vertical + lPinc + lRatio;
						
						lRealWidth = lLine.Position.Y;
						lLine.Position.Y = lPreviousLine.Position.Y - lSumWidth * lPos;
						
					    if (lLine.Position.Y < 0)
					    {
					        lLine.Position.Y = 0;
					        lLine.Position.YRemaining = 0;
					        lStopCompute = true;
					    }
					    else
					    {
					        lRealWidth -= lLine.Position.Y;
					        lLine.Position.YRemaining = lSumWidth;
					        lSumWidth -= lLine.Position.Height;
					        lPreviousLine = lLine;
					    }
					}
				}
			}

			if (lStopCompute)
			{
				return 0;
			}

			return lRealWidth;
		}

    }
}
