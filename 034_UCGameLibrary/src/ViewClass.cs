/*
 * Provides visual-tree search helpers, an in-place list shuffle with a per-thread random
 * generator, and a press-and-hold timer. The tree helpers walk VisualTreeHelper links, so they
 * only see visual children and parents, not logical ones.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace UC_GameLibrary
{
    public static class ViewClass
    {
        /// <summary>
        /// Finds only the items that have been generated in the visual tree. A virtualized ListView
        /// may hold more data than this returns.
        /// </summary>
        public static IEnumerable<ListViewItem> GetListViewItemsFromList(ListView lv)
        {
            var items = FindChildrenOfType<ListViewItem>(lv);
            return items;

        }
        /// <summary>
        /// Searches depth-first and lazily. Once a child matches, its subtree is not searched, so a
        /// T nested inside another T is never returned.
        /// </summary>
        public static IEnumerable<T> FindChildrenOfType<T>(this DependencyObject ob) where T : class
        {
            foreach (var child in ob.GetChildren())
            {
                var asT = child as T;
                if (asT != null)
                {
                    yield return asT;
                }
                else
                {
                    foreach (var item in child.FindChildrenOfType<T>())
                    {
                        yield return item;
                    }
                }
            }
        }
        public static IEnumerable<DependencyObject> GetChildren(this DependencyObject ob)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(ob);
            for (int i = 0; i < childCount; i++)
            {
                yield return VisualTreeHelper.GetChild(ob, i);
            }
        }

        /// <summary>
        /// Returns the nearest ancestor of type T, or null once the tree ends without a match.
        /// </summary>
        public static T FindVisualAscendant<T>(this FrameworkElement element)
             where T : FrameworkElement
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);

            if (parent == null)
                return null;

            if (parent is T)
                return parent as T;

            return (parent as FrameworkElement).FindVisualAscendant<T>();
        }
        /// <summary>
        /// Works on any DependencyObject and returns the nearest ancestor of type T. A null child
        /// or a null parent gives null.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            if (child == null) { return null; }

            var parent = VisualTreeHelper.GetParent(child);

            if (parent == null) { return null; }

            if (parent is T p) { return p; }

            // recursively go upward in the visual tree
            return FindVisualParent<T>(parent);
        }
        /// <summary>
        /// ThreadStatic gives each thread its own Random. A field initializer would run only on the
        /// first thread, so the getter creates the instance lazily instead.
        /// </summary>
        [ThreadStatic]
        private static Random Local;
        /// <summary>
        /// This is a Fisher-Yates shuffle. For three items, n = 2 swaps slot 2 with a random slot
        /// from 0 to 2, then n = 1 swaps slot 1 with slot 0 or 1. Lists with 0 or 1 items are left
        /// unchanged.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = ThisThreadsRandom.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public static Random ThisThreadsRandom
        {
            // The seed mixes the tick count with the thread id, so threads started in the same
            // tick still get different sequences. The unchecked multiply wraps instead of
            // throwing.
            get { return Local ?? (Local = new Random(unchecked(Environment.TickCount * 31 + System.Threading.Thread.CurrentThread.ManagedThreadId))); }
        }
        /// <summary>
        /// The task completes with true if the timer fires before a mouse button is released on the
        /// element, and with false if the release comes first. The DispatcherTimer ticks on the
        /// calling thread's dispatcher.
        /// </summary>
        public static Task<bool> TouchHold(
           this FrameworkElement element, TimeSpan duration)
        {
            DispatcherTimer timer = new DispatcherTimer();
            var task = new TaskCompletionSource<bool>();

            timer.Interval = duration;

            MouseButtonEventHandler touchUpHandler = (a, b) =>
            {
                timer.Stop();
                // The guard stops a release after completion from setting the result a second
                // time, which would throw.
                if (!task.Task.IsCompleted)
                    task.SetResult(false);
            };

            element.PreviewMouseUp += touchUpHandler;

            timer.Tick += (a, b) =>
            {
                // The release handler is removed on this path, so a later mouse-up cannot reach
                // the completed task.
                element.PreviewMouseUp -= touchUpHandler;
                timer.Stop();
                task.SetResult(true);
            };

            timer.Start();

            return task.Task;
        }
    }
}
