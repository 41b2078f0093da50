/*
 * Tracks layer pages shown modally over the app, keeping at most one layer page per page type in a
 * dictionary keyed by the type's full name. Open records a page and queues a push on the main
 * thread. A page is pushed only when the target navigation has no modal page yet, so later layers
 * wait in the dictionary. Close and Close_All queue removals that pop the page if it is on top and
 * then push the newest remaining layer. Open and Close take _locker around their dictionary
 * checks, and Remove uses _layerBlockMove to keep Move_Layer_Stack out during a swap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MideLor.debug;
using MideLor.helper;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MideLor.service
{
    public class CoreLayerNavigation
    {
        /// <summary>
        /// Read-only view of the same dictionary, so callers can inspect the layers while only this
        /// class changes them.
        /// </summary>
        public IReadOnlyDictionary<string, LayerPage> LayerStack { get => _layerStack; }
        /// <summary>
        /// True while Remove is popping and replacing a layer. Move_Layer_Stack does nothing while
        /// it is set, so it cannot push a layer during that swap.
        /// </summary>
        bool _layerBlockMove;
        private readonly object _locker = new object();

        /// <summary>
        /// The key is page.GetType().ToString(), so two instances of the same page class share one
        /// key.
        /// </summary>
        private readonly Dictionary<string, LayerPage> _layerStack = new Dictionary<string, LayerPage>();

        public CoreLayerNavigation()
        {
        }

        #region Auto close all layers on navigation
        // https://github.com/xamarin/Xamarin.Forms/issues/12244
        // https://docs.microsoft.com/de-de/xamarin/xamarin-forms/app-fundamentals/application-class#application-events
        async void OnInitialized(object sender, EventArgs e)
        {
            // Checked first because Close_All throws when the stack is empty.
            if (LayerStack.Count > 0)
            {
                await Close_All();
            }
        }
        #endregion

        public async void Open(LayerPage page)
        {
            lock (_locker)
            {
                // A second page of a type already present is logged and ignored, even if it is a
                // different instance.
                if (_layerStack.ContainsKey(page.GetType().ToString()))
                {
                    CoreLog.debug($"CoreLayerNavigation is in layerstack {page.GetType().ToString()}");
                    return;
                }

                // The entry is added before the push runs. Close can therefore find the page even
                // if the push has not happened yet, or was skipped because another modal page is
                // shown.
                _layerStack.Add(page.GetType().ToString(), page);

                // The push is queued on the main thread and its task is not awaited, so Open does
                // not wait for the push to finish.
                InvokeThreadSafe(async () =>
                {
                    Add(page);
                }).ConfigureAwait(true);
                CoreLog.debug($"CoreLayerNavigation Open has {page.GetType().ToString()}");
            }
        }

        public Task Close()
        {
            lock (_locker)
            {
                if (LayerStack.Count == 0)
                {
                    throw new Exception("No Page in LayerStack");
                }
                // Last() relies on the dictionary's enumeration order to give the newest entry.
                // Removals rebuild the dictionary, so that order stays the order of adding.
                var page = LayerStack.Last();
                // Close(LayerPage) returns a task that finishes when its main-thread callback has
                // run. Remove starts the pop in a further callback and does not wait for it.
                return Close(page.Value);
            }
        }

        public Task Close_All()
        {
            lock (_locker)
            {
                if (LayerStack.Count == 0)
                {
                    throw new Exception("No Page in LayerStack");
                }
                // ToList snapshots the entries, because Remove changes the dictionary while the
                // closes run. Each Close checks membership again when its callback runs.
                return Task.WhenAll(LayerStack.ToList().Select(page => Close(page.Value)));

            }
        }

        public Task Close(LayerPage page)
        {
            CoreLog.debug($"CoreLayerNavigation Close {page.GetType().ToString()}");
            lock (_locker)
            {
                if (page == null)
                {
                    throw new Exception("Page cannot be null");
                }

                return InvokeThreadSafe(async () =>
                {
                    lock (_locker)
                    {
                        // Checked again inside the callback, because another Close may have
                        // removed the page between queueing and running. A repeated close is
                        // logged and ignored.
                        if (!_layerStack.ContainsKey(page.GetType().ToString()))
                        {
                            CoreLog.debug($"CoreLayerNavigation Close is not in layerstack {page.GetType().ToString()}");
                            return;
                        }
                        Remove(page);
                    }
                });
            }
        }

        /// <summary>
        /// Pushes a layer page modally onto the flyout page or the main page navigation,
        /// if no other modal page is shown there.
        /// </summary>
        /// <param name="Layer_To_Open"></param>
        static async void Add(LayerPage Layer_To_Open)
        {
            try
            {
                // When a flyout page's navigation is set, it is used instead of the main page's
                // navigation.
                if (CoreViewmodel.CoreNavigation_Instance.FlyoutPage_Navigation != null)
                {
                    CoreLog.debug($"CoreLayerNavigation Add {Layer_To_Open.GetType().ToString()} on FlyoutPage {CoreViewmodel.CoreNavigation_Instance.FlyoutPage_Navigation.Navigation.ModalStack.Count.ToString()}");
                    // Pushes only onto an empty modal stack, so a layer never goes on top of
                    // another modal page. Otherwise the page stays waiting in the dictionary until
                    // Remove or Move_Layer_Stack pushes it.
                    if (CoreViewmodel.CoreNavigation_Instance.FlyoutPage_Navigation.Navigation.ModalStack.Count == 0)
                    {
                        CoreLog.debug($"CoreLayerNavigation Add real {Layer_To_Open.GetType().ToString()} on FlyoutPage");
                        await CoreViewmodel.CoreNavigation_Instance.FlyoutPage_Navigation.Navigation.PushModalAsync(Layer_To_Open);
                    }
                }
                else
                {
                    if (Application.Current.MainPage != null)
                    {
                        CoreLog.debug($"CoreLayerNavigation Add {Layer_To_Open.GetType().ToString()} on MainPage {Application.Current.MainPage.Navigation.ModalStack.Count.ToString()}");
                        if (Application.Current.MainPage.Navigation.ModalStack.Count == 0)
                        {
                            CoreLog.debug($"CoreLayerNavigation Add real {Layer_To_Open.GetType().ToString()} on MainPage");
                            await Application.Current.MainPage.Navigation.PushModalAsync(Layer_To_Open);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // An exception with exactly this message is not reported, while any other is sent
                // to CoreExceptionHandler. Neither kind is rethrown.
                if (e.Message != "Page must not already have a parent.")
                {
                    CoreExceptionHandler.SentryMideLorException(e);
                }
            }

        }

        public void Move_Layer_Stack()
        {
            CoreLog.debug($"CoreLayerNavigation Move_Layer_Stack");
            try
            {
                // Re-pushes the newest layer. Add still skips it when a modal page is already
                // shown, and the flag check keeps this from interfering with a swap in Remove.
                if (!_layerBlockMove && _layerStack.Count > 0)
                {
                    KeyValuePair<string, LayerPage> page = _layerStack.Last();
                    Add(page.Value);
                }
            }
            catch (Exception excp)
            {
                CoreExceptionHandler.SentryMideLorException(excp);
            }

        }

        /// <summary>
        /// Pops the current modal page, removes it from the layer stack
        /// and shows the next layer page, if any. 
        /// </summary>
        void Remove(LayerPage Layer_To_Close)
        {
            CoreLog.debug($"CoreLayerNavigation Remove {Layer_To_Close.GetType().ToString()} {_layerStack.Count.ToString()}");
            // Both branches do the same steps on different navigation objects; only the flyout
            // branch waits 100 ms before pushing the next layer.
            if (CoreViewmodel.CoreNavigation_Instance.FlyoutPage_Navigation != null)
            {
                _layerBlockMove = true;
                CoreLog.debug($"CoreLayerNavigation Remove {Layer_To_Close.GetType().ToString()} on FlyoutPage");
                MainThread.BeginInvokeOnMainThread(
                (async () =>
                {
                    try
                    {
                        var modalStack = CoreViewmodel.CoreNavigation_Instance.FlyoutPage_Navigation.Navigation.ModalStack;
                        // The page is popped only if it is the top modal page. A layer that was
                        // never pushed, because it waited behind another modal page, is just
                        // dropped from the dictionary in the else branch.
                        if (modalStack.Count > 0 && modalStack.Last() == Layer_To_Close)
                        {
                            // Pops the modal on top, which is Layer_To_Close. The
                            // popped page's type is what gets removed from the stack, as the log
                            // line shows.
                            var page = await CoreViewmodel.CoreNavigation_Instance.FlyoutPage_Navigation.Navigation.PopModalAsync();
                            RemoveLayer(page.GetType().ToString());
                            CoreLog.debug($"CoreLayerNavigation Remove {Layer_To_Close.GetType().ToString()} but has {page.GetType().ToString()}");
                            // Pushes the newest remaining layer, if any, so a waiting layer
                            // appears once the one above it is gone. For example, with layers A
                            // then B where only A is shown, closing A pops A and pushes B.
                            if (_layerStack.Count > 0)
                            {
                                await Task.Delay(100);
                                Add(_layerStack.Last().Value);
                            }
                        }
                        else
                        {
                            RemoveLayer(Layer_To_Close.GetType().ToString());
                        }

                        // Cleared only after the swap, so Move_Layer_Stack stays idle until this
                        // point.
                        _layerBlockMove = false;

                    }
                    catch (Exception e)
                    {
                        CoreExceptionHandler.SentryMideLorException(e);
                    }

                }));
            }
            else
            {
                CoreLog.debug($"CoreLayerNavigation Remove {Layer_To_Close.GetType().ToString()} on MainPage");
                _layerBlockMove = true;
                MainThread.BeginInvokeOnMainThread(
                   (async () =>
                   {
                       try
                       {
                           var modalStack = Application.Current.MainPage.Navigation.ModalStack;
                           if (modalStack.Count > 0 && modalStack.Last() == Layer_To_Close)
                           {
                               var page = await Application.Current.MainPage.Navigation.PopModalAsync();
                               RemoveLayer(page.GetType().ToString());
                               CoreLog.debug($"CoreLayerNavigation Remove {Layer_To_Close.GetType().ToString()} but has {page.GetType().ToString()}");
                               if (_layerStack.Count > 0)
                               {
                                   Add(_layerStack.Last().Value);
                               }
                           }
                           else
                           {
                               RemoveLayer(Layer_To_Close.GetType().ToString());
                           }
                           _layerBlockMove = false;
                       }
                       catch (Exception e)
                       {
                           CoreExceptionHandler.SentryMideLorException(e);
                       }
                   }));
            }
        }

        /// <summary>
        /// Drops only the dictionary entry; no navigation call is made, so whatever is on the modal
        /// stack stays there.
        /// </summary>
        internal void RemovePopupFromStack(LayerPage page)
        {
            if (_layerStack.ContainsKey(page.GetType().ToString()))
            {
                RemoveLayer(page.GetType().ToString());
            }
        }

        /// <summary>
        /// Removes the entry and rebuilds the dictionary, so its enumeration order stays the order
        /// in which the pages were added.
        /// </summary>
        private void RemoveLayer(string key)
        {
            var remaining = _layerStack.Where(entry => entry.Key != key).ToList();
            _layerStack.Clear();
            foreach (var entry in remaining)
            {
                _layerStack.Add(entry.Key, entry.Value);
            }
        }

        static Task InvokeThreadSafe(Func<Task> action)
        {
            // The TaskCompletionSource carries the action's outcome back to the caller, because
            // BeginInvokeOnMainThread itself returns nothing to await.
            var tcs = new TaskCompletionSource<bool>();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await action();
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    // An exception thrown by the action makes the returned task fail, instead of
                    // being lost inside the async void lambda.
                    tcs.SetException(ex);
                }
            });
            return tcs.Task;
        }
    }
}
