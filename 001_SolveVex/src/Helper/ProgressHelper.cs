/*
 * Relays state text, messages and progress percentages from any caller to subscribers through one
 * shared instance: each setter queues the value, then a thread-pool task takes one queued item and
 * raises the matching event, so handlers run off the caller's thread.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace SolveVex.Helper
{
	using System;
	using System.Collections.Concurrent;

	public class ProgressHelper
	{
		/// <summary>
		/// Created on the first GetInstance call and shared afterwards.
		/// </summary>
		private static ProgressHelper _instance;
		private readonly ConcurrentQueue<string> _stateQueue = new ConcurrentQueue<string>();
		private readonly ConcurrentQueue<string> _messageQueue = new ConcurrentQueue<string>();
		private readonly ConcurrentQueue<int> _progressQueue = new ConcurrentQueue<int>();

		public string LogFileName { get; set; } = "";
		public Stopwatch StopWatch { get; } = new Stopwatch();

		private ProgressHelper()
		{

		}

		public static ProgressHelper GetInstance()
		{
			return _instance ?? (_instance = new ProgressHelper());
		}


		public event Action<string> OnStateInfo;
		public event Action<string> OnMessage;
		public event Action<int> OnProgress;

		public void SetMessage(string message)
		{
			_messageQueue.Enqueue(message);

			// Each call starts one task that dequeues one item; with no subscriber the item is
			// still removed and dropped.
			Task.Run(() =>
			{
				if (_messageQueue.TryDequeue(out string messageToSend))
				{
					OnMessage?.Invoke(messageToSend);
				}
			});
			
		}

		/// <summary>
		/// The percentage is passed on unchecked, so any int reaches handlers.
		/// </summary>
		public void SetProgress(int percentage)
		{
			_progressQueue.Enqueue(percentage);

			Task.Run(() =>
			{
				if (_progressQueue.TryDequeue(out int progressValue))
				{
					OnProgress?.Invoke(progressValue);
				}
			});
			
			
		}

		public void SetStateInfo(string state)
		{
			_stateQueue.Enqueue(state);

			Task.Run(() =>
			{
				if (_stateQueue.TryDequeue(out string stateInfo))
				{
					OnStateInfo?.Invoke(stateInfo);
				}
			});

		}
	}
}
