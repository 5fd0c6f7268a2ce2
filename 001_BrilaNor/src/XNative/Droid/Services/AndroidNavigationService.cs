/*
 * Keeps a separate back stack of fragments for each bottom tab and shows the current tab's top
 * fragment in the containerId view. BottomTabSelected must run first, because until a tab is
 * chosen NavigateTo and the back methods do nothing. Forward and back moves update the selected
 * tab's stack and then replace the container's content through a fragment transaction. Each move
 * also tells the listener whether to show a back button, which is hidden when the shown fragment
 * is a root fragment. Switching tabs re-shows the other stack's saved top without animation.
 */
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using BrilaNor.XNative.Droid.Fragments;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.XNative.Droid.Services
{
    public class AndroidNavigationService
    {
        /// <summary>
        /// There is one stack per tab, created when the tab is first selected; its top is the
        /// fragment on screen for that tab and its bottom is the tab's first fragment.
        /// </summary>
        Dictionary<BottomTab, Stack<BaseFragment>> stacks = new Dictionary<BottomTab, Stack<BaseFragment>>();

        FragmentManager fragmentManager;
        INavigationServiceListener listener;

        /// <summary>
        /// Null until the first BottomTabSelected call.
        /// </summary>
        BottomTab? selectedBottomTab;

        public AndroidNavigationService(
          FragmentManager fragmentManager,
          INavigationServiceListener listener)
        {
            this.fragmentManager = fragmentManager;
            this.listener = listener;
        }

        public void NavigateTo(BaseFragment fragment, bool replace=false)
        {
            if (selectedBottomTab.HasValue)
            {
                PushFragment(fragment, selectedBottomTab.Value, true, true, replace);
            }
        }

        public void NavigateBack()
        {
            var stack = GetStack(selectedBottomTab);
            // Needs at least two fragments: the second from the top becomes visible and the top is
            // popped, so a tab never backs past its first fragment.
            if (stack?.Count >= 2)
            {
                var top = stack.ElementAt(1);
                stack.Pop();
                fragmentManager?
                    .BeginTransaction()?
                    .SetCustomAnimations(Resource.Animation.slide_in, Resource.Animation.slide_out)?
                    .Replace(Resource.Id.containerId, top)
                    .Commit();
                listener.SetBackButtonVisibility(!top.IsRootFragment);
            }
        }

        /// <summary>
        /// Pops back to the fragment of type T nearest the top of the current stack; returns false
        /// when there is no tab, no stack or no such fragment.
        /// </summary>
        public bool NavigateBackTo<T>() where T : BaseFragment
        {
            if (!selectedBottomTab.HasValue)
                return false;
            
            var stack = GetStack(selectedBottomTab.Value);

            if (stack == null)
                return false;

            BaseFragment fragType = stack.FirstOrDefault(x => x is T);

            if (fragType == null)
                return false;

            BaseFragment top=fragType;
            // The index counts from the top. For a stack of A (top), B, C with C of type T, the
            // index is 2: the loop sets top to B and pops A, then sets top to C and pops B,
            // leaving C on screen. An index of 0 pops nothing and re-shows the same fragment.
            int index = IndexOfFragment(stack, fragType);
            while (index-- > 0)
            {
                top = stack.ElementAt(1);
                stack.Pop(); //Removes The top that has been backed to
            }

            fragmentManager?
                .BeginTransaction()?
                .SetCustomAnimations(Resource.Animation.slide_in, Resource.Animation.slide_out)?
                .Replace(Resource.Id.containerId, top)
                .Commit();

            listener.SetBackButtonVisibility(!top.IsRootFragment);

            return true;

        }

        /// <summary>
        /// Trims each listed tab's stack down to its first fragment; the visible fragment and the
        /// back button are not changed here.
        /// </summary>
        public void ResetNavigationStacks(List<BottomTab> tabs)
        {
            foreach(var tab in tabs)
            {
                var stack = GetStack(tab);
                if (stack != null)
                {
                    while (stack.Count > 1)
                    {
                        stack.Pop();
                    }
                }
            }
        }

        public void BottomTabSelected(BaseFragment fragmentToDisplay, BottomTab newTab)
        {
            if (selectedBottomTab.HasValue)
            {
                if (newTab == selectedBottomTab.Value)
                {
                    return;
                }
            }

            selectedBottomTab = newTab;

            // A new tab gets a stack seeded with fragmentToDisplay. A tab seen before ignores
            // fragmentToDisplay and re-shows its stack's top without pushing it again.
            if (GetStack(newTab) == null)
            {
                stacks.Add(selectedBottomTab.Value, new Stack<BaseFragment>());
                PushFragment(fragmentToDisplay, newTab, false,true);
            }
            else
            {
                PushFragment(TopFragmentOfStack(newTab), newTab, false, false);
            }
        }
        
        /// <summary>
        /// True when the selected tab is showing its first fragment, the case in which NavigateBack
        /// would do nothing.
        /// </summary>
        public bool ShouldMainActivyFinish()
        {
            var stack = GetStack(selectedBottomTab);
            return stack.Count == 1;
        }

        /// <summary>
        /// With replace, the current top is popped first so the new fragment takes its place in the
        /// stack. shouldBeAddedToStack is false when re-showing a fragment that is already the top.
        /// </summary>
        private void PushFragment(BaseFragment fragment, BottomTab tab, bool animated,bool shouldBeAddedToStack,bool replace=false)
        {
            if (replace)
            {
                var stack = GetStack(tab);
                stack?.Pop();
            }
            if (shouldBeAddedToStack)
            {
                GetStack(tab)?.Push(fragment);
            }

            var transaction = fragmentManager?.BeginTransaction();
            if (animated && transaction != null)
                transaction.SetCustomAnimations(Resource.Animation.slide_in, Resource.Animation.slide_out);
            // Commits synchronously and is allowed after the activity has saved its state, unlike
            // the asynchronous Commit used by the back methods.
            transaction?.Replace(Resource.Id.containerId, fragment).CommitNowAllowingStateLoss();

            listener.SetBackButtonVisibility(!fragment.IsRootFragment);
        }

        Stack<BaseFragment> GetStack(BottomTab? tab)
        {
            if (!tab.HasValue)
                return null;

            if (stacks.TryGetValue(tab.Value, out var value))
            {
                return value;
            }
            return null;
        }
        
        BaseFragment TopFragmentOfStack(BottomTab tab) {
            var stack = GetStack(tab);
            if (stack == null)
                return null;
            
            // Returns null when the stack is empty, as well as when the tab has no stack.
            stack.TryPeek(out BaseFragment top);
            return top;
        }

        /// <summary>
        /// Gives the item's position in enumeration order using object.Equals, or -1 if it is
        /// absent; for a Stack that order runs from top to bottom.
        /// </summary>
        int IndexOfFragment<T>(IEnumerable<T> enumerable, T item)
        {
            int index = 0;
            foreach (var i in enumerable)
            {
                if (Equals(i, item)) return index;
                    index++;
            }
            return -1;
        }
    }
}
