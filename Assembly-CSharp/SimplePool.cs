using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// A fixed number of worker threads that run queued tasks in the order they were queued; a pool
/// of one thread runs its tasks one after another. The threads start with Start or with the first
/// task, and start again after StopThreads when more work comes.
/// </summary>
public class SimplePool
{
	private class QueuedTask
	{
		public object arg;
		public Action<object> action;
	}

	// Each set of threads watches its own flag, so threads left behind by StopThreads(false) end
	// after their current task while a new set serves the queue.
	private class Crew
	{
		public bool stop;
		public List<Thread> threads = new List<Thread>();
	}

	private int numThreads;
	private Action<object> handler;
	private Queue<QueuedTask> tasks = new Queue<QueuedTask>();
	private object queueLock = new object();
	private Crew crew;

	public SimplePool(int numThreads)
	{
		this.numThreads = Math.Max(1, numThreads);
	}

	/// <summary>
	/// Sets the handler for tasks queued without their own (null allowed) and starts the threads if
	/// they are not running.
	/// </summary>
	public void Start(Action<object> handler)
	{
		lock (queueLock)
		{
			this.handler = handler;
			StartThreads();
		}
	}

	/// <summary>
	/// The task is given to the handler passed to Start.
	/// </summary>
	public void EnqueueTask(object task)
	{
		Enqueue(task, null);
	}

	public void EnqueueTask(object task, Action<object> action)
	{
		Enqueue(task, action);
	}

	public void EnqueueTask(object task, Boo.Lang.ICallable callable)
	{
		Enqueue(task, delegate(object arg) { callable.Call(new object[] { arg }); });
	}

	public void EnqueueTask(Action action)
	{
		Enqueue(null, delegate(object arg) { action(); });
	}

	/// <summary>
	/// Drops the tasks still waiting; a task already running finishes.
	/// </summary>
	public void CancelTasks()
	{
		lock (queueLock)
		{
			tasks.Clear();
		}
	}

	/// <summary>
	/// Drops the waiting tasks and ends the threads once their current task is done; wait blocks
	/// until they have ended.
	/// </summary>
	public void StopThreads(bool wait)
	{
		Crew stopped;
		lock (queueLock)
		{
			tasks.Clear();
			stopped = crew;
			crew = null;
			if (stopped == null)
				return;
			stopped.stop = true;
			Monitor.PulseAll(queueLock);
		}
		if (wait)
		{
			foreach (Thread t in stopped.threads)
			{
				if (t != Thread.CurrentThread)
					t.Join();
			}
		}
	}

	private void Enqueue(object arg, Action<object> action)
	{
		QueuedTask task = new QueuedTask();
		task.arg = arg;
		task.action = action;
		lock (queueLock)
		{
			StartThreads();
			tasks.Enqueue(task);
			Monitor.Pulse(queueLock);
		}
	}

	// Called with queueLock held.
	private void StartThreads()
	{
		if (crew != null)
			return;
		Crew c = new Crew();
		crew = c;
		for (int i = 0; i < numThreads; i++)
		{
			Thread t = new Thread(delegate() { Work(c); });
			t.IsBackground = true;
			t.Name = "SimplePool worker " + i;
			c.threads.Add(t);
			t.Start();
		}
	}

	private void Work(Crew c)
	{
		while (true)
		{
			QueuedTask task;
			Action<object> action;
			lock (queueLock)
			{
				while (!c.stop && tasks.Count == 0)
					Monitor.Wait(queueLock);
				if (c.stop)
					return;
				task = tasks.Dequeue();
				action = task.action != null ? task.action : handler;
			}
			try
			{
				if (action != null)
					action(task.arg);
				else
					SimpleThreadPool.Log("SimplePool: no handler for task " + task.arg);
			}
			catch (Exception e)
			{
				SimpleThreadPool.Log("Exception in pool task: " + e);
			}
		}
	}
}
