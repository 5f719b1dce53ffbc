using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Remoting;
using EcResources;
#if VERSION_4
using System.Security.AccessControl;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
#endif

namespace EcEniEngine
{
	public class EcProgressBar : IDisposable
	{
		private class EcProgressData
		{
			int m_Value = 0;
			int m_Maximum = 0;

			public int Value
			{
				get { return m_Value; }
				set { m_Value = value; }
			}

			public int Maximum
			{
				get { return m_Maximum; }
				set { m_Maximum = value; }
			}
		}

		private static readonly List<EcProgressData> m_ProgressList = new List<EcProgressData>();

		private readonly int m_ProgressIndex;

		private EcProgressBar(int max)
		{
			if (EcProgress.Current == null) return;

			if (m_ProgressList.Count == 0) EcProgress.Current.UseProgress(0, 100);

			EcProgressData ProgressData = new EcProgressData();
			ProgressData.Maximum = max;
			m_ProgressList.Add(ProgressData);
			m_ProgressIndex = m_ProgressList.Count - 1;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing) return;

			if (!(EcProgress.Current == null))
			{
				while (m_ProgressList.Count > m_ProgressIndex) m_ProgressList.RemoveAt(m_ProgressList.Count - 1);
			}
		}

		static public EcProgressBar Create(int max)
		{
			return new EcProgressBar(max);
		}

		public static bool WasCancelPressed()
		{
			return (EcProgress.Current != null) && EcProgress.Current.CancelPressed();
		}

		public void EnableLongTimeNotification()
		{
			if (EcProgress.Current == null) return;

			EcProgress.Current.EnableLongTimeNotification();
		}

		private EcProgressData CurrentProgressData()
		{
			if (EcProgress.Current == null) return null;

			if (m_ProgressList.Count != (m_ProgressIndex + 1)) return null;

			if (EcResources.Logger.InternalError.Assert(m_ProgressList[m_ProgressList.Count - 1].Value <= m_ProgressList[m_ProgressList.Count - 1].Maximum, "Aktueller Fortschrittswert > Maximum")) return null;

			return m_ProgressList[m_ProgressList.Count - 1];
		}

		public bool Set(int value)
		{
			EcProgressData ProgressData = CurrentProgressData();
			if (ProgressData == null) return true;

			if (EcResources.Logger.InternalError.Assert(ProgressData.Value <= value, "Fortschritt > Maximum")) return true;

			ProgressData.Value = value;

			double iPos = 0.0;

			for (int i = m_ProgressList.Count - 1; i >= 0; --i)
			{
				EcProgressData ProgressDataTmp = m_ProgressList[i];
				double iOffset = 0.0;

				if (iPos > 0.0)
				{
					double iStep = 100.0 / ProgressDataTmp.Maximum;
					iOffset = iStep / 100.0 * iPos;
				}

				double iCur = (100.0 / ProgressDataTmp.Maximum) * ProgressDataTmp.Value;
				iPos = iCur + iOffset;
			}

			return EcProgress.Current.SetProgress((int)iPos);
		}

		public bool Update()
		{
			EcProgressData ProgressData = CurrentProgressData();
			if (ProgressData == null) return true;

			return Set(ProgressData.Value + 1);
		}
	}
}
