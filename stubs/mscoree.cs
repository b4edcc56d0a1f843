// Small working replacement of the helper library mscoree: ICorRuntimeHost / CorRuntimeHostClass,
// reduced to the AppDomain enumeration the profiler uses. Mono has no COM runtime host, so this
// walks the process's AppDomains by id through Mono's own non-public AppDomain members:
// InvokeInDomainByID(id, getCurDomain) yields each live domain (AppDomainUnloadedException for
// a free id) and RemotingServices.GetDomainProxy makes it usable from the calling domain.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace mscoree
{
	public interface ICorRuntimeHost
	{
		void EnumDomains(out IntPtr enumHandle);
		/// <summary>Gives the next AppDomain, or null after the last one.</summary>
		void NextDomain(IntPtr enumHandle, out object domain);
		void CloseEnum(IntPtr enumHandle);
	}

	public class CorRuntimeHostClass : ICorRuntimeHost
	{
		// Ids are small slot numbers, reused after unloads; the walk ends after this many free ones.
		const int cMaxFreeIdsInARow = 64;
		const BindingFlags cStatics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

		static readonly MethodInfo sInvokeInDomainByID = typeof(AppDomain).GetMethod("InvokeInDomainByID", cStatics);
		static readonly MethodInfo sGetCurDomain = typeof(AppDomain).GetMethod("getCurDomain", cStatics);
		static readonly MethodInfo sGetDomainProxy = typeof(AppDomain).Assembly
			.GetType("System.Runtime.Remoting.RemotingServices").GetMethod("GetDomainProxy", cStatics);

		class EnumState
		{
			public int NextId;
			public bool Done;
		}

		public void EnumDomains(out IntPtr enumHandle)
		{
			enumHandle = GCHandle.ToIntPtr(GCHandle.Alloc(new EnumState()));
		}

		public void NextDomain(IntPtr enumHandle, out object domain)
		{
			domain = null;
			EnumState cursor = (EnumState)GCHandle.FromIntPtr(enumHandle).Target;
			if (cursor.Done) return;
			if (sInvokeInDomainByID == null || sGetCurDomain == null || sGetDomainProxy == null)
			{
				// Not Mono: only the calling domain can be seen.
				cursor.Done = true;
				domain = AppDomain.CurrentDomain;
				return;
			}
			for (int free = 0; free < cMaxFreeIdsInARow; ++free)
			{
				int id = cursor.NextId++;
				domain = GetDomain(id);
				if (domain != null) return;
			}
			cursor.Done = true;
		}

		public void CloseEnum(IntPtr enumHandle)
		{
			GCHandle.FromIntPtr(enumHandle).Free();
		}

		static AppDomain GetDomain(int id)
		{
			if (id == AppDomain.CurrentDomain.Id) return AppDomain.CurrentDomain;
			try
			{
				object raw = sInvokeInDomainByID.Invoke(null, new object[] { id, sGetCurDomain, null, null });
				return raw == null ? null : (AppDomain)sGetDomainProxy.Invoke(null, new object[] { raw });
			}
			catch (TargetInvocationException)
			{
				return null;  // no domain with this id (or it is being unloaded)
			}
		}
	}
}
