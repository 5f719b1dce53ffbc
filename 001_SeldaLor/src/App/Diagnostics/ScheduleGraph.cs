using System.Collections.Generic;
using System.Linq;
using App.Engine.Codec;
using App.Outline;
using EcResources;
using Logger = EcResources.Logger;
using Topology;

namespace App.Diagnostics
{
	internal class ScheduleGraph
	{
        private Profile mFieldWA;

        private uint mUnitPerRow;

        private List<PdoEntry2> mLines;

        private List<MappingSlot> mLogicalsBlocs;
        
        public Profile Header
		{
			get { return mFieldWA; }
			set { mFieldWA = value; }
		}
		
		public uint Sequence
		{
			get { return mUnitPerRow; }
			set { mUnitPerRow = value; }
		}
		
		public List<Context> Activities
		{
			// Each context appears once even when several entries share it; order follows first
			// appearance in Entries.
			get { return this.Entries.Select(y => y.Direction.Source).Distinct().ToList(); }
		}

		public List<PdoEntry2> Entries
		{
			get { return mLines; }
			set { mLines = value; }
		}

		public List<MappingSlot> Slots
		{
			get { return mLogicalsBlocs; }
			set { mLogicalsBlocs = value; }
		}

		/// <summary>
		/// The size of the first slot whose primary block lies in the region. Returns null for a
		/// region other than First or Second, when Slots is unset, or when no slot lies there.
		/// </summary>
		public uint? FindSlotNumber(Region aRegion)
		{
			if(Logger.InternalError.AssertArgument(aRegion == Region.First ||
			                                       aRegion == Region.Second,
			                                       "aFieldWPM.GetWidth(...)"))
			{
				return null;
			}

            if (Logger.InternalError.Assert(this.Slots != null, "EnvelopeEngineV30.CalculeFieldWidth() - FieldWPM.mLogicalsBlocs is undefine."))
            {
                return null;
            }

            // Only the first block whose first line lies in the region counts, so later blocks of
            // that region never change the result.
            MappingSlot lLogicalBloc = this.Slots.FirstOrDefault(y => y != null && y.Mapping != null && y.Mapping.Region == aRegion);
			
			if(lLogicalBloc == null)
			{
				return null;
			}

			return lLogicalBloc.Size;
		}
	}
}
