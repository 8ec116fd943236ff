using System;

namespace BRABEVIO.WinDisk.FileSystemScanner
{
    /// <summary>
    /// Entry for a Win32 SID.
    /// </summary>
    internal class Win32SIDEntry : IDisposable
    {
        /// <summary>
        /// Value of the SID.
        /// </summary>
        private IntPtr _SID = IntPtr.Zero;

        /// <summary>
        /// Actual Windows account name.
        /// </summary>
        private string _nameAccount = null;
        
        /// <summary>
        /// Actual Windows domain or workgroup name.
        /// </summary>
        private string _nameDomain = null;

        /// <summary>
        /// Indicate if this object has been disposed.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Win32SIDEntry()
        {
        }
                
        /// <summary>
        /// Constructor.
        /// </summary>
        public Win32SIDEntry(IntPtr SID)
        {
            // From here on the entry owns this pointer.
            _SID = SID;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Win32SIDEntry(IntPtr SID,
                             string nameDomain,
                             string nameAccount)
        {
            _SID = SID;
            // The constructor takes the domain before the account, the reverse of the field order.
            _nameAccount = nameAccount;
            _nameDomain = nameDomain;
        }

        /// <summary>
        /// Actual Windows account name.
        /// </summary>
        public string Account
        {
            set
            {
                _nameAccount = value;
            }

            get
            {
                return _nameAccount;
            }
        }

        /// <summary>
        /// Actual Windows domain or workgroup name.
        /// </summary>
        public string Domain
        {
            set
            {
                _nameDomain = value;
            }

            get
            {
                return _nameDomain;
            }
        }

        /// <summary>
        /// Pointer to the Windows SID structure.
        /// </summary>
        public IntPtr SID
        {
            set
            {
                // The previous pointer is not freed here; only the value held at disposal is
                // released.
                _SID = value;
            }

            get
            {
                return _SID;
            }
        }

        /// <summary>
        /// Implementation of IDisposable.
        /// Calls the protected Dispose method.
        /// Suppress finalize to indicate we (not the garbage collector)
        /// is disposing of all unmanaged resources
        /// <see cref="Dispose(Boolean)"/>.
        /// </summary>
        public void Dispose()
        {
            // Clean up unmanged resources, and request that the runtime not
            // call the object's finalizer.
            Dispose(true);
            // The memory is already freed, so the finalizer is skipped.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Perform dispose. 
        /// Free SID resource.
        /// </summary>
        /// <param name="disposing">
        /// Whether the method is being called by a Dispose method,
        /// to indicate that managed resources should not be disposed of here.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // if we've already been disposed, forget about it.
            if (!_disposed)
            {
                // we've now been disposed.
                _disposed = true;

                // free up the pointer.
                if (this._SID != IntPtr.Zero)
                {
                    // The entry owns the pointer and releases it with FreeHGlobal, so it must come
                    // from the HGlobal allocator and must not be freed anywhere else.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(this._SID);
                    // Zeroing the field means the SID property reads IntPtr.Zero after disposal
                    // rather than a freed address.
                    this._SID = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Internal destructor.
        /// </summary>
        ~Win32SIDEntry()
        {
            // Only unmanaged memory is released, so the finalizer path does the same work as
            // Dispose.
            Dispose(false);
        }
    }
}
