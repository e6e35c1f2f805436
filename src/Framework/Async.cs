using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// Coroutines started here belong to this singleton, so they stop if its GameObject is
    /// deactivated or destroyed and their callbacks then never run.
    /// </summary>
    public class Async : MonoSingleton<Async>
    {
        /// <summary>
        /// Performs an asynchronous task which runs until the donePredicate is true, and then runs
        /// the onCompleted action when the predicate condition is met
        /// </summary>
        public void Wait(
            Func<bool> donePredicate,
            Action onCompleted,
            YieldInstruction customYieldInstruction = null)
        {
            // StartCoroutine runs up to the first yield at once, so a predicate that is already
            // true fires onCompleted before Wait returns.
            StartCoroutine(WaitCoroutine(donePredicate, onCompleted, customYieldInstruction));
        }

        /// <summary>
        /// Performs an asynchronous action for each of the items in the iterable, and runs
        /// onCompleted when ALL items have finished being processed
        /// </summary>
        public void Each<T>(
            IEnumerable<T> items,
            AsyncActionSimple<T> itemAction,
            Action doneAction)
        {
            var completionTrackers = new List<Func<bool>>();
            foreach (T item in items)
            {
                // Declared inside the loop so each closure captures its own flag rather than one
                // shared by every item.
                bool done = false;
                completionTrackers.Add(() => done);
                // The tracker is registered before itemAction runs, so a completion invoked
                // synchronously is still seen.
                itemAction(item, () => { done = true; });
            }
            // With no items, or all completed synchronously, doneAction runs inside this call.
            StartCoroutine(ParallelCoroutine(completionTrackers, doneAction));
        }

        /// <summary>
        /// Runs the array of tasks in parallel and runs onCompleted when ALL tasks have run
        /// This asynchronous method has no concept of any tasks which may fail and hence never complete
        /// </summary>
        public void Parallel(
            IEnumerable<AsyncActionSimple> tasks,
            Action doneAction)
        {
            var completionTrackers = new List<Func<bool>>();
            foreach (var task in tasks)
            {
                bool done = false;
                completionTrackers.Add(() => done);
                task(() => { done = true; });
            }
            StartCoroutine(ParallelCoroutine(completionTrackers, doneAction));
        }

        /// <summary>
        /// Runs the array of tasks in parallel and runs onCompleted when ALL tasks have run
        /// If any of the provided tasks return false, onCompleted receives false
        /// </summary>
        public void ParallelWithResult(
            IEnumerable<AsyncAction<bool>> tasks,
            Action<bool> doneAction)
        {
            var completionTrackers = new List<Func<ParallelTaskState>>();
            foreach (var task in tasks)
            {
                ParallelTaskState state = ParallelTaskState.Pending;
                completionTrackers.Add(() => state);
                task((ok) =>
                {
                    // A second callback overwrites the state; the poll only sees the latest value.
                    state = ok ? ParallelTaskState.Succeeded : ParallelTaskState.Failed;
                });
            }

            // An empty task list completes immediately with true, because All over no trackers is
            // true.
            StartCoroutine(ParallelCoroutineWithResult(completionTrackers, doneAction));
        }

        private IEnumerator<YieldInstruction> ParallelCoroutine(
            List<Func<bool>> taskTrackers,
            Action doneAction)
        {
            // Polled once per frame; a task that never calls its completion keeps this coroutine
            // alive and doneAction never runs.
            while (taskTrackers.Any((taskDone) => !taskDone()))
            {
                yield return null;
            }

            doneAction();
        }

        private enum ParallelTaskState
        {
            Pending,
            Succeeded,
            Failed
        }

        private IEnumerator<YieldInstruction> ParallelCoroutineWithResult(
            List<Func<ParallelTaskState>> taskTrackers,
            Action<bool> doneAction)
        {
            while (taskTrackers.Any((taskState) => taskState() == ParallelTaskState.Pending))
            {
                yield return null;
            }

            // Only reached when no task is Pending; one Failed task makes the result false.
            doneAction(taskTrackers.All((taskState) => taskState() == ParallelTaskState.Succeeded));
        }

        private IEnumerator< YieldInstruction> WaitCoroutine(
            Func<bool> donePredicate,
            Action onCompleted,
            YieldInstruction customYieldInstruction)
        {
            while (!donePredicate())
            {
                // A null instruction waits one frame between predicate checks.
                yield return customYieldInstruction;
            }

            onCompleted();
        }

        /// <summary>
        /// Measured in scaled game time, so the delay stalls while Time.timeScale is zero.
        /// </summary>
        public void DelayPausable(
            float afterDelay,
            Action action,
            Func<bool> cancelCheckAction = null)
        {
            StartCoroutine(DelayCoroutine(afterDelay, action, cancelCheckAction));
        }

        /// <summary>
        /// Measured with realtimeSinceStartup, so the delay keeps running while Time.timeScale is
        /// zero.
        /// </summary>
        public void DelayReal(
            float afterDelay,
            Action action,
            Func<bool> cancelCheckAction = null)
        {
            StartCoroutine(DelayCoroutine(afterDelay, action, cancelCheckAction, true));
        }

        private IEnumerator< YieldInstruction> DelayCoroutine(
            float afterDelay,
            Action action,
            Func<bool> cancelCheckAction,
            bool useRealTime = false)
        {
            // If it's a simple scheduling, don't go into custom timing
            if (!useRealTime && cancelCheckAction == null && afterDelay > 0)
            {
                // WaitForSeconds also uses scaled time, matching the pausable path.
                yield return new WaitForSeconds(afterDelay);
            }
            else
            {
                // Reached for real time, a cancel check, or afterDelay <= 0; with no positive
                // delay the loop is skipped and the action runs within StartCoroutine.
                var timeStarted = useRealTime ? Time.realtimeSinceStartup : Time.time;
                while ((useRealTime ? Time.realtimeSinceStartup : Time.time) - timeStarted < afterDelay)
                {
                    // Checked once per frame only while the delay is still running; once it has
                    // elapsed, the action runs without a final check.
                    if (cancelCheckAction != null && cancelCheckAction())
                    {
                        yield break;
                    }

                    yield return null;
                }
            }

            action();
        }

        public void DelayPausable<T1>(
            float afterDelay,
            T1 t1,
            Action<T1> action,
            Func<bool> cancelCheckAction = null)
        {
            StartCoroutine(DelayCoroutine(afterDelay, t1, action, cancelCheckAction));
        }

        public void DelayReal<T1>(
            float afterDelay,
            T1 t1,
            Action<T1> action,
            Func<bool> cancelCheckAction = null)
        {
            StartCoroutine(DelayCoroutine(afterDelay, t1, action, cancelCheckAction, true));
        }

        /// <summary>
        /// Same timing and cancel rules as the non-generic overload, passing t1 through to the
        /// action.
        /// </summary>
        private IEnumerator<YieldInstruction> DelayCoroutine<T1>(
            float afterDelay,
            T1 t1,
            Action<T1> action,
            Func<bool> cancelCheckAction,
            bool useRealTime = false)
        {
            // If it's a simple scheduling, don't go into custom timing
            if (!useRealTime && cancelCheckAction == null && afterDelay > 0)
            {
                yield return new WaitForSeconds(afterDelay);
            }
            else
            {
                var timeStarted = useRealTime ? Time.realtimeSinceStartup : Time.time;
                while ((useRealTime ? Time.realtimeSinceStartup : Time.time) - timeStarted < afterDelay)
                {
                    if (cancelCheckAction != null && cancelCheckAction())
                    {
                        yield break;
                    }

                    yield return null;
                }
            }

            action(t1);
        }
    }
}
