/*
 * Turns the entries held by a MemoryLogger into display rows for a message window and offers copy
 * and clear commands over them. Update and UpdateLevel read the logger's entries, wrap each
 * non-null one in the nested LogEntry and replace LogEntries with a new collection. They then
 * raise a change notice for LogEntries, so bindings pick up the new instance. LogEntry picks an
 * icon by level, keeps only the first line of the message and wraps the full text into a tooltip.
 * Copy works from the rows on screen, while Clear acts on the logger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using EcResources.Logger;
using EcViewResources;

namespace EcViewModel
{
	/// <summary>
	/// CoE messege window's ViewModel.
	/// </summary>
	public class CoeMessageWindowViewModel : ViewModelBase
	{
		private readonly MemoryLogger _logger;

		private RelayCommand _copyCommand;

		private RelayCommand _clearCommand;

		/// <summary>
		/// Created on first access and reused afterwards; it can run only while at least one row is
		/// shown.
		/// </summary>
		public ICommand CopyCommand
		{
			get {
				return this._copyCommand
					?? (this._copyCommand = new RelayCommand(param => this.Copy(), param => this.CanCopy));}
		}

		public ICommand ClearCommand
		{
			get {
				return this._clearCommand
					?? (this._clearCommand = new RelayCommand(param => this.Clear(), param => this.CanClear));}
		}

		/// <summary>
		/// GetCanCopy.
		/// </summary>
		public bool CanCopy { get { return 0 < this.LogEntries.Count; } }

		/// <summary>
		/// GetCanClear.
		/// </summary>
		public bool CanClear { get { return 0 < this.LogEntries.Count; } }

		/// <summary>取得したログ実体</summary>
		public ObservableCollection<LogEntry> LogEntries { get; set; }

		/// <summary>
		/// MessageWindow コンストラクタ
		/// </summary>
		public CoeMessageWindowViewModel(MemoryLogger logger)
		{
			// When AssertArgument returns true the constructor stops here, leaving LogEntries and
			// the logger unset and Visibility unchanged.
			if (EcResources.Logger.InternalError.AssertArgument(logger != null, "CoeMessageWindowViewModel: logger is null."))
				return;

			this.LogEntries = new ObservableCollection<LogEntry>();
			this._logger = logger;
			this.Visibility = Visibility.Collapsed;	//とりあえず非表示で初期化
		}

		/// <summary>CoE携帯のメッセージデータを更新する</summary>
		public void Update()
		{
			// Rebuilds nothing unless the logger reports a change, so calling this often costs
			// little.
			if (!this._logger.WasChanged())
				return;
			EcResources.Logger.LogEntry[] entries = this._logger.GetEntries();
			ObservableCollection<LogEntry> messages = new ObservableCollection<LogEntry>();

			foreach (var entry in entries)
			{
				if(entry != null)
					messages.Add(new LogEntry(entry));
			}

			this.LogEntries = messages;
			// LogEntries is a plain auto-property, so without this notice the view would keep
			// showing the old collection.
			this.OnPropertyChanged("LogEntries");
		}

		/// <summary>
		/// 指定レベル以上のメッセージデータを更新する
		/// </summary>
		public void UpdateLevel(LogLevel level)
		{
			// Unlike Update, this always rebuilds and keeps entries whose level compares greater
			// than or equal to the given level by enum value.
			EcResources.Logger.LogEntry[] entries = this._logger.GetEntries();
			ObservableCollection<LogEntry> messages = new ObservableCollection<LogEntry>();

			foreach (EcResources.Logger.LogEntry entry in entries)
			{
				if (entry != null)
				{
					if (entry.LogLevel >= level)
					{
						messages.Add(new LogEntry(entry));
					}
				}
			}

			this.LogEntries = messages;
			this.OnPropertyChanged("LogEntries");
		}

		/// <summary>
		/// Execute the "Copy" command.
		/// </summary>
		public void Copy()
		{
			// Each row's source entry text is followed by CRLF; with no rows the clipboard gets an
			// empty string.
			var text = "";
			foreach (var entry in this.LogEntries)
			{
				text += entry.Param.ToString();
				text += "\r\n";
			}
			EcClipboardManager.Instance.SetText(text);
		}

		/// <summary>
		/// Execute the "Clear" command.
		/// </summary>
		public void Clear()
		{
			// LogEntries is not touched here; the rows stay visible until Update or UpdateLevel
			// rebuilds them.
			this._logger.Clear();
		}

		/// <summary>
		/// 表示用ログエントリ
		/// </summary>
		public class LogEntry
		{
			public LogEntry(EcResources.Logger.LogEntry logEntry)
			{
				switch (logEntry.LogLevel)
				{
					// Any level other than EWarn, EInfo and EDebug falls back to the error icon.
					default:
						this.Icon = EcIconManager.Instance["error.png"];
						break;
					case EcResources.Logger.LogLevel.EWarn:
						this.Icon = EcIconManager.Instance["warn.png"];
						break;
					case EcResources.Logger.LogLevel.EInfo:
						this.Icon = EcIconManager.Instance["info.png"];
						break;
					case EcResources.Logger.LogLevel.EDebug:
						this.Icon = EcIconManager.Instance["bug.png"];
						break;
				}
				this.LogLevel = logEntry.LogLevelName;
				this.Time = logEntry.Time.ToString("HH:mm:ss");
				this.Protocol = logEntry.Protocol;
				this.Slave = logEntry.Slave;
				this.Message = logEntry.Msg;
				// The row shows only the text before the first newline, while the tooltip keeps
				// every line.
				if (this.Message.IndexOf('\n') != -1)
					this.Message = this.Message.Substring(0, this.Message.IndexOf('\n'));
				this.ToolTip = SplitMsg(logEntry.Msg, 120);
				this.Param = logEntry;
			}

			private static string SplitMsg(string msg, int chars)
			{
				var list = new List<string>();
				foreach (var s in msg.Split('\n'))
				{
					list.AddRange(SplitLine(s, chars));
				}

				var t = "";
				foreach (var s in list)
				{
					// A separator is added only once t has text, so leading empty lines are
					// dropped.
					if (0 < t.Length)
						t += "\n";
					t += s;
				}
				return t;
			}

			private static string[] SplitLine(string msg, int chars)
			{
				// A line exactly chars long also comes back whole, because the loop below does not
				// run.
				if (msg.Length < chars)
					return new[] { msg };

				string s = msg;

				List<string> list = new List<string>();
				while (chars < s.Length)
				{
					// Breaks after the last space within the first chars characters, or hard-cuts
					// at chars if there is none. With chars 10, "hello world foo" gives "hello"
					// and "world foo".
					int analyzesIdx = s.Substring(0, chars).LastIndexOf(' ');
					if (analyzesIdx == -1)
						analyzesIdx = chars;
					else
						analyzesIdx++;
					string m = s.Substring(0, analyzesIdx);
					s = s.Substring(analyzesIdx);
					list.Add(m.TrimEnd());
				}
				if (0 < s.Length)
					list.Add(s);

				return list.ToArray();
			}

			/// <summary>
			/// BitmapImageとしてアイコンを取得
			/// </summary>
			public System.Windows.Media.Imaging.BitmapImage Icon { get; set; }

			/// <summary>
			/// ログレベル
			/// </summary>
			public string LogLevel { get; set; }

			/// <summary>
			/// ログ発生時間
			/// </summary>
			public string Time { get; set; }

			/// <summary>
			/// プロトコル
			/// </summary>
			public string Protocol { get; set; }

			/// <summary>
			/// スレーブ
			/// </summary>
			public string Slave { get; set; }

			/// <summary>
			/// メッセージ文字列
			/// </summary>
			public string Message { get; set; }

			/// <summary>
			/// ツールチップ文字列
			/// </summary>
			public string ToolTip { get; set; }

			/// <summary>
			/// logEntry*型変数
			/// </summary>
			public EcResources.Logger.LogEntry Param { get; set; }
		}
	}
}
