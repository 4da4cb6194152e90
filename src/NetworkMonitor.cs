/*
 * Waits on Windows until the system reports internet access, or until a time limit or cancellation
 * ends the wait. Network change events from the base library trigger a fresh query of the Windows
 * Network List Manager through COM. Each query creates the COM object, reads one property and
 * releases it again. The COM interfaces are declared with source-generated COM interop, so their
 * members must follow the native vtable order.
 */
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using System.Runtime.Versioning;

namespace Valnovan.Monitoring.Agent;

public static partial class NetworkMonitor
{
    /// <summary>
    /// Returns normally both when internet is seen and when the delay runs out, so callers cannot
    /// tell the two apart. It throws OperationCanceledException only when the token is cancelled.
    /// Availability at call time is not checked: completion needs a change event first.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static async ValueTask WaitForNextInternetAvailability(TimeSpan expiry, CancellationToken cancellationToken = default)
    {
        // Completed by event handlers that may run on other threads, so TrySetResult is used. A
        // second event after completion is then ignored instead of throwing.
        TaskCompletionSource tcs = new();

        // Tied to the token so cancellation also ends the WhenAny below. A negative expiry other
        // than Timeout.InfiniteTimeSpan makes Task.Delay throw here, before any handler is
        // attached.
        Task timeout = Task.Delay(expiry, cancellationToken);

        void CheckAndComplete()
        {
            if (Interop.IsInternetAvailable)
            {
                tcs.TrySetResult();
            }
        }

        // Adapters that match each event's delegate signature, so both events funnel into one
        // check.
        void OnNetworkChange(object? sender, EventArgs e) => CheckAndComplete();
        void OnAvailabilityChange(object? sender, NetworkAvailabilityEventArgs e) => CheckAndComplete();

        NetworkChange.NetworkAddressChanged += OnNetworkChange;
        NetworkChange.NetworkAvailabilityChanged += OnAvailabilityChange;

        try
        {
            // WhenAny never throws for a cancelled delay; the next line turns cancellation into an
            // exception.
            await Task.WhenAny(tcs.Task, timeout).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
        }
        finally
        {
            // Detaches the handlers on every exit path, so they do not outlive the call and keep
            // capturing the completion source.
            NetworkChange.NetworkAvailabilityChanged -= OnAvailabilityChange;
            NetworkChange.NetworkAddressChanged -= OnNetworkChange;
        }
    }

    [SupportedOSPlatform("windows")]
    internal static partial class Interop
    {
        private static readonly Guid NetworkListManager = new("DCB00C01-570F-4A9B-8D69-199FDBA5723B");

        /// <summary>
        /// A fresh manager is created and released on every read. A failure while creating it
        /// propagates to the caller, but a failing query counts as connected.
        /// </summary>
        public static bool IsInternetAvailable
        {
            get
            {
                INetworkListManager manager = CreateNetworkListManager();
                try
                {
                    return manager.GetIsConnectedToInternet();
                }
                catch
                {
                    return true;
                }
                finally { ReleaseNetworkListManager(manager); }
            }
        }

        public static INetworkListManager CreateNetworkListManager()
        {
            // Outer is zero, meaning no aggregation. The object may be served in-process or by a
            // local server. The interface ID comes from the Guid attribute on INetworkListManager.
            int result = CoCreateInstance(NetworkListManager,
                0,
                ClassContexts.InProcessServer
                | ClassContexts.LocalServer,
                typeof(INetworkListManager).GUID,
                out INetworkListManager manager);

            // Throws only for a failing HRESULT; success codes fall through.
            Marshal.ThrowExceptionForHR(result);

            return manager;
        }

        public static void ReleaseNetworkListManager(INetworkListManager manager)
        {
            // The object cast is needed because the interface type cannot be pattern-matched
            // against ComObject directly. FinalRelease drops the native reference now rather than
            // at garbage collection.
            if ((object)manager is ComObject comObject)
            {
                comObject.FinalRelease();
            }
        }

        /// <summary>
        /// The in parameters pass the GUIDs by pointer. The marshaller wraps the returned interface
        /// pointer in a managed COM object.
        /// </summary>
        [LibraryImport("Ole32.dll")]
        private static partial int CoCreateInstance(
            in Guid id,
            nint outer,
            ClassContexts contexts,
            in Guid iid,
            [MarshalUsing(typeof(UniqueComInterfaceMarshaller<INetworkListManager>))]
            out INetworkListManager result);

        [GeneratedComInterface]
        [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
        internal partial interface INetworkListManager : IDispatch
        {
            /// <summary>
            /// Member order mirrors the native vtable after the IDispatch slots; reordering would
            /// call the wrong native methods.
            /// </summary>
            public INetworkCollection GetNetworks(NetworkFilters filters);
            public INetwork GetNetwork(Guid id);
            public INetworkConnectionCollection GetNetworkConnections();
            public INetworkConnection GetNetworkConnection(Guid id);
            /// <summary>
            /// VARIANT_BOOL uses -1 for true and 0 for false, unlike a four-byte Win32 BOOL.
            /// </summary>
            [return: MarshalAs(UnmanagedType.VariantBool)]
            public bool GetIsConnectedToInternet();
            [return: MarshalAs(UnmanagedType.VariantBool)]
            public bool GetIsConnected();
            public Connectivity GetConnectivity();
        }

        [GeneratedComInterface]
        [Guid("DCB00003-570F-4A9B-8D69-199FDBA5723B")]
        internal partial interface INetworkCollection : IDispatch
        {
        }

        [GeneratedComInterface]
        [Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B")]
        internal partial interface INetwork : IDispatch
        {
        }

        [GeneratedComInterface]
        [Guid("DCB00006-570F-4A9B-8D69-199FDBA5723B")]
        internal partial interface INetworkConnectionCollection : IDispatch
        {
        }

        [GeneratedComInterface]
        [Guid("DCB00005-570F-4A9B-8D69-199FDBA5723B")]
        internal partial interface INetworkConnection : IDispatch
        {
        }

        [GeneratedComInterface]
        [Guid("00020400-0000-0000-C000-000000000046")]
        internal partial interface IDispatch
        {
            /// <summary>
            /// These parameterless members only reserve IDispatch's four vtable slots so derived
            /// members land at the right offsets. Obsolete turns any call into a compiler warning.
            /// </summary>
            [Obsolete("IDispatch type information count.")]
            void GetTypeInfoCount();
            [Obsolete("IDispatch type information getter.")]
            void GetTypeInfo();
            [Obsolete("IDispatch member resolver.")]
            void GetIDsOfNames();
            [Obsolete("IDispatch member invoker.")]
            void Invoke();
        }

        /// <summary>
        /// COM class-context flags; only InProcessServer and LocalServer are combined in this file.
        /// </summary>
        [Flags]
        private enum ClassContexts
        {
            InProcessServer = 0x1,
            InProcessHandler = 0x2,
            LocalServer = 0x4,
            RemoteServer = 0x10,
            DisableCodeDownload = 0x400,
            DisableCustomMarshalling = 0x1000,
            EnableCodeDownload = 0x2000,
            DisableFailureLogging = 0x4000,
            DisableActivateAsActivator = 0x8000,
            EnableActivateAsActivator = 0x10000,
            DefaultContext = 0x20000,
            Require32Bits = 0x40000,
            Require64Bits = 0x80000,
            EnableCloaking = 0x100000,
            InteractiveUser = 0x800000,
            Require32BitsArm = 0x2000000,
            AllowLowerTrustRegistration = 0x4000000
        }

        [Flags]
        public enum NetworkFilters
        {
            Connected = 1,
            Disconnected = 2,
            /// <summary>
            /// Both bits together, value 3.
            /// </summary>
            All = Connected | Disconnected,
        }

        [Flags]
        public enum Connectivity
        {
            /// <summary>
            /// Zero, so it never shows up in a bitwise test. The other values combine per address
            /// family, for example 64 | 1024 for internet over both IPv4 and IPv6.
            /// </summary>
            Disconnected = 0,
            IPv4NoTraffic = 1,
            IPv6NoTraffic = 2,
            IPv4Subnet = 16,
            IPv4LocalNetwork = 32,
            IPv4Internet = 64,
            IPv6Subnet = 256,
            IPv6LocalNetwork = 512,
            IPv6Internet = 1024,
        }
    }
}
