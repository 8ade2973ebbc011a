using System;
using System.Collections;
using System.Collections.Generic;

namespace DorbeVex.Common
{
    /// <summary>
    /// Disposable object helper class that supports disposable patten and automated returning of disposable objects/collections.
    /// </summary>
    public abstract class DisposableObject : IDisposableEx
    {
        #region Constructor & Destructor

        /// <summary>
        /// Construct a new DisposableObject
        /// </summary>
        protected DisposableObject()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Is the object disposed or not?
        /// </summary>
        public bool IsDisposed
        {
            // Get the disposed state of this object.
            get { return mIsDisposed; }
            // Set the disposed state of this object.
            private set { mIsDisposed = value; }
        }

        /// <summary>
        /// The disposed state flag.
        /// </summary>
        private bool mIsDisposed;

        #endregion

        #region Dispose Support

        /// <summary>
        /// Dispose of this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // A completed Dispose stops the finalizer from running and calling Dispose(false) a
            // second time.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose this object.
        /// </summary>
        /// <remarks>
        /// Override to dispose of additional resouces held by your object.
        /// </remarks>
        /// <param name="disposing">
        /// True if called from Dispose(), false if called from finalizer.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The base only sets the flag. Overrides should release their own resources and then
            // call the base method.
            IsDisposed = true;
        }
           
        /// <summary>
        /// Protect against no calls to Dispose();
        /// </summary>
        ~DisposableObject()
        {
            // Runs on the finalizer thread with disposing false, so overrides must not touch other
            // managed objects on that path.
            Dispose(false);
        }
        
        #endregion

        #region Helpers

        /// <summary>
        /// Check if the given member is an disposable object and call Dispose.
        /// Invoke this method for any disposable members in any overriden Dispose methods.
        /// </summary>
        /// <param name="member">A generic class member. This can be null, a IDisposable object or any Collection that is  holds IDisposable objects.</param>
        protected static void DisposeMember(object member)
        {
            // Is the input a disposable object?
            IDisposable disposable = member as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }

        /// <summary>
        /// Make sure all IDisposable object in a collection are disposed.
        /// </summary>
        /// <param name="collection">A collection of IDisposable objects.</param>
        protected static void DisposeCollection(IEnumerable collection)
        {
            if (collection != null)
            {
                foreach (object member in collection)
                    DisposeMember(member);
                // The collection itself is disposed last, after every element, in case the
                // collection is disposable too.
                DisposeMember(collection);
            }
        }

        /// <summary>
        /// Make sure the value object of a dictionary pair is disposed.
        /// </summary>
        /// <typeparam name="K">Key</typeparam>
        /// <typeparam name="V">Value</typeparam>
        /// <param name="dictionary">Dictionary</param>
        protected static void DisposeDictionary<K, V>(IDictionary<K, V> dictionary)
        {
            if (dictionary != null)
            {
                foreach (KeyValuePair<K, V> pair in dictionary)
                    DisposeMember(pair.Value);
                DisposeMember(dictionary);
            }
        }

        #endregion
    }
}
