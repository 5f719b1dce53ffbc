/*
 * Hashes a string to 32 bits: null gives 0; otherwise each UTF-16 char is XORed in, then
 * multiplied.
 */
namespace Topology
{
	internal static class NameHash
	{
		/// <summary>
		/// Вычисление хэша строки
		/// </summary>
		internal static uint Compute(string text)
		{
			uint result = 0u;
			if (text != null)
			{
				result = 2166136261u;
				for (var i = 0; i < text.Length; i++)
				{
					result = ((uint)text[i] ^ result) * 16777619u;
				}
			}
			return result;
		}
	}
}
