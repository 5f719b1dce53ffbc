/*
 * Turns objects into text made of the type's full name, a separator and XML, and turns such text
 * back into objects, keeping one XmlSerializer per type name in a list cache. Serialize builds or
 * finds a serializer from the runtime Type. Deserialize reads the name before the first ';' and
 * resolves it through SerializerFromTypeName, which can build a serializer from the name alone.
 * The shared instance fills the cache for a fixed set of types when it is first created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Linq;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
	/// <summary>
	/// Серилазиатор для данных конфигурации
	/// </summary>
	public class EcTypeSerializer
	{
#region Singlton
		private static EcTypeSerializer instance;
		public static EcTypeSerializer Instance
		{
			get
			{
				// Created on first access; the constructor runs LoadAllTypes, so that first access
				// also builds every preloaded serializer.
				return EcTypeSerializer.instance ?? (EcTypeSerializer.instance = new EcTypeSerializer());
			}
		}
#endregion

		/// <summary>
		/// Хранилище уже созданных серилазиуемых объектов
		/// </summary>
		readonly List<TypeSerializerCacheEntry> cache = new List<TypeSerializerCacheEntry>();

		private EcTypeSerializer()
		{
			this.LoadAllTypes();
		}

		public string Serialize(object toSerialize)
		{
			var serializer = this.SerializerFromType(toSerialize.GetType());
			// Null only after SerializerFromType failed and logged; the caller then gets null
			// instead of text.
			if (serializer == null)
			{
				return null;
			}

			using (var sw = new StringWriter())
			{
				serializer.Serialize(sw, toSerialize);
				// The type name leads the text so Deserialize can pick the matching serializer;
				// the XML follows the separator from Fe().
				return toSerialize.GetType().FullName + AppStrings.ResourceStrings.Fe() + sw;
			}
		}

		public object Deserialize(string toDeserialize)
		{
			// Splits at the first ';': for "A.B;<x/>" the name is "A.B" and the data is "<x/>", so
			// any later ';' in the XML stays in the data. Without a ';', IndexOf gives -1 and
			// Substring throws ArgumentOutOfRangeException.
			var name = toDeserialize.Substring(0, toDeserialize.IndexOf(';'));
			var data = toDeserialize.Substring(toDeserialize.IndexOf(';') + 1);
			var serializer = SerializerFromTypeName(name);

			using (var sr = new StringReader(data))
			{
				return serializer.Deserialize(sr);
			}
		}

		/// <summary>
		/// Метод предварительно создает все типы поддерживаемые конвертором
		/// </summary>
		public void LoadAllTypes()
		{
			foreach (var current in new List<Type>
			{
				typeof(string),
				typeof(bool),
				typeof(uint),
				typeof(EcConfiguration.ECATConfiguration),
				typeof(EcDeviceCfgSettings.DeviceSettings),
				typeof(EcDevice.DeviceTree),
				typeof(EcDeviceCfgGroups.Group),
				typeof(EcDeviceCfgTraceData.Variable),
				typeof(EcSlaveCfgSettings.SlaveSettings),
				typeof(EcSlaveCfgCoe.InitCmd),
				typeof(EcSlaveCfgPdo.Pdo),
				typeof(EcSlaveCfgPdo.PdoEntry),
				typeof(EcSlaveCfgAoe.InitCmd),
				typeof(EcSlaveCfgDc.DcSettings),
				typeof(EcSlaveCfgEoe.EoeSettings),
				typeof(EcSlaveCfgMdp.MdpSettings)
			})
			{
				// The return value is ignored, because this call only fills the cache; a type that
				// fails is logged and tried again on its next request.
				this.SerializerFromType(current);
			}
		}

		/// <summary>
		/// Метод создает xml сериализатор
		/// </summary>
		public XmlSerializer SerializerFromType(Type toSerialize)
		{
			try
			{
				var entry = cache.FirstOrDefault(p => p.TypeName.Equals(toSerialize.FullName));
				if (entry != null)
				{
					return entry.Serializer;
				}

				// Запускаем создание ХМЛ сериализатора
				var serializer = XmlSerializer.FromTypes(
						new[]
						{
							toSerialize
						})[0];

				// Добавляем в хранилище уже созданных серилазиаторов
				cache.Add(
						new TypeSerializerCacheEntry
						{
							Serializer = serializer,
							TypeName = toSerialize.FullName
						});

				return serializer;
			}
			catch (Exception exception)
			{
				// Logged, not rethrown; nothing is cached, so the next request for the type builds
				// again.
				EcResources.Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.vS(), exception);
			}

			return null;
		}

		XmlSerializer SerializerFromTypeName(string typeName)
		{
			// Keyed by the name exactly as given, so it shares entries with SerializerFromType
			// when the name is a FullName.
			var entry = cache.FirstOrDefault(p => p.TypeName.Equals(typeName));
			if (entry != null)
			{
				return entry.Serializer;
			}

			object data;
            // These names map to a sample value whose runtime type picks the serializer: uint,
            // int, bool, the type of N()'s result, and a byte array.
            if (typeName.Equals(AppStrings.ResourceStrings.VH()))
            {
                data = (uint)0;
            }
            else if (typeName.Equals(AppStrings.ResourceStrings.Vi()))
            {
                data = 0;
            }
            else if (typeName.Equals(AppStrings.ResourceStrings.VJ()))
            {
                data = false;
            }
            else if (typeName.Equals(AppStrings.ResourceStrings.Jv()))
            {
                data = AppStrings.ResourceStrings.N();
            }
            else if (typeName.Equals(AppStrings.ResourceStrings.JW()))
            {
                data = new byte[0] { };
            }
            else
            {
                // Other names are looked up only in the executing assembly; an unknown name gives
                // null, and there is no catch here.
                data = System.Reflection.Assembly.GetExecutingAssembly().CreateInstance(typeName);
            }

			if (data == null)
			{
				return null;
			}

			// Запускаем создание ХМЛ сериализатора
			var serializer = XmlSerializer.FromTypes(
					new[]
					{
						data.GetType()
					})[0];

			// Добавляем в хранилище уже созданных серилазиаторов
			cache.Add(
					new TypeSerializerCacheEntry
					{
						Serializer = serializer,
						TypeName = typeName
					});

			return serializer;
		}

		/// <summary>
		/// Тело Xml Сериализатора
		/// </summary>
		class TypeSerializerCacheEntry
		{
			private string typeName;
			/// <summary>
			/// Полное имя типа
			/// </summary>
			public string TypeName
			{
				get { return this.typeName; }
				set { this.typeName = value; }
			}

			private XmlSerializer serializer;
			/// <summary>
			/// Созданный ХМЛ сериализатор
			/// </summary>
			public XmlSerializer Serializer
			{
				get { return this.serializer; }
				set { this.serializer = value; }
			}
		}
	}
}
