/*
 * Defines small records filled from a BinaryReader: a header with an integer code and a string
 * label, a point with two integers, and a counter whose total anyone can set. Each Load reads its
 * fields in a fixed order, so the stream layout must match it.
 */
namespace EniImport
{
  using System.IO;

  internal class RecordHeader
  {
    private int code;
    private string label;

    public int Code
    {
      get
      {
        return this.code;
      }
      internal set
      {
        this.code = value;
      }
    }
    
    public string Label
    {
      get
      {
        return this.label;
      }
      internal set
      {
        this.label = value;
      }
    }
    
    internal void Load(BinaryReader reader)
    {
      // Reads a four-byte integer, then a length-prefixed string.
      this.Code = reader.ReadInt32();
      this.Label = reader.ReadString();
    }
  }
  
  internal class Coordinates
  {
    private int x;
    private int y;

    public int X
    {
      get
      {
        return this.x;
      }
      internal set
      {
        this.x = value;
      }
    }
    
    public int Y
    {
      get
      {
        return this.y;
      }
      internal set
      {
        this.y = value;
      }
    }
    
    internal void Load(BinaryReader reader)
    {
      // X is read before Y.
      this.X = reader.ReadInt32();
      this.Y = reader.ReadInt32();
    }
  }
  
  internal class Counter
  {
    private int total;
    
    public int Total
    {
      get
      {
        return this.total;
      }
      // This setter is public, unlike the internal setters above.
      set
      {
        this.total = value;
      }
    }
  }
}
