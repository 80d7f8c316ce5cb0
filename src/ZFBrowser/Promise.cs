/*
 * Holds a result that settles once, to a value or an exception; handlers queued while pending run
 * in the order added, inside the Resolve or Reject call. Then builds a new promise that passes on
 * the value or the first exception, Done rethrows a rejection, ToWaitFor lets a coroutine poll it,
 * and All gathers several into one array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser {
	public class Promise<T> {
		enum State { Pending, Resolved, Rejected }

		State state;
		T value;
		Exception error;
		List<Action> handlers = new List<Action>();

		public void Resolve(T value) {
			this.value = value;
			Settle(State.Resolved);
		}

		public void Reject(Exception error) {
			this.error = error;
			Settle(State.Rejected);
		}

		void Settle(State to) {
			// Only the first settle counts; later calls leave the state and the queued handlers
			// alone.
			if (state != State.Pending) return;
			state = to;
			foreach (var handler in handlers) handler();
			handlers.Clear();
		}

		// A handler added after the promise settles runs at once.
		void Handle(Action<T> resolved, Action<Exception> rejected) {
			// The state is read when the action runs, so one action serves both the queued and the
			// already-settled case.
			Action run = () => {
				if (state == State.Rejected) rejected(error);
				else resolved(value);
			};
			if (state == State.Pending) handlers.Add(run);
			else run();
		}

		public Promise<T> Then(Action<T> onResolved) {
			var next = new Promise<T>();
			// The handler's value is passed on unchanged; if the handler throws, next is rejected
			// instead, and a later Then on next skips its handler.
			Handle(v => {
				try {
					onResolved(v);
				} catch (Exception e) {
					next.Reject(e);
					return;
				}
				next.Resolve(v);
			}, next.Reject);
			return next;
		}

		public Promise<TNext> Then<TNext>(Func<T, Promise<TNext>> onResolved) {
			var next = new Promise<TNext>();
			Handle(v => {
				Promise<TNext> inner;
				try {
					inner = onResolved(v);
				} catch (Exception e) {
					next.Reject(e);
					return;
				}
				// next settles when the returned promise does, taking its value or its exception.
				inner.Handle(next.Resolve, next.Reject);
			}, next.Reject);
			return next;
		}

		public void Done() {
			// A rejection is rethrown with its original stack: at once if already rejected,
			// otherwise from inside the later Reject call.
			Handle(v => { }, ExceptionDispatchInfo.Throw);
		}

		public CustomYieldInstruction ToWaitFor() {
			return new Wait(this);
		}

		class Wait : CustomYieldInstruction {
			readonly Promise<T> promise;
			public Wait(Promise<T> promise) { this.promise = promise; }
			public override bool keepWaiting {
				get {
					// A rejection surfaces in the coroutine that polls this, not as a finished
					// wait.
					if (promise.state == State.Rejected) ExceptionDispatchInfo.Throw(promise.error);
					return promise.state == State.Pending;
				}
			}
		}

		public T Value {
			get {
				if (state != State.Resolved) throw new InvalidOperationException("The promise is not resolved.");
				return value;
			}
		}

		public static Promise<IEnumerable<T>> All(params Promise<T>[] promises) {
			var all = new Promise<IEnumerable<T>>();
			var values = new T[promises.Length];
			// Counts down as inputs resolve; each writes its own slot, so the result keeps the
			// given order whatever order they settle in.
			int left = promises.Length;
			// With no promises nothing would ever count down, so the empty array is resolved at
			// once.
			if (left == 0) all.Resolve(values);
			for (int i = 0; i < promises.Length; i++) {
				// A copy of i gives each handler its own slot; the loop variable is shared by
				// every lambda.
				int index = i;
				promises[i].Handle(v => {
					values[index] = v;
					if (--left == 0) all.Resolve(values);
				}, all.Reject);
			}
			return all;
		}
	}
}
