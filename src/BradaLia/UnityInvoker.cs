/*
 * Queues callbacks under a lock and runs them inside FixedUpdate of a single hidden instance that
 * isn't saved with scenes. CreateInvokerInstance has to run before Invoke, because Invoke reads
 * the static instance without checking it. Awake keeps the first instance and destroys any later
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BradaLia
{
	public class UnityInvoker : MonoBehaviour
	{
		class InvokeAndArgs
		{
			public Action<object> Callback;
			public System.Object Args;
		}

		private static readonly string Invoker_Name = "__Invoker";

		private static UnityInvoker s_Instance;



		void Awake()
		{
			if (s_Instance != null)
			{
				Destroy(this);
				return;
			}
			s_Instance = this;
		}


		public static void CreateInvokerInstance()
		{
			if (s_Instance != null)
				return;

			GameObject go = new GameObject(Invoker_Name);
			go.hideFlags = HideFlags.HideAndDontSave;
			go.AddComponent<UnityInvoker>();
		}

		public static void Invoke(Action<System.Object> callback, System.Object args)
		{
			InvokeAndArgs invoke = new InvokeAndArgs
			{
				Callback = callback,
				Args = args
			};

			lock (s_Instance.m_InvokeQueue)
			{
				s_Instance.m_InvokeQueue.Enqueue(invoke);
			}
		}



		Queue<InvokeAndArgs> m_InvokeQueue = new Queue<InvokeAndArgs>();

		void FixedUpdate()
		{
			// The loop drains every queued callback, including ones added during the drain. An
			// exception from a callback propagates and leaves the rest queued for the next
			// FixedUpdate.
			while (m_InvokeQueue.Count != 0)
			{
				try
				{
					InvokeAndArgs invoke;
					lock (m_InvokeQueue)
					{
						invoke = m_InvokeQueue.Dequeue();
					}
					invoke.Callback(invoke.Args);
				}
				catch (Exception)
				{
					throw;
				}
			}
		}
	}
}
