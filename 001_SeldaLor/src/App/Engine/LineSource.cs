/*
 * Holds a text's lines in memory. It is built only by the two factories, each of which returns
 * null instead of throwing when reading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace App.Engine
{
	internal class LineSource
	{
		private LineSource(IList<string> lines)
		{
			this.Lines = lines;
		}

		/// <summary>
		/// Returns the stored list itself, not a copy.
		/// </summary>
		public IList<string> Lines
		{
			get
			{
				return this.lines;
			}
			private set
			{
				this.lines = value;
			}
		}

		public static LineSource FromFile(string path)
		{
			LineSource result;
			try
			{
				result = new LineSource(new List<string>(File.ReadAllLines(path)));
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Reads to the end of the stream. Disposing the StreamReader also closes the stream it
		/// wraps.
		/// </summary>
		public static LineSource FromStream(Stream stream)
		{
			LineSource result;
			try
			{
				List<string> list = new List<string>();
				using (StreamReader streamReader = new StreamReader(stream))
				{
					string item;
					while ((item = streamReader.ReadLine()) != null)
					{
						list.Add(item);
					}
				}
				result = new LineSource(list);
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		private IList<string> lines;
	}
}
