/*
 * Sets UI Automation properties on the item containers of a WPF ListView by walking its visual
 * tree rather than its Items collection. GetChildren yields the direct visual children of a node,
 * FindChildrenOfType recurses through them depth-first, and GetListViewItemsFromList applies that
 * search to a ListView. As a result, only ListViewItem containers that currently exist in the
 * visual tree are updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

// Do not convert to C# 14 extension members
namespace UC_Wifi
{
    internal static class ListViewHelper
    {
        /// <summary>
        /// Passing SizeOfSetProperty ignores value and writes both set size and position, so 3
        /// items give SizeOfSet 3 and PositionInSet 1, 2, 3. Any other property gets value on every
        /// found container, and all exceptions are swallowed.
        /// </summary>
        internal static void SetListViewItemAutomationProperties(ListView listView, DependencyProperty dp, object value)
        {
            try
            {
                if (listView != null && listView.Items != null && listView.Items.Count > 0)
                {
                    foreach (ListViewItem item in GetListViewItemsFromList(listView))
                    {
                        if (dp == AutomationProperties.SizeOfSetProperty)
                        {
                            item.SetValue(AutomationProperties.SizeOfSetProperty, listView.Items.Count);
                            // IndexFromContainer returns -1 for an element that is not this
                            // generator's container, so such an item would get position 0.
                            item.SetValue(AutomationProperties.PositionInSetProperty, listView.ItemContainerGenerator.IndexFromContainer(item) + 1);
                        }
                        else
                        {
                            item.SetValue(dp, value);
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
            return;
        }

        internal static IEnumerable<ListViewItem> GetListViewItemsFromList(ListView lv)
        {
            return FindChildrenOfType<ListViewItem>(lv);
        }

        /// <summary>
        /// A match is yielded without searching its own subtree, so a ListViewItem nested inside
        /// another one is never returned.
        /// </summary>
        internal static IEnumerable<T> FindChildrenOfType<T>(this DependencyObject ob) where T : class
        {
            foreach (DependencyObject child in ob.GetChildren())
            {
                if (child as T != null)
                {
                    yield return child as T;
                }
                else
                {
                    foreach (T grandchild in child.FindChildrenOfType<T>())
                    {
                        yield return grandchild;
                    }
                }
            }
        }

        internal static IEnumerable<DependencyObject> GetChildren(this DependencyObject ob)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(ob);
            for (int j = 0; j < childCount; j++)
            {
                yield return VisualTreeHelper.GetChild(ob, j);
            }
        }

    }


}
