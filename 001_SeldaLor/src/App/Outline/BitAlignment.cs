/*
 * Computes a project's process-image layout and its cyclic frame plan. Create builds the object
 * and runs Initialize. Initialize pads each slave's template list, splits Groups into enabled
 * groups (MainGroups) and the rest (OtherGroups), reports LRW conflicts, and turns each group's
 * entries into ordered MappingSlot lists that are also gathered in Candidates. Layout walks those
 * groups, advancing bit cursors for the First and Second regions, a logical address and a running
 * frame size, while opening segments, frames and combined chunks and asking the project's Builder
 * to emit commands. It then reserves control areas, places extents, assigns command offsets,
 * checks overlaps and, unless the master disables it, moves or splits commands between frames.
 * WriteLayout serializes the result as XML and reads values that Layout sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EcEniEngine;
using System.Xml;
using System.Text;
namespace App.Outline
{
	/// <summary>
	/// Cursors, frameSize and reserved positions are counted in bits, and byte counts are
	/// multiplied or divided by 8 where they cross over; for example, a 4-byte command adds 32 bits
	/// of data.
	/// </summary>
	internal class BitAlignment
	{
		/// <summary>
		/// Several of these values also appear as literals in the methods below: 11984 in
		/// ExceedsFrame, 1498 in Rebalance and the balancing pass, 12288 in StartFrame, and 1536
		/// for the footer and in CountSyncManagerHits. Editing a constant alone does not change the
		/// layout.
		/// </summary>
		public const uint CommandLengthMask = 14u;
		public const uint PayloadMask = 112u;
		public const uint SmallAlignment = 4u;
		public const uint BlockAlignment = 32u;
		public const uint WordPageMask = 1536u;
		public const uint BankMask = 12288u;
		public const uint MinPayloadSize = 26u;
		public const uint HeaderSize = 72u;
		public const uint PageCapacity = 1500u;
		public const uint BankCapacity = 12000u;
		public const uint ShortStep = 2u;
		public const uint DataStep = 16u;
		public const uint ReducedHeaderSize = 10u;
		public const uint FixedHeaderSize = 80u;
		public const uint MinStep = 2u;
		public const uint AlignStep = 16u;
		public const uint UsableBytes = 1498u;
		public const uint UsableBankBytes = 11984u;
		public const uint SignBit = 2147483648u;
		public const uint HighBit = 1073741824u;
		public const uint ReservedBitsMask = 150994944u;
		public const uint TailAlignment = 4u;
		public const uint TailSize = 4u;
		public const uint GroupFlag = 2u;
		public const uint LargeThreshold = 2048u;
		public const uint LowMask = 16383u;
		public const uint MidBit = 1048576u;
		public const uint HighMask = 8388607u;
		public const uint DescriptorSize = 84u;
		/// <summary>
		/// Running size of the current frame in bits. It grows with command overhead, chunk
		/// headers, padding and slot data, is reset by StartFrame, and ExceedsFrame compares it
		/// against 11984 bits.
		/// </summary>
		private uint frameSize;
		/// <summary>
		/// Bit cursor of the First region and the furthest point it reached over the main groups.
		/// Layout moves the cursor to the byte-aligned maximum before placing the other groups.
		/// </summary>
		private uint firstCursor;
		private uint firstMax;
		/// <summary>
		/// Same pair for the Second region.
		/// </summary>
		private uint secondCursor;
		private uint secondMax;
		/// <summary>
		/// Logical address given to combined slots. Layout starts it at the value of HighBit for
		/// main groups and of SignBit for the others; OpenChunk aligns it up to a multiple of 16384
		/// and StartFrame to a multiple of 8388608.
		/// </summary>
		private ulong logicalAddress;
		/// <summary>
		/// firstSegment keeps the segment opened first, because Layout returns to it to append the
		/// trailing control commands.
		/// </summary>
		private global::App.Diagnostics.CyclicBlock currentSegment;
		private global::App.Diagnostics.CyclicBlock firstSegment;
		/// <summary>
		/// Frame that receives Builder entries; StartFrame replaces it.
		/// </summary>
		private global::App.Diagnostics.ReportWriter currentFrame;
		/// <summary>
		/// currentChunk is the combined command being filled. pendingChunks are chunks opened but
		/// not yet emitted; FlushChunks writes them into currentFrame, which must still be the
		/// frame they were laid out in.
		/// </summary>
		private global::App.Engine.Chunk currentChunk;
		private readonly List<global::App.Engine.Chunk> pendingChunks = new List<global::App.Engine.Chunk> ( );
		/// <summary>
		/// Set once in Initialize from the master features. It changes how Reserve, StartFrame,
		/// OpenChunk, PlaceGroup and ToDataWords move the cursors.
		/// </summary>
		private bool extendedMode;
		/// <summary>
		/// Configuration address of the slave whose working counter was last counted into the
		/// current chunk.
		/// </summary>
		private uint lastAddress;
		/// <summary>
		/// Input list read by Initialize. MainGroups holds the groups whose header IsEnabled and
		/// OtherGroups the rest, each keeping the original order.
		/// </summary>
		public List<global::App.Diagnostics.ScheduleGraph> Groups;
		public List<global::App.Diagnostics.ScheduleGraph> MainGroups;
		public List<global::App.Diagnostics.ScheduleGraph> OtherGroups;
		private global::App.Diagnostics.Project container;
		/// <summary>
		/// Every slot built by CollectSlots across all groups. It is used for the overlap check,
		/// FindBucket and the XML output.
		/// </summary>
		private List<MappingSlot> candidates;
		/// <summary>
		/// Bit count passed to Layout; zero skips both the cycle command and the page-end
		/// reservation.
		/// </summary>
		private uint pageStart;
		/// <summary>
		/// Bit position that Reserve returned for the page area.
		/// </summary>
		private uint pageEnd;
		/// <summary>
		/// Bit positions returned by Reserve for the control areas; AssignCommandOffsets turns them
		/// into byte offsets with ToDataWords.
		/// </summary>
		private uint bodyStart;
		private uint bodyEnd;
		private uint headerStart;
		private uint headerEnd;
		private uint trailerStart;
		private uint trailerEnd;
		/// <summary>
		/// Unlike the other bounds, the footer fields hold byte counts: the image size that Layout
		/// computes and WriteRegion writes.
		/// </summary>
		private uint footerStart;
		private uint footerEnd;
		private List<global::App.Diagnostics.CyclicBlock> segments;
		private List<Finalizer> requirements;
		private List<global::App.Diagnostics.MappingDto> markers;
		private global::App.Diagnostics.CostCalculator options;
		public global::App.Diagnostics.Project Container ( )
		{
			return container;
		}
		public void Container ( global::App.Diagnostics.Project value )
		{
			container = value;
		}
		public List<MappingSlot> Candidates ( )
		{
			return candidates;
		}
		public void Candidates ( List<MappingSlot> value )
		{
			candidates = value;
		}
		public uint PageStart ( )
		{
			return pageStart;
		}
		public void PageStart ( uint value )
		{
			pageStart = value;
		}
		public uint PageEnd ( )
		{
			return pageEnd;
		}
		public void PageEnd ( uint value )
		{
			pageEnd = value;
		}
		/// <summary>
		/// Byte size of one control block: 8 when the master encoding is wide, 4 otherwise.
		/// AddPrimaryCommands, ReserveBody and AssignCommandOffsets all use it, so commands and
		/// reservations stay the same size.
		/// </summary>
		public uint ControlBlockSize ( )
		{
			if ( ! Container ( ).Master.Encoding.IsWide )
			{
				return 4u;
			}
			return 8u;
		}
		public uint BodyStart ( )
		{
			return bodyStart;
		}
		public void BodyStart ( uint value )
		{
			bodyStart = value;
		}
		public uint BodyEnd ( )
		{
			return bodyEnd;
		}
		public void BodyEnd ( uint value )
		{
			bodyEnd = value;
		}
		public uint HeaderStart ( )
		{
			return headerStart;
		}
		public void HeaderStart ( uint value )
		{
			headerStart = value;
		}
		public uint HeaderEnd ( )
		{
			return headerEnd;
		}
		public void HeaderEnd ( uint value )
		{
			headerEnd = value;
		}
		public uint TrailerStart ( )
		{
			return trailerStart;
		}
		public void TrailerStart ( uint value )
		{
			trailerStart = value;
		}
		public uint TrailerEnd ( )
		{
			return trailerEnd;
		}
		public void TrailerEnd ( uint value )
		{
			trailerEnd = value;
		}
		public uint FooterStart ( )
		{
			return footerStart;
		}
		protected void FooterStart ( uint value )
		{
			footerStart = value;
		}
		public uint FooterEnd ( )
		{
			return footerEnd;
		}
		protected void FooterEnd ( uint value )
		{
			footerEnd = value;
		}
		public List<global::App.Diagnostics.CyclicBlock> Segments ( )
		{
			return segments;
		}
		public void Segments ( List<global::App.Diagnostics.CyclicBlock> value )
		{
			segments = value;
		}
		public List<Finalizer> Requirements ( )
		{
			return requirements;
		}
		public void Requirements ( List<Finalizer> value )
		{
			requirements = value;
		}
		public List<global::App.Diagnostics.MappingDto> Markers ( )
		{
			return markers;
		}
		public void Markers ( List<global::App.Diagnostics.MappingDto> value )
		{
			markers = value;
		}
		/// <summary>
		/// For every slave of the project whose slots are carried by commands of the frames, the
		/// rows of those commands. Built from the current segments on each call.
		/// </summary>
		public List<global::App.Diagnostics.Assignment> Assignments
		{
			get
			{
				List<global::App.Diagnostics.Assignment> assignments = new List<global::App.Diagnostics.Assignment> ( );
				foreach ( global::App.Diagnostics.Context slave in Container ( ).Contexts )
				{
					global::App.Diagnostics.Assignment assignment = new global::App.Diagnostics.Assignment ( slave );
					foreach ( global::App.Diagnostics.CyclicBlock segment in Segments ( ) )
					{
						foreach ( global::App.Diagnostics.ReportWriter frame in segment.Frames )
						{
							foreach ( global::App.Diagnostics.ReportRow row in frame.Rows )
							{
								global::App.Diagnostics.Command command = row as global::App.Diagnostics.Command;
								// A row is linked when it is a Command with at least one non-null
								// slot owned by this slave, so a command carrying slots of several
								// slaves is linked to each of them.
								if ( command != null && command.Segments != null && command.Segments.Any ( ( MappingSlot slot ) => slot != null && slot.Owner == slave ) )
								{
									assignment.Links.Add ( new global::App.Diagnostics.AssignmentLink { Row = row } );
								}
							}
						}
					}
					// Slaves with no linked row are left out of the result.
					if ( assignment.Links.Count > 0 )
					{
						assignments.Add ( assignment );
					}
				}
				return assignments;
			}
		}
		/// <summary>
		/// The lines the cost calculation lays out.
		/// </summary>
		public global::App.Diagnostics.LayoutGraph Graph { get; private set; }
		public global::App.Diagnostics.CostCalculator Options ( )
		{
			return options;
		}
		public void Options ( global::App.Diagnostics.CostCalculator value )
		{
			options = value;
		}
		/// <summary>
		/// Callers go through Create, which also runs Initialize. The lists are created empty here
		/// so later steps can append to them; slots, when given, seed Candidates.
		/// </summary>
		private BitAlignment ( global::App.Diagnostics.Project owner, IEnumerable<MappingSlot> slots = null )
		{
			Container ( owner );
			Segments ( new List<global::App.Diagnostics.CyclicBlock> ( ) );
			Candidates ( new List<MappingSlot> ( ) );
			Requirements ( new List<Finalizer> ( ) );
			Markers ( new List<global::App.Diagnostics.MappingDto> ( ) );
			Options ( new global::App.Diagnostics.CostCalculator ( ) );
			Graph = new global::App.Diagnostics.LayoutGraph ( );
			if ( slots != null )
			{
				Candidates ( ).AddRange ( slots );
			}
		}
		/// <summary>
		/// mask must be one less than a power of two; the value rounds up to the next multiple of
		/// mask + 1. For example, AlignUp(19, 7) = 26 &amp; ~7 = 24, and 24 stays 24. The addition
		/// is unchecked, so values within mask of the type's maximum wrap to a small result.
		/// </summary>
		public static uint AlignUp ( uint value, uint mask )
		{
			return value + mask & ~ mask;
		}
		public static ulong AlignUp ( ulong value, ulong mask )
		{
			return value + mask & ~ mask;
		}
		/// <summary>
		/// Accepts any multiple, not only powers of two: RoundUp(1000, 1536) = 1536 and
		/// RoundUp(3072, 1536) = 3072. A zero multiple returns the value unchanged instead of
		/// dividing by zero.
		/// </summary>
		public static uint RoundUp ( uint value, uint multiple )
		{
			if ( multiple == 0u )
			{
				return value;
			}
			uint remainder = value % multiple;
			if ( remainder != 0u )
			{
				value += multiple - remainder;
			}
			return value;
		}
		/// <summary>
		/// Clears the mask bits, e.g. AlignDown(13, 7) = 8.
		/// </summary>
		public static uint AlignDown ( uint value, uint mask )
		{
			return value & ~ mask;
		}
		public static ulong AlignDown ( ulong value, ulong mask )
		{
			return value & ~ mask;
		}
		/// <summary>
		/// Bit-count helpers: AlignToByte rounds up to a multiple of 8 bits (13 → 16), AlignToWord
		/// rounds up to 16 bits (17 → 32), and TruncateToByte rounds down (13 → 8).
		/// </summary>
		public static uint AlignToByte ( uint bits )
		{
			return AlignUp ( bits, 7u );
		}
		public static uint AlignToWord ( uint bits )
		{
			return AlignUp ( bits, 15u );
		}
		public static ulong AlignToByte ( ulong bits )
		{
			return AlignUp ( bits, 7uL );
		}
		public static uint TruncateToByte ( uint bits )
		{
			return AlignDown ( bits, 7u );
		}
		public static ulong TruncateToByte ( ulong bits )
		{
			return AlignDown ( bits, 7uL );
		}
		/// <summary>
		/// Returns false at once when Groups is null; otherwise it lays out everything and returns
		/// true. Initialize must already have filled MainGroups, OtherGroups and each group's
		/// Slots.
		/// </summary>
		public bool Layout ( uint start )
		{
			if ( Groups == null )
			{
				return false;
			}
			PageStart ( start );
			uint cursor = 0u;
			// The first segment (slave record 0) and its first frame open before anything is
			// placed. The cursors start where StartFrame left them, which in extended mode can be
			// past 0.
			StartSegment ( ref cursor, 0u );
			firstSegment = currentSegment;
			firstCursor = cursor;
			firstMax = cursor;
			secondCursor = cursor;
			secondMax = cursor;
			// In extended mode, control commands go before the data only when the engine default
			// asks for that. Otherwise count commands go first unless the master has
			// LateCountCommands, followed by primary, optional and cycle commands.
			if ( extendedMode )
			{
				if ( EcEniEngineDefaults.AddDcCommandsBeforeProcessDataCommands )
				{
					AddPrimaryCommands ( );
					ReserveBody ( );
					AddCycleCommands ( );
					ReservePageEnd ( );
				}
			}
			else
			{
				if ( ! Container ( ).Master.HasFeature ( global::App.Diagnostics.Feature.FeatureFlags.LateCountCommands ) )
				{
					AddCountCommands ( );
				}
				AddPrimaryCommands ( );
				AddOptionalCommands ( );
				AddCycleCommands ( );
			}
			// A visible group with slots in First restarts the First cursor at MinValue bytes, and
			// with slots in Second restarts the Second cursor at MaxValue bytes. An invisible
			// group starts both at Priority bytes. The maxima keep the furthest end reached,
			// because a later group may start lower.
			logicalAddress = 1073741824uL;
			ulong startAddress = logicalAddress;
			foreach ( global::App.Diagnostics.ScheduleGraph group in MainGroups )
			{
				if ( group.Header.IsVisible )
				{
					if ( group.FindSlotNumber ( global::App.Engine.Codec.Region.First ).HasValue )
					{
						firstCursor = group.Header.MinValue.Value * 8u;
					}
					if ( group.FindSlotNumber ( global::App.Engine.Codec.Region.Second ).HasValue )
					{
						secondCursor = group.Header.MaxValue.Value * 8u;
					}
				}
				else
				{
					firstCursor = group.Header.Priority * 8u;
					secondCursor = firstCursor;
				}
				PlaceGroup ( group );
				firstMax = System.Math.Max ( firstCursor, firstMax );
				secondMax = System.Math.Max ( secondCursor, secondMax );
			}
			// logicalAddress moves only when a combined slot was placed. In that case the frame
			// gets 16 more bits and the cursors are byte-aligned; for example, frameSize 1003
			// becomes 1008 + 16 = 1024.
			if ( logicalAddress != startAddress )
			{
				frameSize = AlignToByte ( frameSize ) + 16u;
				firstCursor = AlignToByte ( firstCursor );
				secondCursor = AlignToByte ( secondCursor );
			}
			firstMax = System.Math.Max ( firstCursor, firstMax );
			secondMax = System.Math.Max ( secondCursor, secondMax );
			// Other groups continue in each region from the byte-aligned furthest point that the
			// main groups reached.
			firstCursor = AlignToByte ( firstMax );
			secondCursor = AlignToByte ( secondMax );
			logicalAddress = 2147483648uL;
			startAddress = logicalAddress;
			foreach ( global::App.Diagnostics.ScheduleGraph group in OtherGroups )
			{
				PlaceGroup ( group );
			}
			if ( logicalAddress != startAddress )
			{
				frameSize = AlignToByte ( frameSize ) + 16u;
				firstCursor = AlignToByte ( firstCursor );
				secondCursor = AlignToByte ( secondCursor );
				// In extended mode, 16 extra bits follow this block in both regions.
				if ( extendedMode )
				{
					firstCursor += 16u;
					secondCursor += 16u;
				}
			}
			// Chunks still pending go into the frame that is current now, before Layout switches
			// back to the first segment.
			FlushChunks ( );
			firstCursor = AlignToByte ( firstCursor );
			secondCursor = AlignToByte ( secondCursor );
			// The remaining control commands are appended to the last frame of the first segment.
			// Both regions continue from the larger of the two cursors, so the control areas lie
			// after all process data.
			currentSegment = firstSegment;
			currentFrame = firstSegment.Frames.LastOrDefault ( );
			uint cursorEnd = System.Math.Max ( firstCursor, secondCursor );
			firstCursor = cursorEnd;
			secondCursor = cursorEnd;
			// Extended mode adds the primary and cycle commands here when they were not placed
			// before the data, then the optional and count commands with their reservations.
			// Otherwise late count commands are added, and the areas are reserved in the order
			// trailer start, header start, body, page end.
			if ( extendedMode )
			{
				if ( ! EcEniEngineDefaults.AddDcCommandsBeforeProcessDataCommands )
				{
					AddPrimaryCommands ( );
					ReserveBody ( );
					AddCycleCommands ( );
					ReservePageEnd ( );
				}
				AddOptionalCommands ( );
				ReserveHeaderStart ( );
				AddCountCommands ( );
				ReserveTrailerStart ( );
			}
			else
			{
				if ( Container ( ).Master.HasFeature ( global::App.Diagnostics.Feature.FeatureFlags.LateCountCommands ) )
				{
					AddCountCommands ( );
				}
				ReserveTrailerStart ( );
				ReserveHeaderStart ( );
				ReserveBody ( );
				ReservePageEnd ( );
			}
			// Extents go after the Second cursor. A non-zero byte total gets an offset command and
			// a matching reservation.
			uint extentBytes = PlaceExtents ( secondCursor );
			if ( extentBytes > 0u )
			{
				AddOffsetCommands ( extentBytes );
				ReserveTrailerEnd ( extentBytes );
			}
			// The image size in bytes is rounded up to a multiple of 1536 when the master aligns
			// the footer or in extended mode (1000 → 1536), and FooterEnd takes the same value.
			FooterStart ( firstCursor / 8u );
			if ( Container ( ).Master.AlignFooter || extendedMode )
			{
				FooterStart ( RoundUp ( FooterStart ( ), 1536u ) );
			}
			secondCursor = firstCursor;
			FooterEnd ( FooterStart ( ) );
			// Offsets and frame lengths are computed here, before balancing moves or splits
			// commands; split parts derive their offsets from these values.
			AssignCommandOffsets ( );
			CheckOverlaps ( );
			if ( ! Container ( ).Master.HasFeature ( global::App.Diagnostics.Feature.FeatureFlags.NoFrameBalancing ) )
			{
				// For each segment with several frames, a frame's size counts 12 bytes plus the
				// data of each command. Any frame over 1498 bytes triggers Rebalance until it
				// reports nothing more to move. Otherwise, when the free space summed over the
				// earlier frames can hold the last frame's size plus 12 bytes per earlier frame,
				// the frames are compacted the same way.
				foreach ( global::App.Diagnostics.CyclicBlock segment in Segments ( ) )
				{
					if ( segment.Frames.Count <= 1 )
					{
						continue;
					}
					long spare = 0L;
					for ( int index = 1; index <= segment.Frames.Count; index++ )
					{
						long size = 0L;
						// The foreach casts each row to Command, so frames here must hold only
						// commands.
						foreach ( global::App.Diagnostics.Command command in segment.Frames [index - 1].Rows )
						{
							size += 12L;
							size += command.DataLength;
						}
						if ( size > 1498 )
						{
							do
							{
							}
							while ( ! Rebalance ( segment ) );
							break;
						}
						if ( index == segment.Frames.Count )
						{
							size += 12 * ( segment.Frames.Count - 1 );
							if ( spare < size )
							{
								continue;
							}
							do
							{
							}
							while ( ! Rebalance ( segment ) );
							break;
						}
						spare += 1498 - size;
					}
				}
				// At most one empty frame per segment is removed; the break also leaves the
				// foreach before the changed list would be enumerated again.
				foreach ( global::App.Diagnostics.CyclicBlock segment in Segments ( ) )
				{
					foreach ( global::App.Diagnostics.ReportWriter frame in segment.Frames )
					{
						if ( frame.Rows.Count == 0 )
						{
							segment.Frames.Remove ( frame );
							break;
						}
					}
				}
			}
			// The final passes run on the balanced frames: command lengths, limits, then the cost
			// calculation.
			Finalizer.AccumulateCommandLengths ( this );
			Finalizer.ApplyLimits ( this );
			Options ( ).CalculateGroup ( this );
			return true;
		}
		/// <summary>
		/// Only commands in Mode Value1 get a Count. Value10 counts read hits, Value11 counts write
		/// hits, and Value12 counts read hits plus twice the write hits; for example, 2 read hits
		/// and 1 write hit give Value12 a Count of 4.
		/// </summary>
		public void ResolveCommandSizes ( )
		{
			foreach ( global::App.Diagnostics.CyclicBlock segment in Segments ( ) )
			{
				foreach ( global::App.Diagnostics.ReportWriter frame in segment.Frames )
				{
					foreach ( global::App.Diagnostics.Command command in frame.Rows )
					{
						if ( command.Mode != global::App.Diagnostics.Mode.Value1 )
						{
							continue;
						}
						int count = 0;
						switch ( command.CommandType )
						{
						case global::App.Diagnostics.Code.Value10 :
							count += CountSyncManagerHits ( command, true );
							command.Count = count;
							break;
						case global::App.Diagnostics.Code.Value11 :
							count += CountSyncManagerHits ( command, false );
							command.Count = count;
							break;
						case global::App.Diagnostics.Code.Value12 :
							count += CountSyncManagerHits ( command, true );
							count += CountSyncManagerHits ( command, false ) * 2;
							command.Count = count;
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Counts slaves, at most one each, that have a write init command meeting four tests: its
		/// ExplicitLength has both bits of 1536 set and its low four bits clear; its data range
		/// overlaps the command; Data[12] is non-zero; and Data[11] has bit 0 set for a read or bit
		/// 1 for a write.
		/// </summary>
		private int CountSyncManagerHits ( global::App.Diagnostics.Command command, bool read )
		{
			int count = 0;
			foreach ( global::App.Diagnostics.Context slave in Container ( ).Contexts )
			{
				foreach ( SyncMgrConfig config in slave.Eni.InitCommands )
				{
					if ( config.Mode != CommandMode.Write || ( config.ExplicitLength & 1536u ) != 1536u || ( config.ExplicitLength & 15u ) != 0u )
					{
						continue;
					}
					// Start is a little-endian 32-bit value in Data[0..3], and length a
					// little-endian 16-bit value in Data[4..5].
					int start = config.Data [0] | config.Data [1] << 8 | config.Data [2] << 16 | config.Data [3] << 24;
					int length = config.Data [4] | config.Data [5] << 8;
					uint? address = command.LogicalAddress;
					// The overlap test is inclusive at both ends: start 100 with length 8 and a
					// 4-byte command at 104 match, because 104 ≤ 108 and 108 ≥ 100. A null
					// LogicalAddress makes the lifted comparisons false, so the entry is skipped.
					if ( length == 0 || ! ( address <= start + length ) || ! ( address + command.DataLength >= start ) || config.Data [12] == 0 )
					{
						continue;
					}
					if ( read && ( config.Data [11] & 1 ) == 1 )
					{
						count++;
						break;
					}
					if ( ! read && ( config.Data [11] & 2 ) == 2 )
					{
						count++;
						break;
					}
				}
			}
			return count;
		}
		/// <summary>
		/// Returns false when MoveIntoFrame moved or split a command, so the caller loops again,
		/// and true when nothing more can move. The limit drops by 28 bytes when the master has a
		/// trailer. Only the first frame with room for one more 12-byte command is tried; three
		/// 100-byte commands give 336 bytes, leaving 1498 − 348 = 1150 free.
		/// </summary>
		private bool Rebalance ( global::App.Diagnostics.CyclicBlock segment )
		{
			int limit = 1498;
			if ( Container ( ).Master.HasTrailer )
			{
				limit -= 28;
			}
			int index = 0;
			if ( segment.Frames.Count <= 1 )
			{
				return true;
			}
			foreach ( global::App.Diagnostics.ReportWriter frame in segment.Frames )
			{
				uint size = 0u;
				index++;
				foreach ( global::App.Diagnostics.Command command in frame.Rows )
				{
					size += 12u;
					size += command.DataLength;
				}
				if ( ( long ) ( size + 12u ) < limit )
				{
					long free = limit - ( size + 12u );
					return MoveIntoFrame ( segment, index - 1, ( uint ) free );
				}
			}
			return true;
		}
		/// <summary>
		/// Takes the first command of the following frame and moves it whole when its data fits in
		/// free. Otherwise, for types Value10, Value11 and Value12 only, it splits the command so
		/// that free bytes join this frame and the rest stays behind with address and offsets
		/// advanced by free. Returns true when there is no next frame, the next frame is empty, or
		/// nothing can move.
		/// </summary>
		private bool MoveIntoFrame ( global::App.Diagnostics.CyclicBlock segment, int index, uint free )
		{
			if ( segment.Frames.Count <= index + 1 )
			{
				return true;
			}
			if ( segment.Frames [index + 1].Rows.Count == 0 )
			{
				return true;
			}
			global::App.Diagnostics.Command next = ( global::App.Diagnostics.Command ) segment.Frames [index + 1].Rows [0];
			if ( free >= next.DataLength )
			{
				segment.Frames [index].Rows.Add ( next );
				segment.Frames [index + 1].Rows.Remove ( next );
				return false;
			}
			if ( free < next.DataLength && ( next.CommandType == global::App.Diagnostics.Code.Value10 || next.CommandType == global::App.Diagnostics.Code.Value12 || next.CommandType == global::App.Diagnostics.Code.Value11 ) )
			{
				global::App.Diagnostics.Command part = new global::App.Diagnostics.Command ( );
				part.Segments = next.Segments;
				part.InputOffset = next.InputOffset;
				part.OutputOffset = next.OutputOffset;
				part.CommandType = next.CommandType;
				part.SlaveAddress = next.SlaveAddress;
				part.Offset = next.Offset;
				part.LogicalAddress = next.LogicalAddress;
				part.DataLength = free;
				part.Mode = next.Mode;
				part.States = next.States;
				part.Comment = next.Comment;
				segment.Frames [index].Rows.Add ( part );
				next.DataLength = next.DataLength - free;
				next.LogicalAddress = next.LogicalAddress + free;
				next.InputOffset = next.InputOffset + free;
				next.OutputOffset = next.OutputOffset + free;
				// A remainder over 1486 bytes, which is 1498 minus the 12 counted per command, is
				// cut into further frames.
				if ( next.DataLength > 1486u )
				{
					SplitCommand ( segment.Frames, index, segment );
				}
				return false;
			}
			return true;
		}
		/// <summary>
		/// Cuts the first command of frames[index + 1] to 1486 bytes and puts the rest, with
		/// address and offsets advanced by 1486, into a new frame inserted right after it. From
		/// MoveIntoFrame, frames is segment.Frames. For example, 4000 bytes become 1486, 1486 and
		/// 1028 across three frames.
		/// </summary>
		private void SplitCommand ( List<global::App.Diagnostics.ReportWriter> frames, int index, global::App.Diagnostics.CyclicBlock segment )
		{
			global::App.Diagnostics.Command current = ( global::App.Diagnostics.Command ) frames [index + 1].Rows [0];
			uint rest = current.DataLength - 1486u;
			current.DataLength = 1486u;
			global::App.Diagnostics.ReportWriter frame = new global::App.Diagnostics.ReportWriter ( this );
			global::App.Diagnostics.Command part = new global::App.Diagnostics.Command ( );
			part.Segments = current.Segments;
			part.CommandType = current.CommandType;
			part.SlaveAddress = current.SlaveAddress;
			part.Offset = current.Offset;
			part.LogicalAddress = current.LogicalAddress + current.DataLength;
			part.DataLength = rest;
			part.States = current.States;
			part.Comment = current.Comment;
			part.Mode = current.Mode;
			part.InputOffset = current.InputOffset + current.DataLength;
			part.OutputOffset = current.OutputOffset + current.DataLength;
			frame.Rows.Add ( part );
			segment.Frames.Insert ( segment.Frames.IndexOf ( frames [index] ) + 2, frame );
			// The recursive call works on the new frame, whose index minus one is passed, and cuts
			// part to 1486, so this loop body runs at most once per call.
			while ( part.DataLength > 1486u )
			{
				SplitCommand ( frames, segment.Frames.IndexOf ( frame ) - 1, segment );
			}
		}
		/// <summary>
		/// Skipped without a primary PDO or when the encoding has no status. Like the other Add*
		/// methods, it checks room for its data plus a command header, opens a new frame when that
		/// would overflow, then adds the entry and charges its overhead.
		/// </summary>
		private void AddOptionalCommands ( )
		{
			global::App.Diagnostics.EniFileBuilder builder = Container ( ).Builder;
			if ( builder.PrimaryPdo == null || ! Container ( ).Master.Encoding.HasStatus )
			{
				return;
			}
			if ( ExceedsFrame ( 32u, true ) )
			{
				StartFrame ( ref firstCursor );
			}
			builder.AddOptionalEntry ( currentFrame );
			AddCommandOverhead ( 4u );
		}
		/// <summary>
		/// Count commands carry 2 bytes, checked as 16 bits.
		/// </summary>
		private void AddCountCommands ( )
		{
			global::App.Diagnostics.EniFileBuilder builder = Container ( ).Builder;
			if ( ExceedsFrame ( 16u, true ) )
			{
				StartFrame ( ref firstCursor );
			}
			builder.AddCountEntry ( currentFrame );
			AddCommandOverhead ( 2u );
		}
		/// <summary>
		/// PageStart is a bit count. It is rounded up to 16 bits when word-aligned or 8 bits
		/// otherwise, then divided by 8: 20 bits give 4 bytes word-aligned and 3 bytes otherwise.
		/// ReservePageEnd and AssignCommandOffsets use the same formula.
		/// </summary>
		private void AddCycleCommands ( )
		{
			if ( PageStart ( ) <= 0u )
			{
				return;
			}
			uint bytes = ( Container ( ).Master.WordAligned ? AlignToWord ( PageStart ( ) ) : AlignToByte ( PageStart ( ) ) ) / 8u;
			global::App.Diagnostics.EniFileBuilder builder = Container ( ).Builder;
			if ( ExceedsFrame ( bytes * 8u, true ) )
			{
				StartFrame ( ref firstCursor );
			}
			builder.AddCycleEntry ( currentFrame );
			AddCommandOverhead ( bytes );
		}
		/// <summary>
		/// Room is checked for the optional 4-byte command plus one or two control blocks. For
		/// example, a wide dual encoding that does not skip the primary command needs 4 + 8 + 8 =
		/// 20 bytes. Quad encoding adds two more control-block entries after this check.
		/// </summary>
		private void AddPrimaryCommands ( )
		{
			if ( Container ( ).Builder.PrimaryPdo == null )
			{
				return;
			}
			bool dual = Container ( ).Master.Encoding.Kind == global::App.Diagnostics.FrameEncoding.EncodingKind.Dual;
			bool quad = Container ( ).Master.Encoding.Kind == global::App.Diagnostics.FrameEncoding.EncodingKind.Quad;
			uint bytes;
			if ( Container ( ).Master.SkipPrimaryCommand )
			{
				bytes = ControlBlockSize ( ) + ( uint ) ( dual ? ( int ) ControlBlockSize ( ) : 0 );
			}
			else
			{
				bytes = 4u + ControlBlockSize ( ) + ( uint ) ( dual ? ( int ) ControlBlockSize ( ) : 0 );
			}
			if ( ExceedsFrame ( bytes * 8u, true ) )
			{
				StartFrame ( ref firstCursor );
			}
			if ( ! Container ( ).Master.SkipPrimaryCommand )
			{
				Container ( ).Builder.AddPrimaryEntry ( currentFrame );
				AddCommandOverhead ( 4u );
			}
			Container ( ).Builder.AddSecondaryEntry ( currentFrame );
			AddCommandOverhead ( ControlBlockSize ( ) );
			if ( dual )
			{
				Container ( ).Builder.AddTertiaryEntry ( currentFrame );
				AddCommandOverhead ( ControlBlockSize ( ) );
			}
			if ( quad )
			{
				Container ( ).Builder.AddTertiaryEntry ( currentFrame );
				AddCommandOverhead ( ControlBlockSize ( ) );
				Container ( ).Builder.AddPdoAssignments ( currentFrame );
				AddCommandOverhead ( ControlBlockSize ( ) );
			}
		}
		/// <summary>
		/// bytes is the extent total returned by PlaceExtents.
		/// </summary>
		private void AddOffsetCommands ( uint bytes )
		{
			global::App.Diagnostics.EniFileBuilder builder = Container ( ).Builder;
			if ( ExceedsFrame ( bytes * 8u, true ) )
			{
				StartFrame ( ref firstCursor );
			}
			builder.AddOffsetEntry ( currentFrame, bytes );
			AddCommandOverhead ( bytes );
		}
		/// <summary>
		/// After each reservation the Second cursor follows the First, so both regions continue
		/// past the control area.
		/// </summary>
		private void SyncCursors ( )
		{
			secondCursor = firstCursor;
		}
		/// <summary>
		/// Converts a reserved bit position to a byte offset. In extended mode Reserve puts 80 bits
		/// before the position it returns, and subtracting 10 points back to where those bits
		/// begin: a cursor at 8 reserves at 88, which gives 11 − 10 = 1.
		/// </summary>
		public uint ToDataWords ( uint bits )
		{
			return TruncateToByte ( bits ) / 8u - ( uint ) ( extendedMode ? 10 : 0 );
		}
		/// <summary>
		/// Returns the bit position of the area and advances cursor past bytes, byte-aligned.
		/// Extended mode aligns first and adds 80 bits before and 16 after: cursor 3 with 4 bytes
		/// aligns to 8, returns 88, and ends at 120 + 16 = 136. Otherwise the returned position may
		/// be unaligned, and ToDataWords truncates it.
		/// </summary>
		private uint Reserve ( ref uint cursor, uint bytes )
		{
			if ( extendedMode )
			{
				cursor = AlignToByte ( cursor );
				cursor += 80u;
			}
			uint result = cursor;
			cursor = AlignToByte ( cursor + bytes * 8u );
			if ( extendedMode )
			{
				cursor += 16u;
			}
			return result;
		}
		private void ReservePageEnd ( )
		{
			if ( PageStart ( ) <= 0u )
			{
				return;
			}
			uint bytes = ( Container ( ).Master.WordAligned ? AlignToWord ( PageStart ( ) ) : AlignToByte ( PageStart ( ) ) ) / 8u;
			PageEnd ( Reserve ( ref firstCursor, bytes ) );
			SyncCursors ( );
		}
		private void ReserveTrailerStart ( )
		{
			TrailerStart ( Reserve ( ref firstCursor, 2u ) );
			SyncCursors ( );
		}
		/// <summary>
		/// Mirrors AddPrimaryCommands: HeaderEnd for the 4-byte command unless skipped, BodyStart
		/// for one control block, and BodyEnd for a second block in dual or quad encoding.
		/// </summary>
		private void ReserveBody ( )
		{
			if ( Container ( ).Builder.PrimaryPdo == null )
			{
				return;
			}
			bool extra = Container ( ).Master.Encoding.Kind == global::App.Diagnostics.FrameEncoding.EncodingKind.Dual || Container ( ).Master.Encoding.Kind == global::App.Diagnostics.FrameEncoding.EncodingKind.Quad;
			if ( ! Container ( ).Master.SkipPrimaryCommand )
			{
				HeaderEnd ( Reserve ( ref firstCursor, 4u ) );
			}
			BodyStart ( Reserve ( ref firstCursor, ControlBlockSize ( ) ) );
			if ( extra )
			{
				BodyEnd ( Reserve ( ref firstCursor, ControlBlockSize ( ) ) );
			}
			SyncCursors ( );
		}
		/// <summary>
		/// Uses the same conditions as AddOptionalCommands.
		/// </summary>
		private void ReserveHeaderStart ( )
		{
			if ( Container ( ).Builder.PrimaryPdo == null || ! Container ( ).Master.Encoding.HasStatus )
			{
				return;
			}
			HeaderStart ( Reserve ( ref firstCursor, 4u ) );
			SyncCursors ( );
		}
		private void ReserveTrailerEnd ( uint bytes )
		{
			TrailerEnd ( Reserve ( ref firstCursor, bytes ) );
			SyncCursors ( );
		}
		/// <summary>
		/// Control commands are matched to their reserved areas by Mode, and Value4, Value5 and
		/// Value8 also have their data length reset. Every command, including modes not listed,
		/// then gets an OutputOffset equal to its InputOffset.
		/// </summary>
		private void AssignCommandOffsets ( )
		{
			foreach ( global::App.Diagnostics.CyclicBlock segment in Segments ( ) )
			{
				foreach ( global::App.Diagnostics.ReportWriter frame in segment.Frames )
				{
					// Version receives 2 plus 12 and the data bytes of each command; commands of 4
					// and 8 bytes give 2 + 16 + 20 = 38.
					uint frameLength = 2u;
					foreach ( global::App.Diagnostics.Command command in frame.Rows )
					{
						switch ( command.Mode )
						{
						case global::App.Diagnostics.Mode.Value3 :
							command.InputOffset = ToDataWords ( HeaderEnd ( ) );
							break;
						case global::App.Diagnostics.Mode.Value4 :
							command.InputOffset = ToDataWords ( BodyStart ( ) );
							command.DataLength = ControlBlockSize ( );
							break;
						case global::App.Diagnostics.Mode.Value5 :
							command.InputOffset = ToDataWords ( BodyEnd ( ) );
							command.DataLength = ControlBlockSize ( );
							break;
						case global::App.Diagnostics.Mode.Value6 :
							command.InputOffset = ToDataWords ( HeaderStart ( ) );
							break;
						case global::App.Diagnostics.Mode.Value8 :
							command.InputOffset = ToDataWords ( PageEnd ( ) );
							command.DataLength = ( Container ( ).Master.WordAligned ? AlignToWord ( PageStart ( ) ) : AlignToByte ( PageStart ( ) ) ) / 8u;
							break;
						case global::App.Diagnostics.Mode.Value7 :
							command.InputOffset = ToDataWords ( TrailerStart ( ) );
							break;
						case global::App.Diagnostics.Mode.Value9 :
							command.InputOffset = ToDataWords ( TrailerEnd ( ) );
							break;
						}
						command.OutputOffset = command.InputOffset;
						frameLength += 10u + command.DataLength + 2u;
					}
					frame.Version =  frameLength ;
				}
			}
		}
		/// <summary>
		/// index selects a slave record of the master, and an out-of-range index gives a segment
		/// with a null record. The new segment is appended and gets its first frame.
		/// </summary>
		private void StartSegment ( ref uint cursor, uint index )
		{
			global::App.Diagnostics.SlaveRecord record = null;
			if ( ( long ) index < Container ( ).Master.SlaveRecords.Count )
			{
				record = Container ( ).Master.SlaveRecords [ ( int ) index];
			}
			currentSegment = new global::App.Diagnostics.CyclicBlock ( Container ( ), record );
			Segments ( ).Add ( currentSegment );
			StartFrame ( ref cursor );
		}
		/// <summary>
		/// Resets frameSize and byte-aligns cursor. Extended mode rounds the cursor up to a
		/// multiple of 12288 bits unless NoBankAlignment is set, then adds 128 and/or 32 bits for
		/// the two features. Pending chunks must be flushed into the old frame before currentFrame
		/// is replaced; otherwise they would land in the new frame.
		/// </summary>
		private void StartFrame ( ref uint cursor )
		{
			frameSize = 0u;
			cursor = AlignToByte ( cursor );
			if ( extendedMode )
			{
				if ( ! Container ( ).Master.HasFeature ( global::App.Diagnostics.Feature.FeatureFlags.NoBankAlignment ) )
				{
					cursor = RoundUp ( cursor, 12288u );
				}
				if ( Container ( ).Master.HasFeature ( global::App.Diagnostics.Feature.FeatureFlags.ExtendedFrames ) )
				{
					cursor += 128u;
				}
				if ( Container ( ).Master.HasFeature ( global::App.Diagnostics.Feature.FeatureFlags.ExtendedHeader ) )
				{
					cursor += 32u;
				}
			}
			// Each frame starts its logical addresses on a multiple of 8388608, a multiple that
			// the starting values of HighBit and SignBit already are.
			AlignAddressLarge ( );
			FlushChunks ( );
			currentFrame = new global::App.Diagnostics.ReportWriter ( this );
			currentSegment.Frames.Add ( currentFrame );
		}
		/// <summary>
		/// Adds 10 bytes, the data and 2 bytes, expressed in bits: 4 bytes add 80 + 32 + 16 = 128.
		/// </summary>
		private void AddCommandOverhead ( uint bytes )
		{
			frameSize += 80u + 8u * bytes + 16u;
		}
		private void FlushChunks ( )
		{
			global::App.Diagnostics.EniFileBuilder builder = Container ( ).Builder;
			foreach ( global::App.Engine.Chunk chunk in pendingChunks )
			{
				builder.AddDeviceEntry ( currentFrame, chunk );
			}
			pendingChunks.Clear ( );
		}
		/// <summary>
		/// Starts a combined command for slot. It aligns the cursor, frame size and address, then
		/// charges 80 bits of header (96 when continued) to the frame, and in extended mode also to
		/// the cursor. The chunk waits in pendingChunks until FlushChunks emits it.
		/// </summary>
		private global::App.Engine.Chunk OpenChunk ( MappingSlot slot, ref uint cursor, bool continued )
		{
			AlignCursor ( ref cursor );
			uint overhead = ( uint ) ( ( continued ? 16 : 0 ) + 80 );
			frameSize += overhead;
			if ( extendedMode )
			{
				cursor += overhead;
			}
			global::App.Engine.Chunk chunk = new global::App.Engine.Chunk ( slot.Kind, slot.WorkingCounter );
			pendingChunks.Add ( chunk );
			lastAddress = slot.Owner.Configuration.Address;
			return chunk;
		}
		private void AlignCursor ( ref uint cursor )
		{
			cursor = AlignToByte ( cursor );
			frameSize = AlignToByte ( frameSize );
			AlignAddressSmall ( );
		}
		/// <summary>
		/// Rounds up to a multiple of 16384: 1073741825 becomes 1073758208.
		/// </summary>
		private void AlignAddressSmall ( )
		{
			logicalAddress = AlignUp ( logicalAddress, 16383uL );
		}
		private void AlignAddressLarge ( )
		{
			logicalAddress = AlignUp ( logicalAddress, 8388607uL );
		}
		/// <summary>
		/// True when the byte-aligned frameSize plus the byte-aligned bits, 16 bits, and 96 more
		/// when a command header is needed would pass 11984 bits. For example, 11800 + 96 + 40 + 16
		/// = 11952 fits, but 80 bits would give 11992 and need a new frame.
		/// </summary>
		private bool ExceedsFrame ( uint bits, bool withHeader )
		{
			bits = AlignToByte ( bits );
			return AlignToByte ( frameSize ) + ( ( ! withHeader ) ? ( bits + 16u ) : ( 96u + bits + 16u ) ) > 11984u;
		}
		/// <summary>
		/// A slot with a secondary mapping is Third and starts at the larger cursor, so it lies
		/// beyond both regions. Otherwise the mapping's region selects the cursor, and anything but
		/// Second counts as First.
		/// </summary>
		private void GetRegion ( MappingSlot slot, out global::App.Engine.Codec.Region region, out uint cursor )
		{
			if ( slot.Secondary != null )
			{
				region = global::App.Engine.Codec.Region.Third;
				cursor = System.Math.Max ( firstCursor, secondCursor );
				return;
			}
			if ( slot.Mapping.Region == global::App.Engine.Codec.Region.Second )
			{
				region = global::App.Engine.Codec.Region.Second;
				cursor = secondCursor;
				return;
			}
			region = global::App.Engine.Codec.Region.First;
			cursor = firstCursor;
		}
		/// <summary>
		/// Places slots in order. Each slot gets a bit Offset and, when combined, a logical
		/// address, and the cursor of its region advances past it. Combined slots share chunks that
		/// FlushChunks emits later; other slots get a mapping entry at once.
		/// </summary>
		private void PlaceGroup ( global::App.Diagnostics.ScheduleGraph group )
		{
			if ( group.Slots.Count == 0 )
			{
				return;
			}
			bool newSegment = false;
			bool newFrame = false;
			bool newCommand = false;
			// A locked group starts its first slot in a new segment, frame and command; a hidden
			// group, or no open chunk, forces a new command.
			if ( group.Header.IsLocked )
			{
				newSegment = true;
				newFrame = true;
				newCommand = true;
			}
			if ( group.Header.IsHidden || currentChunk == null )
			{
				newCommand = true;
			}
			uint address = group.Slots [0].Owner.Configuration.Address;
			foreach ( MappingSlot slot in group.Slots )
			{
				global::App.Engine.Codec.Region region;
				uint cursor;
				GetRegion ( slot, out region, out cursor );
				// Extended mode and shared slots keep both cursors together.
				if ( extendedMode || region == global::App.Engine.Codec.Region.Third )
				{
					firstCursor = cursor;
					secondCursor = cursor;
				}
				uint size = slot.Size;
				// When the owner changes, lastAddress is set to the previous owner. The new owner
				// then differs from it, so its working counter is added when it joins an open
				// chunk.
				if ( address != slot.Owner.Configuration.Address )
				{
					lastAddress = address;
					address = slot.Owner.Configuration.Address;
				}
				// A new command is needed when the slot's Kind differs from the open chunk's or
				// its sync unit is marked optional; a null mark counts as not optional.
				if ( ! ( ( currentChunk == null || slot.Kind == currentChunk.Kind ) && ! ( slot.Mapping.SyncUnit.IsOptional ?? false ) ) )
				{
					newCommand = true;
				}
				if ( newSegment )
				{
					// The sync unit's Offset selects the slave record for the new segment.
					StartSegment ( ref cursor, slot.Mapping.SyncUnit.Offset );
					newCommand = true;
				}
				if ( ExceedsFrame ( size, newCommand ) )
				{
					StartFrame ( ref cursor );
					newFrame = true;
					newCommand = true;
				}
				bool combined = slot.IsCombined;
				// A chunk opened here is marked continued when this slot did not open a frame and
				// a chunk was already open. Joining an open chunk adds the slot's working counter
				// when its owner address differs from lastAddress.
				if ( combined )
				{
					if ( newCommand )
					{
						currentChunk = OpenChunk ( slot, ref cursor, ! newFrame && currentChunk != null );
					}
					currentChunk.Members.Add ( slot );
					if ( address != lastAddress && ! newCommand )
					{
						currentChunk.WorkingCounter = currentChunk.WorkingCounter + slot.WorkingCounter;
						lastAddress = address;
					}
				}
				else
				{
					// A non-combined slot is charged 96 bits of overhead in the frame, and in
					// extended mode also in the cursor.
					AlignCursor ( ref cursor );
					uint overhead = 96u;
					frameSize += overhead;
					if ( extendedMode )
					{
						cursor += overhead;
					}
				}
				// Offset is set before padding and then moved by the gap, so it matches the
				// cursor: cursor 19 with padding 7 gives gap 5 and Offset 24.
				slot.Offset = cursor;
				uint padding = GetPadding ( group, region, slot );
				uint gap = AlignUp ( cursor, padding ) - cursor;
				// Only combined slots use logical addresses; the gap and size grow the chunk
				// length and logicalAddress by the same amounts as the cursor.
				if ( combined )
				{
					currentChunk.DataLength = currentChunk.DataLength + gap;
					logicalAddress += gap;
					slot.LogicalAddress = logicalAddress;
					currentChunk.DataLength = currentChunk.DataLength + size;
					logicalAddress += size;
				}
				cursor += gap;
				frameSize += gap;
				slot.Offset = slot.Offset + gap;
				frameSize += size;
				cursor += size;
				if ( ! combined )
				{
					Container ( ).Builder.AddMappingEntry ( currentFrame, slot );
				}
				// The advanced cursor is stored back for the region used; extended mode and Third
				// update both cursors.
				if ( extendedMode )
				{
					firstCursor = cursor;
					secondCursor = cursor;
				}
				else if ( region != global::App.Engine.Codec.Region.Third )
				{
					if ( region != global::App.Engine.Codec.Region.Second )
					{
						if ( region == global::App.Engine.Codec.Region.First )
						{
							firstCursor = cursor;
						}
					}
					else
					{
						secondCursor = cursor;
					}
				}
				else
				{
					firstCursor = cursor;
					secondCursor = cursor;
				}
				newSegment = false;
				newFrame = false;
				newCommand = false;
			}
		}
		/// <summary>
		/// Returns a mask for AlignUp: 7 pads to the next byte and 0 leaves the slot unpadded. Any
		/// alignment other than 1 is treated as 8. The result is 0 only when neither mapping needs
		/// 8, ForceAlignment is off, and the group is disabled or hidden.
		/// </summary>
		private uint GetPadding ( global::App.Diagnostics.ScheduleGraph group, global::App.Engine.Codec.Region region, MappingSlot slot )
		{
			uint alignment = slot.Mapping.Alignment;
			if ( alignment != 1u )
			{
				alignment = 8u;
			}
			uint secondAlignment = 0u;
			if ( region == global::App.Engine.Codec.Region.Third )
			{
				secondAlignment = slot.Secondary.Alignment;
				if ( secondAlignment != 1u )
				{
					secondAlignment = 8u;
				}
			}
			if ( alignment != 8u && secondAlignment != 8u && ! Container ( ).Master.ForceAlignment && ( ! group.Header.IsEnabled || group.Header.IsHidden ) )
			{
				return 0u;
			}
			return 7u;
		}
		/// <summary>
		/// Looks for an ESI binding whose index equals the variable's MaxValue (null counts as 0)
		/// and whose kind follows from the allocator usage. Match returns whether one exists and
		/// Exclude the opposite. Without an allocator both modes return false, so such variables
		/// appear in neither block.
		/// </summary>
		private static bool MatchesBinding ( global::App.Diagnostics.Context slave, global::App.Engine.Codec.ProcessVariable variable, BitAlignment.MatchMode mode )
		{
			global::Topology.IndexAllocator allocator = BitAlignment.FindAllocator ( slave, variable );
			if ( allocator == null )
			{
				return false;
			}
			global::App.Engine.TypeKind kind = ( allocator.Usage == global::Topology.SourceKind.Source4 ) ? global::App.Engine.TypeKind.Kind2 : global::App.Engine.TypeKind.Kind1;
			bool found = slave.EsiInfo.Bindings.Any ( ( global::App.Engine.Codec.Binding binding ) => ( binding.Index ?? 0u ) == ( variable.MaxValue ?? 0u ) && binding.Kind == kind );
			return mode == BitAlignment.MatchMode.Exclude ? ( ! found ) : ( mode == BitAlignment.MatchMode.Match && found );
		}
		/// <summary>
		/// MinValue indexes slave.EsiInfo.Groups. A null or out-of-range index, or an allocator
		/// whose usage is neither Source3 nor Source4, gives null.
		/// </summary>
		private static global::Topology.IndexAllocator FindAllocator ( global::App.Diagnostics.Context slave, global::App.Engine.Codec.ProcessVariable variable )
		{
			List<global::Topology.IndexAllocator> list = slave.EsiInfo.Groups;
			if ( variable.MinValue == null || ( long ) variable.MinValue.Value >= ( long ) list.Count )
			{
				return null;
			}
			List<global::Topology.IndexAllocator> managers = slave.EsiInfo.Groups;
			global::Topology.IndexAllocator allocator = managers [ ( int ) variable.MinValue.Value];
			if ( allocator.Usage != global::Topology.SourceKind.Source4 && allocator.Usage != global::Topology.SourceKind.Source3 )
			{
				return null;
			}
			return allocator;
		}
		/// <summary>
		/// Keeps variables that pass MatchesBinding and whose MaxValue equals index, orders them by
		/// MaxValue then MinValue, and wraps each in a Section. No match gives null; index −1 never
		/// matches because MaxValue is non-negative.
		/// </summary>
		private static VariableBlock CreateBlock ( global::App.Diagnostics.Context slave, IEnumerable<global::App.Engine.Codec.ProcessVariable> variables, BitAlignment.MatchMode mode, int index )
		{
			List<Section> list = variables.Cast<global::App.Engine.Codec.ProcessVariable> ( ).Where ( ( global::App.Engine.Codec.ProcessVariable variable ) => BitAlignment.MatchesBinding ( slave, variable, mode ) && ( long ) ( ulong ) ( variable.MaxValue ?? 0u ) == ( long ) index ).OrderBy ( ( global::App.Engine.Codec.ProcessVariable variable ) => ( variable.MaxValue ?? 0u ) ).ThenBy ( ( global::App.Engine.Codec.ProcessVariable variable ) => variable.MinValue ).Select ( ( global::App.Engine.Codec.ProcessVariable variable ) => new Section ( slave, variable ) ).ToList ( );
			if ( list.Count == 0 )
			{
				return null;
			}
			VariableBlock block = new VariableBlock ( slave, index );
			block.Sections = list;
			block.IsMapped = mode == BitAlignment.MatchMode.Match;
			return block;
		}
		/// <summary>
		/// Constructs with no seed slots, then runs Initialize so the groups are ready for Layout.
		/// </summary>
		public static BitAlignment Create ( global::App.Diagnostics.Project owner )
		{
			BitAlignment alignment = new BitAlignment ( owner, null );
			alignment.Initialize ( );
			return alignment;
		}
		private void Initialize ( )
		{
			// Fixed here and read throughout Layout.
			extendedMode = Container ( ).Master.HasFeature ( global::App.Diagnostics.Feature.FeatureFlags.ExtendedFrames | global::App.Diagnostics.Feature.FeatureFlags.ExtendedHeader );
			// Each template list is padded with default entries until every binding index is a
			// valid position; for example, a maximum index of 3 with one template adds three. Max
			// over no bindings gives null, and nothing is added.
			foreach ( global::App.Diagnostics.Context slave in Container ( ).Contexts )
			{
				uint? maxIndex = slave.EsiInfo.Bindings.Max ( ( global::App.Engine.Codec.Binding binding ) => binding.Index );
				if ( maxIndex.HasValue )
				{
					int count = slave.EsiInfo.Templates.Count;
					while ( ( long ) count <= ( long ) maxIndex.Value )
					{
						slave.EsiInfo.Templates.Add ( global::Topology.PdoEntry2.CreateDefault ( slave.EsiInfo ) );
						count++;
					}
				}
			}
			// Same padding for the largest MaxValue among markers and shapes.
			foreach ( global::App.Diagnostics.Context slave in Container ( ).Contexts )
			{
				List<global::App.Engine.Codec.ProcessVariable> variables = new List<global::App.Engine.Codec.ProcessVariable> ( );
				variables.AddRange ( slave.EsiInfo.Markers );
				variables.AddRange ( slave.EsiInfo.Shapes );
				uint? maxIndex = variables.Max ( ( global::App.Engine.Codec.ProcessVariable variable ) => variable.MaxValue );
				if ( maxIndex.HasValue )
				{
					int count = slave.EsiInfo.Templates.Count;
					while ( ( long ) count <= ( long ) maxIndex.Value )
					{
						slave.EsiInfo.Templates.Add ( global::Topology.PdoEntry2.CreateDefault ( slave.EsiInfo ) );
						count++;
					}
				}
			}
			// CreateRequirements runs before Groups is read, and Groups must be non-null by the
			// time the partition below runs.
			Finalizer.CreateRequirements ( this );
			MainGroups = Groups.Cast<global::App.Diagnostics.ScheduleGraph> ( ).Where ( ( global::App.Diagnostics.ScheduleGraph group ) => group.Header.IsEnabled ).ToList ( );
			OtherGroups = Groups.Cast<global::App.Diagnostics.ScheduleGraph> ( ).Where ( ( global::App.Diagnostics.ScheduleGraph group ) => ! group.Header.IsEnabled ).ToList ( );
			// In visible main groups, each activity slave that uses LRW while having sections with
			// a MinValue in both the First and Second regions gets an error. The group is named by
			// its label, or else by its formatted sequence number.
			foreach ( global::App.Diagnostics.ScheduleGraph group in MainGroups )
			{
				if ( ! group.Header.IsVisible )
				{
					continue;
				}
				foreach ( global::App.Diagnostics.Context slave in group.Activities )
				{
					List<Section> sections = slave.Device.Layout.Sections;
					if ( IsLrwConflict ( slave.Config.UsesLrw, sections.Count ( ( Section section ) => section.Source.Kind == global::App.Engine.Codec.Region.Second && section.Source.MinValue.HasValue ), sections.Count ( ( Section section ) => section.Source.Kind == global::App.Engine.Codec.Region.First && section.Source.MinValue.HasValue ) ) )
					{
						string text = string.Format ( Localization.Messages.GroupNameFormat ( ), group.Sequence );
						if ( group.Header != null && ! string.IsNullOrEmpty ( group.Header.Label ) )
						{
							text = group.Header.Label;
						}
						Container ( ).Services.AddError ( EcEniEngineCode.EErrLrwActivatedForSlaveOfGroup, new object[]
						{
							slave.Config.Name,
							text
						} );
					}
				}
			}
			// Every group, main or other, gets its slots collected, which also fills Candidates.
			foreach ( global::App.Diagnostics.ScheduleGraph group in Groups )
			{
				CollectSlots ( group );
			}
		}
		private bool IsLrwConflict ( bool usesLrw, int secondCount, int firstCount )
		{
			return usesLrw && secondCount > 0 && firstCount > 0;
		}
		/// <summary>
		/// Builds the group's slot list from its template entries. For each entry, matched Tx and
		/// Rx blocks form one combined slot when the slave may combine and both exist; unmatched
		/// blocks always become separate slots.
		/// </summary>
		private void CollectSlots ( global::App.Diagnostics.ScheduleGraph group )
		{
			List<MappingSlot> list = new List<MappingSlot> ( );
			bool restricted = false;
			foreach ( global::Topology.PdoEntry2 entry in group.Entries )
			{
				global::App.Diagnostics.Context slave = entry.Direction.Source;
				// index is the entry's position in the slave's templates; if the entry is not
				// found, −1 makes CreateBlock return null.
				int index = slave.EsiInfo.Templates.IndexOf ( entry );
				slave.Device.Group = group;
				bool combine = slave.Config.UsesLrw;
				// In Grouped layout mode a restricted slave never combines and marks the whole
				// group restricted, which skips the kind assignment below.
				if ( Container ( ).Master.LayoutMode == global::App.Diagnostics.Feature.LayoutMode.Grouped )
				{
					combine = ( ! slave.EsiInfo.IsRestricted && slave.Config.UsesLrw );
					if ( slave.EsiInfo.IsRestricted )
					{
						restricted = true;
					}
				}
				VariableBlock primary = CreateBlock ( slave, slave.Configuration.TxPdos, BitAlignment.MatchMode.Match, index );
				VariableBlock secondary = CreateBlock ( slave, slave.Configuration.RxPdos, BitAlignment.MatchMode.Match, index );
				AddSlots ( list, primary, secondary, combine && primary != null && secondary != null );
				primary = CreateBlock ( slave, slave.Configuration.TxPdos, BitAlignment.MatchMode.Exclude, index );
				secondary = CreateBlock ( slave, slave.Configuration.RxPdos, BitAlignment.MatchMode.Exclude, index );
				AddSlots ( list, primary, secondary, false );
			}
			// Zero-size slots are dropped before kinds and order are decided.
			foreach ( MappingSlot empty in list.Where ( ( MappingSlot slot ) => slot.Size == 0u ).ToList ( ) )
			{
				list.Remove ( empty );
			}
			// Without restricted slaves in Grouped mode, every combined slot gets one kind from
			// the group's mix: shared slots or slots in both regions give Group1, only First gives
			// Group3, and only Second gives Group2.
			if ( ! restricted && Container ( ).Master.LayoutMode == global::App.Diagnostics.Feature.LayoutMode.Grouped )
			{
				int sharedCount = 0;
				int firstCount = 0;
				int secondCount = 0;
				foreach ( MappingSlot slot in list )
				{
					if ( ! slot.IsCombined )
					{
						continue;
					}
					if ( slot.Secondary != null )
					{
						sharedCount++;
					}
					else if ( slot.Mapping.Region == global::App.Engine.Codec.Region.First )
					{
						firstCount++;
					}
					else if ( slot.Mapping.Region == global::App.Engine.Codec.Region.Second )
					{
						secondCount++;
					}
				}
				foreach ( MappingSlot slot in list )
				{
					if ( ! slot.IsCombined )
					{
						continue;
					}
					if ( firstCount > 0 && secondCount > 0 || sharedCount > 0 )
					{
						slot.Kind = global::App.Engine.GroupKind.Group1;
					}
					else if ( firstCount > 0 )
					{
						slot.Kind = global::App.Engine.GroupKind.Group3;
					}
					else if ( secondCount > 0 )
					{
						slot.Kind = global::App.Engine.GroupKind.Group2;
					}
				}
			}
			// Sorted by Kind, then by device priority, highest first; the ordering is stable, so
			// ties keep list order.
			IOrderedEnumerable<MappingSlot> ordered = list.Cast<MappingSlot> ( ).OrderBy ( ( MappingSlot slot ) => slot.Kind ).ThenByDescending ( ( MappingSlot slot ) => slot.Owner.Device.Priority );
			group.Slots =  ordered.ToList<MappingSlot> ( ) ;
			Candidates ( ).AddRange ( group.Slots );
		}
		/// <summary>
		/// main is the first non-null block and other the remaining one. With combine both go into
		/// one slot; otherwise other gets its own non-combined slot. Two nulls add nothing.
		/// </summary>
		private static void AddSlots ( List<MappingSlot> slots, VariableBlock first, VariableBlock second, bool combine )
		{
			if ( first == null && second == null )
			{
				return;
			}
			VariableBlock main = ( first ?? second );
			VariableBlock other = ( ( object ) main == ( object ) first ) ? second : first;
			MappingSlot slot = new MappingSlot ( combine );
			slot.Add ( main );
			slots.Add ( slot );
			if ( other != null )
			{
				if ( combine )
				{
					slot.Add ( other );
				}
				else
				{
					MappingSlot separate = new MappingSlot ( false );
					separate.Add ( other );
					slots.Add ( separate );
				}
			}
		}
		/// <summary>
		/// Returns the first candidate block of the slave at address that contains index, checking
		/// the primary mapping before the secondary; null when none matches.
		/// </summary>
		public VariableBlock FindBucket ( uint address, int index )
		{
			foreach ( MappingSlot slot in Candidates ( ) )
			{
				if ( slot.Owner.Configuration.Address == address )
				{
					VariableBlock primary = slot.Mapping;
					VariableBlock secondary = slot.Secondary;
					if ( primary.Contains ( index ) )
					{
						return primary;
					}
					if ( secondary != null && secondary.Contains ( index ) )
					{
						return secondary;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Only the region is needed; the cursor output is discarded.
		/// </summary>
		private global::App.Engine.Codec.Region GetRegion ( MappingSlot slot )
		{
			global::App.Engine.Codec.Region result;
			uint cursor;
			GetRegion ( slot, out result, out cursor );
			return result;
		}
		/// <summary>
		/// Candidates in the region or shared (Third), ordered by bit Offset. Evaluation is
		/// deferred, so regions are computed when FindOverlap enumerates.
		/// </summary>
		private IEnumerable<MappingSlot> SlotsInRegion ( global::App.Engine.Codec.Region region )
		{
			return Candidates ( ).Cast<MappingSlot> ( ).Select ( ( MappingSlot slot ) => ToPair ( slot ) ).Where ( ( global::EniImport.Pair<MappingSlot, global::App.Engine.Codec.Region> pair ) => pair.Second ( ) == region || pair.Second ( ) == global::App.Engine.Codec.Region.Third ).OrderBy ( ( global::EniImport.Pair<MappingSlot, global::App.Engine.Codec.Region> pair ) => pair.First ( ).Offset ).Select ( ( global::EniImport.Pair<MappingSlot, global::App.Engine.Codec.Region> pair ) => pair.First ( ) );
		}
		/// <summary>
		/// Walks the sorted slots, keeping the end of the previous one. The first slot that starts
		/// before that end is reported with both owner addresses and returned; for example, offset
		/// 0 with size 16 ends at 16, so a slot at 8 overlaps. A non-zero end always comes with a
		/// previous slot.
		/// </summary>
		private MappingSlot FindOverlap ( global::App.Engine.Codec.Region region )
		{
			IEnumerable<MappingSlot> slots = SlotsInRegion ( region );
			uint end = 0u;
			MappingSlot previous = null;
			foreach ( MappingSlot slot in slots )
			{
				if ( slot.Offset < end )
				{
					// For First and Second, the only regions CheckOverlaps passes, the
					// region-specific text replaces the first choice.
					string text = ( slot.Secondary != null ) ? Localization.Messages.OverlapSharedRegion ( ) : Localization.Messages.OverlapRegion ( );
					if ( region == global::App.Engine.Codec.Region.First )
					{
						text = Localization.Messages.OverlapFirstRegion ( );
					}
					else if ( region == global::App.Engine.Codec.Region.Second )
					{
						text = Localization.Messages.OverlapSecondRegion ( );
					}
					Container ( ).Services.AddError ( EcEniEngineCode.EErrOverlappingOffsets, new object[]
					{
						text,
						previous.Owner.Configuration.Address,
						slot.Owner.Configuration.Address
					} );
					return slot;
				}
				end = slot.Offset + slot.Size;
				previous = slot;
			}
			return null;
		}
		/// <summary>
		/// Rebuilds Builder.SyncManagers with one Report per extent. Extents of 8 bits or more
		/// start on a byte boundary, while smaller ones are packed. Returns the summed bit lengths
		/// rounded to whole bytes, not counting gaps: 3 and 16 bits from cursor 100 land at 100 and
		/// 104, and 19 bits round to 24, giving 3 bytes.
		/// </summary>
		private uint PlaceExtents ( uint cursor )
		{
			uint total = 0u;
			Container ( ).Builder.SyncManagers.Clear ( );
			if ( Container ( ).Master.Extents.Count > 0 )
			{
				foreach ( global::App.Diagnostics.Extent extent in Container ( ).Master.Extents )
				{
					Report report = new Report ( extent );
					if ( extent.BitLength >= 8u )
					{
						cursor = AlignToByte ( cursor );
					}
					report.BitOffset = cursor;
					cursor += report.Extent.BitLength;
					total += report.Extent.BitLength;
					Container ( ).Builder.SyncManagers.Add ( report );
				}
				total = AlignToByte ( total );
			}
			return total / 8u;
		}
		/// <summary>
		/// Reports at most one overlap: Second is checked only when First has none.
		/// </summary>
		private void CheckOverlaps ( )
		{
			if ( FindOverlap ( global::App.Engine.Codec.Region.First ) == null )
			{
				FindOverlap ( global::App.Engine.Codec.Region.Second );
			}
		}
		/// <summary>
		/// Merges consecutive records of one root variable into a single entry and writes one XML
		/// element per entry.
		/// </summary>
		private void WriteSection ( XmlWriter writer, Section section )
		{
			List<BitAlignment.ReportEntry> list = new List<BitAlignment.ReportEntry> ( );
			BitAlignment.ReportEntry entry = null;
			Record previous = null;
			string previousName = null;
			foreach ( Record record in section.Export )
			{
				string name = string.IsNullOrEmpty ( record.Item.Name ) ? Localization.Messages.UnnamedEntry ( ) : record.Item.Name;
				string label = string.Format ( Localization.Messages.EntryNameFormat ( ), section.Owner.Config.Name, section.Source.Text, name );
				if ( record.Item.CustomProcessVariableName != null )
				{
					label = record.Item.CustomProcessVariableName;
				}
				// A new entry starts when there is none, when the record has no root name, or when
				// its name and root name both differ from the entry's name. A record with zero bit
				// length, or with neither name nor comment, closes the current entry without
				// starting one.
				if ( entry == null || previousName == null || string.IsNullOrEmpty ( record.Item.RootVarName ) || ( previousName != record.Item.Name && previousName != record.Item.RootVarName ) )
				{
					if ( record.Item.BitLength != 0u && ( record.Item.Name != null || record.Item.Comment != null ) )
					{
						BitAlignment.ReportEntry created = new BitAlignment.ReportEntry ( );
						created.Name ( label );
						created.Tag ( record.Item.DataType );
						created.Description ( record.Item.Comment );
						created.Size ( record.Item.BitLength );
						created.Count ( record.Offset );
						entry = created;
						previous = record;
						previousName = name;
						list.Add ( entry );
					}
					else
					{
						entry = null;
						previous = null;
						previousName = null;
					}
				}
				else
				{
					// Otherwise bits are added only when the root name equals that of the record
					// that opened the entry, since previous is not moved forward.
					if ( record.Item.RootVarName == previous.Item.RootVarName )
					{
						entry.Size ( entry.Size ( ) + record.Item.BitLength );
					}
				}
			}
			// Type is written only when non-empty and comment only when non-null; the size is in
			// bits and the offset comes from Count.
			foreach ( BitAlignment.ReportEntry item in list )
			{
				writer.WriteStartElement ( Localization.Messages.VariableElement ( ) );
				writer.WriteElementString ( Localization.Messages.NameElement ( ), item.Name ( ) );
				if ( ! string.IsNullOrEmpty ( item.Tag ( ) ) )
				{
					writer.WriteElementString ( Localization.Messages.TypeElement ( ), item.Tag ( ) );
				}
				if ( item.Description ( ) != null )
				{
					writer.WriteElementString ( Localization.Messages.CommentElement ( ), item.Description ( ) );
				}
				writer.WriteElementString ( Localization.Messages.SizeElement ( ), item.Size ( ).ToString ( ) );
				writer.WriteElementString ( Localization.Messages.OffsetElement ( ), item.Count ( ).ToString ( ) );
				writer.WriteEndElement ( );
			}
		}
		/// <summary>
		/// The byte size is FooterStart for First and FooterEnd for Second, which are equal after
		/// Layout. Sections come from each candidate's primary and secondary blocks whose region
		/// matches, and Second also lists the extent reports from PlaceExtents.
		/// </summary>
		private void WriteRegion ( XmlWriter writer, global::App.Engine.Codec.Region region )
		{
			if ( region == global::App.Engine.Codec.Region.First )
			{
				writer.WriteStartElement ( Localization.Messages.FirstImageElement ( ) );
			}
			else
			{
				writer.WriteStartElement ( Localization.Messages.SecondImageElement ( ) );
			}
			uint byteSize;
			if ( region == global::App.Engine.Codec.Region.First )
			{
				byteSize = FooterStart ( );
			}
			else
			{
				byteSize = FooterEnd ( );
			}
			writer.WriteElementString ( Localization.Messages.ByteSizeElement ( ), byteSize.ToString ( ) );
			foreach ( MappingSlot slot in Candidates ( ) )
			{
				if ( slot.Mapping != null && slot.Mapping.Region == region )
				{
					foreach ( Section section in slot.Mapping.Sections )
					{
						WriteSection ( writer, section );
					}
				}
				if ( slot.Secondary != null && slot.Secondary.Region == region )
				{
					foreach ( Section section in slot.Secondary.Sections )
					{
						WriteSection ( writer, section );
					}
				}
			}
			if ( region == global::App.Engine.Codec.Region.Second )
			{
				global::App.Outline.Report.WriteAll ( writer, Container ( ).Builder.SyncManagers );
			}
			if ( region == global::App.Engine.Codec.Region.First )
			{
				global::App.Outline.Summary.Write ( writer, Container ( ), false );
			}
			else if ( region == global::App.Engine.Codec.Region.Second )
			{
				global::App.Outline.Summary.Write ( writer, Container ( ), true );
			}
			writer.WriteEndElement ( );
		}
		/// <summary>
		/// Writes First, then Second, inside one element; it must be called after Layout, which
		/// sets the sizes and sync-manager list read here.
		/// </summary>
		public void WriteLayout ( XmlWriter writer )
		{
			writer.WriteStartElement ( Localization.Messages.ProcessImageElement ( ) );
			WriteRegion ( writer, global::App.Engine.Codec.Region.First );
			WriteRegion ( writer, global::App.Engine.Codec.Region.Second );
			writer.WriteEndElement ( );
		}
		private global::EniImport.Pair<MappingSlot, global::App.Engine.Codec.Region> ToPair ( MappingSlot slot )
		{
			return new global::EniImport.Pair<MappingSlot, global::App.Engine.Codec.Region> ( slot, GetRegion ( slot ) );
		}
		/// <summary>
		/// Output record for WriteSection: Size is in bits, and Count holds the record offset that
		/// is written as the offset element.
		/// </summary>
		public class ReportEntry
		{
			private string name;
			private uint size;
			private string tag;
			private string description;
			private uint count;
			public string Name ( )
			{
				return name;
			}
			public void Name ( string value )
			{
				name = value;
			}
			public uint Size ( )
			{
				return size;
			}
			public void Size ( uint value )
			{
				size = value;
			}
			public string Tag ( )
			{
				return tag;
			}
			public void Tag ( string value )
			{
				tag = value;
			}
			public string Description ( )
			{
				return description;
			}
			public void Description ( string value )
			{
				description = value;
			}
			public uint Count ( )
			{
				return count;
			}
			public void Count ( uint value )
			{
				count = value;
			}
		}
		/// <summary>
		/// Match keeps variables that have a binding, Exclude those that have none.
		/// </summary>
		private enum MatchMode
		{
			Match,
			Exclude
		}
	}
}
