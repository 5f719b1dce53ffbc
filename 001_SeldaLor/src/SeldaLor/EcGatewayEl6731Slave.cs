using System;
using System.Linq;
using EcEniEngine;

namespace SeldaLor
{
  /// <summary>
  /// Slave device of an EL6731 gateway.
  /// </summary>
  public class EcGatewayEl6731Slave : EcGatewayEl6731BaseSlave
  {
    /// <summary>
    /// Initializes an EcGatewayEl6731Slave instance with the supplied gateway.
    /// </summary>
    /// <param name="gateway"></param>
    public EcGatewayEl6731Slave(EcGatewayEl6731 gateway)
      : base(gateway)
    {
      Name = AppStrings.ResourceStrings.aHW();
    }

    /// <summary>
    /// Serializes the EcGatewayEl6731Slave to a serializable object.
    /// </summary>
    /// <returns></returns>
    public override object Serialize()
    {
      var serializable = new El6731ConfigSlave
      {
        UniqueId = UniqueId,
        Name = Name,
        Settings = Settings,
        PrmDataValues = new int[0],
        PrmDataValuesAsString =
          PrmData.Select(prmData => prmData.Value).ToArray(),
       
      };
      return serializable;
    }

    public override void Deserialize(object data)
    {
      var serialized = data as El6731ConfigSlave;
      if (serialized == null)
      {
        return;
      }
      // Returns before any field is set, leaving this instance unchanged when the gateway is not
      // an EL6731 ENI gateway.
      if (!(Gateway.EniGateway is EcEniGatewayEl6731))
      {
        return;
      }

      UniqueId = serialized.UniqueId;
      Name = serialized.Name;
      Settings = serialized.Settings;

      // Must run before the parameter values are applied, since it fills PrmData whose count
      // decides which stored array is accepted.
      LoadCatalogData();

      // Values are applied by position only when the counts match exactly, so a catalog with added
      // or removed parameters keeps its defaults.
      if (serialized.PrmDataValuesAsString != null && PrmData.Count == serialized.PrmDataValuesAsString.Length)
      {
        for (int i = 0; i < PrmData.Count; i++)
        {
          PrmData[i].Value = serialized.PrmDataValuesAsString[i];
        }
      }
      else
      {
        // Fallback for stored data without text values, or whose text count doesn't match the
        // catalog. When neither array is present or matches PrmData.Count, the
        // catalog defaults from LoadCatalogData stay unchanged.
        if (serialized.PrmDataValues != null && PrmData.Count == serialized.PrmDataValues.Length)
        {
          for (int i = 0; i < PrmData.Count; i++)
          {
            PrmData[i].Value = serialized.PrmDataValues[i].ToString();
          }
        }
      }
      
    }

    /// <summary>
    /// Serializable El6731ConfigSlave object that represents an xml serializable EL6731 slave.
    /// </summary>
    public class El6731ConfigSlave
    {
      /// <summary>
      /// This slave's unique ID.
      /// </summary>
      public uint UniqueId { get; set; }

      /// <summary>
      /// This slave's name.
      /// </summary>
      public string Name { get; set; }

      /// <summary>
      /// This gateway slave's settings.
      /// </summary>
      public El6731SlaveSettings Settings { get; set; }

      /// <summary>
      /// The PRM data values. Either this or PrmDataValuesAsString is accetpable as a deserialization target.
      /// </summary>
      public int[] PrmDataValues { get; set; }

       /// <summary>
      /// The PRM data values. Either this or PrmDataValues is accetpable as a deserialization target.
      /// </summary>
      public string[] PrmDataValuesAsString { get; set; }

    }
  }
}
