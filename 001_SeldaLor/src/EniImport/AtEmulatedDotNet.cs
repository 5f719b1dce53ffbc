/*
 * Plain data holders: EcSlaveInfoDesc carries four uint values and a flag word, and CycleTask
 * exposes four uint counters through unchecked get/set properties.
 */
using System;
using EcResources;

namespace EniImport
{
    internal class EcSlaveInfoDesc
    {
      /// <summary>
      /// Always four elements, all zero on construction; EcMasterBase.GetSlaveExtendedInfo returns
      /// such an instance unchanged.
      /// </summary>
      public uint[] Values = new uint[4];
      public uint Flags = 0;
    }

  internal class CycleTask
  {
    private uint m_allocatorType;
    private uint m_buffersAllocated;
    private uint m_buffersInUse;
    private uint m_bytesInUse;

    public uint AllocatorType {
      get { return this.m_allocatorType; }
      set { this.m_allocatorType = value; }
    }

    public uint BuffersAllocated {
      get { return this.m_buffersAllocated; }
      set { this.m_buffersAllocated = value; }
    }

    public uint BuffersInUse {
      get { return this.m_buffersInUse; }
      set { this.m_buffersInUse = value; }
    }

    public uint BytesInUse {
      get { return this.m_bytesInUse; }
      set { this.m_bytesInUse = value; }
    }
  }

}
