/*
 * Base class for chart handlers that hook events on source objects. Init calls the subclass's
 * OnInit once per distinct non-null source and records it; Release calls OnRelease and forgets it.
 * After disposal, both are ignored. Disposing releases every recorded source before clearing the
 * list, while the finaliser path only clears it.
 */
using System;
using System.Collections.Generic;

namespace ElviLorPresentation
{
    public abstract class HandlerBase : IChartHandler
    {
        /// <summary>
        /// Sources on which OnInit has succeeded; Init checks this list so duplicates are not
        /// hooked twice.
        /// </summary>
        protected List<object> sources;

        protected bool isDisposed;

        protected bool isSyncMode;

        public HandlerBase()
        {
            this.isDisposed = false;
            this.isSyncMode = false;
            this.sources = new List<object> { };
        }

        /// <summary>
        /// Destroy releases each source (OnRelease detaches its hooks), then Cleanup clears the
        /// sources and marks the handler disposed.
        /// </summary>
        private void Destroy()
        {
            foreach (object source in this.sources)
            {
                Release(source, false);
            }
            Cleanup();
        }

        private void Cleanup()
        {
            this.sources.Clear();
            this.isDisposed = true;
        }

        public virtual bool IsSyncMode
        {
            get
            {
                return this.isSyncMode;
            }
            set
            {
                this.isSyncMode = value;
            }
        }

        /// <summary>
        /// OnInit runs before the source is added, so if OnInit throws, the source is not recorded
        /// and a later Init retries it.
        /// </summary>
        public virtual void Init(object source)
        {
            if (!this.isDisposed && source != null)
            {
                if (this.sources.Contains(source))
                {
                    return;
                }
                OnInit(source);
                this.sources.Add(source);
            }
        }

        /// <summary>
        /// Destroy passes false because removing items from sources while iterating it in foreach
        /// would throw InvalidOperationException; Cleanup clears the list afterwards instead.
        /// </summary>
        private void Release(object source, bool isRemoved)
        {
            OnRelease(source);
            if (isRemoved)
            {
                this.sources.Remove(source);
            }
        }

        /// <summary>
        /// OnRelease runs even for a source that Init never recorded; the list removal then does
        /// nothing.
        /// </summary>
        public virtual void Release(object source)
        {
            if (!this.isDisposed && source != null)
            {
                Release(source, true);
            }
        }

        protected abstract void OnInit(object source);

        protected abstract void OnRelease(object source);

        /// <summary>
        /// Dispose(false) skips OnRelease and only clears the list and marks the handler disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
                return;
            }
            Cleanup();
        }

        /// <summary>
        /// Calls OnRelease for each source, so event hooks are detached, then clears the sources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
