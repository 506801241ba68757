using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace calraTia.Internal
{
	/// <summary>
	/// Renders one page of a PDF to PNG by running an external utility and piping its standard
	/// output to the caller's stream.
	/// </summary>
	internal class PdfRenderer
	{
		#region statics

		private static string s_PdfRenderingUtilityPath;

		/// <summary>
		/// Set PDF rendering utility path globally.
		/// </summary>
		/// <param name="path">Path to the executable.</param>
		public static void SetPdfRenderingUtilityPath(string path)
		{
			s_PdfRenderingUtilityPath = path;
		}

		#endregion


		/// <summary>
		/// The static path is copied when the instance is built. Calling SetPdfRenderingUtilityPath
		/// later affects only renderers created afterwards.
		/// </summary>
		private readonly string _PdfRenderingUtilityPath = s_PdfRenderingUtilityPath;


		#region public Properties

		/// <summary>
		/// Get or set the maximum timeout for the rendering process.
		/// </summary>
		public int? ExecutionTimeout { get; set; }

		#endregion


		#region public Render()

		/// <summary>
        /// Render PDF document using file path.
		/// </summary>
        /// <param name="filePath">Path to the PDF file to render.</param>
		/// <param name="outputStream">Stream where to save the resulting PNG file.</param>
		/// <param name="page">Page number (has to be > 0).</param>
		/// <param name="scaleTo">Width in pixels for the output image.</param>
		public void Render(string filePath, Stream outputStream, int page, int scaleTo)
		{
			if (filePath == null) throw new ArgumentNullException("filePath");
			if (filePath == string.Empty) throw new ArgumentException("Argument filePath must not be empty.");
			if (filePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0) throw new ArgumentException("Argument filePath contains invalid characters");

			Render(filePath, null, outputStream, page, scaleTo);
		}

		/// <summary>
        /// Render PDF document using input stream.
		/// </summary>
        /// <param name="inputStream"></param>
        /// <param name="outputStream"></param>
		/// <param name="page">Page number (has to be > 0).</param>
		/// <param name="scaleTo">Width in pixels for the output image.</param>
        public void Render(Stream inputStream, Stream outputStream, int page, int scaleTo)
        {
            if (inputStream == null) throw new ArgumentNullException("inputStream");

            Render(null, inputStream, outputStream, page, scaleTo);
        }
        
        /// <summary>
        /// Exactly one of inputFile and inputStream is used. A non-empty file path goes on the
        /// command line, otherwise the PDF is fed through stdin.
        /// </summary>
        private void Render(string inputFile, Stream inputStream, Stream outputStream, int page, int scaleTo)
        {
			if (outputStream == null) throw new ArgumentNullException("outputStream");
			if (page < 1) throw new ArgumentOutOfRangeException("page");
			if (!File.Exists(_PdfRenderingUtilityPath)) throw new FileNotFoundException("PDF rendering utility not found: " + _PdfRenderingUtilityPath);

			// create execution arguments
			string arguments = string.Format("-png -f {0} -l {0} -scale-to {1}", page, scaleTo);
            // For page 3 and scaleTo 800 the arguments are "-png -f 3 -l 3 -scale-to 800". First
            // and last page are equal, so one page is rendered.
            bool printFile = !string.IsNullOrEmpty(inputFile);
            if (printFile)
                arguments = arguments + " \"" + inputFile.Replace('\\', Path.DirectorySeparatorChar) + "\"";

			// execute the pdf rendering utility to render files
			Process process = Process.Start(
				new ProcessStartInfo(_PdfRenderingUtilityPath, arguments)
				{
					WindowStyle = ProcessWindowStyle.Hidden,
					CreateNoWindow = true,
					UseShellExecute = false,
					WorkingDirectory = Path.GetDirectoryName(_PdfRenderingUtilityPath),
					RedirectStandardInput = !printFile,
					RedirectStandardOutput = true,
					RedirectStandardError = true
				});

			StdErrorData errorData = new StdErrorData();
			process.ErrorDataReceived += errorData.Process_ErrorDataReceived;
			// Stderr is drained asynchronously so a full error pipe cannot stall the utility. The
			// collected text goes into the exit-code exception.
			process.BeginErrorReadLine();

			AsyncStreamCopy inputStreamWriter = null;
			if (!printFile)
			{
				inputStreamWriter = new AsyncStreamCopy(inputStream, process.StandardInput.BaseStream);
				inputStreamWriter.Start();
			}

			// Stdout copying starts before waiting on stdin. The utility can then emit output
			// while still reading input, and neither pipe fills up and blocks the other.
			AsyncStreamCopy outputStreamReader = new AsyncStreamCopy(process.StandardOutput.BaseStream, outputStream);
			outputStreamReader.Start();

			if (!printFile)
			{
				inputStreamWriter.WaitForFinish(null);
				// Closing stdin marks the end of the PDF data for the utility.
				process.StandardInput.Close();
			}

			// wait for the process to finish
			if (ExecutionTimeout != null)
			{
				// The timeout is applied once to the process exit and again to the stdout copy.
				// With 5000 ms the total wait can reach 10 seconds.
				process.WaitForExit(ExecutionTimeout.Value);
				if (!process.HasExited)
				{
					process.Kill();
					outputStreamReader.Abort();
					process.Close();
                    throw new Exceptions.PdfRenderingException("Rendering process did not exit after specified timeout.");
				}

				if (!outputStreamReader.WaitForFinish(ExecutionTimeout.Value))
				{
					outputStreamReader.Abort();
					process.Close();
                    throw new Exceptions.PdfRenderingException("StdOut reader did not exit after specified timeout.");
				}
			}
			else
			{
				process.WaitForExit();
				outputStreamReader.WaitForFinish(null);
			}

			// check processes exit code
			int exitCode = process.ExitCode;
			// A non-zero exit code is reported before any copy error.
			if (exitCode != 0)
			{
				process.Close();
                throw new Exceptions.PdfRenderingException(string.Format("Rendering process finished with error code {0}\r\n{1}", exitCode, errorData.GetMessage()));
			}

			// a failed copy of the input or output leaves the image incomplete
			Exception copyError = outputStreamReader.Error ?? (inputStreamWriter != null ? inputStreamWriter.Error : null);
			if (copyError != null)
			{
				process.Close();
				throw new Exceptions.PdfRenderingException("Copying the rendering process's data failed: " + copyError.Message);
			}

			process.Close();
        }

		#endregion


		/// <summary>
		/// Collects stderr lines. A null Data marks the end of the stream and is skipped.
		/// </summary>
		private class StdErrorData
		{
			private StringBuilder message = new StringBuilder();

			public void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
			{
				if (e.Data != null)
				{
					message.AppendLine(e.Data);
				}
			}

			public string GetMessage()
			{
				return message.ToString();
			}
		}

		/// <summary>
		/// Copies one stream into another on its own thread, and each instance can be started only
		/// once. Exceptions are stored in Error rather than thrown, so callers check Error after
		/// waiting.
		/// </summary>
		private class AsyncStreamCopy
		{
			private const int BUFSIZE = 0x10000; // 64K

			private readonly Stream _InputStream;
			private readonly Stream _OutputStream;
			private Thread _CopyThread;

			/// <summary>
			/// The error that ended the copying, or null.
			/// </summary>
			public Exception Error { get; private set; }

			/// <summary>
			/// Create new asynchronous stream copier.
			/// </summary>
			/// <param name="inputStream">Input stream.</param>
			/// <param name="outputStream">Output stream.</param>
			public AsyncStreamCopy(Stream inputStream, Stream outputStream)
			{
				if (inputStream == null) throw new ArgumentNullException("inputStream");
				if (outputStream == null) throw new ArgumentNullException("outputStream");

				this._InputStream = inputStream;
				this._OutputStream = outputStream;
			}

			/// <summary>
			/// Start the copying process.
			/// </summary>
			public void Start()
			{
				if (_CopyThread == null)
				{
					_CopyThread = new Thread(RunTask);
					_CopyThread.Start();
				}
				else
				{
					throw new Exception("This reader is already running!");
				}
			}

			public void Abort()
			{
				_CopyThread.Abort();
			}

			/// <summary>
			/// Wait for the copying process to finish.
			/// </summary>
			/// <param name="timeoutMilliseconds">Timeout in mseconds, or null to wait without a timeout.</param>
			/// <returns>True if the process ended without timeout, false otherwise.</returns>
			public bool WaitForFinish(int? timeoutMilliseconds)
			{
				// Null waits indefinitely and then always returns true.
				if (timeoutMilliseconds.HasValue)
					return _CopyThread.Join(timeoutMilliseconds.Value);
				else
				{
					_CopyThread.Join();
					return true;
				}
			}

			private void RunTask()
			{
				try
				{
					byte[] buffer = new byte[BUFSIZE];
					int bytes;

					// copy the data until there is something to copy
					while ((bytes = _InputStream.Read(buffer, 0, buffer.Length)) > 0)
					{
						// The loop ends when Read returns 0. Neither stream is closed here, so the
						// caller closes stdin.
						_OutputStream.Write(buffer, 0, bytes);
					}
				}
				catch (Exception e)
				{
					// Stored instead of rethrown, so the thread ends quietly.
					Error = e;
				}
			}
		}
	}
}
