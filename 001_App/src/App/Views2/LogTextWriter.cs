/*
 * Text writer that sends each WriteLine string to the script explorer's log on the UI thread, and
 * only WriteLine(string) is supported.
 */
using System;
using System.IO;
using System.Text;
using Avalonia.Threading;

namespace App.Views2;

public class LogTextWriter : TextWriter
{
	private StringBuilder buffer = new StringBuilder();

	public override Encoding Encoding => Encoding.Default;

	public override void Write(char d)
	{
		throw new NotImplementedException();
	}

	public override void Write(string d)
	{
		throw new NotImplementedException();
	}

	public override void WriteLine(string d)
	{
		buffer.Append(d);
		DispatchBuffer();
	}

	private void DispatchBuffer()
	{
		Dispatcher.UIThread.Invoke(WriteBufferToLog);
		// The buffer is cleared only after the blocking Invoke, because WriteBufferToLog reads it
		// on the UI thread.
		buffer.Clear();
	}

	private void WriteBufferToLog()
	{
		global::Views.ScriptExplorerView.Instance.AppendLog(buffer.ToString());
	}
}
