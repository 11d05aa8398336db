using System;
using System.DirectoryServices;

namespace RenlaLio.Layouts.RenlaLio {
	/// <summary>
	/// AuthenticationTypes.
	/// </summary>
	[Flags]
	public enum AuthenticationTypes : int {
		/// <summary>
		/// No authentication
		/// </summary>
		None = 0,
		/// <summary>
		/// Secure
		/// </summary>
		Secure = 1,
		/// <summary>
		/// Encryption
		/// </summary>
		Encryption = 2,
		/// <summary>
		/// SecureSocketsLayer
		/// </summary>
		SecureSocketsLayer = 2,
		/// <summary>
		/// ReadonlyServer
		/// </summary>
		ReadonlyServer = 4,
		/// <summary>
		/// Anonymous
		/// </summary>
		Anonymous = 16,
		/// <summary>
		/// FastBind
		/// </summary>
		FastBind = 32,
		/// <summary>
		/// Signing
		/// </summary>
		Signing = 64,
		/// <summary>
		/// Sealing
		/// </summary>
		Sealing = 128,
		/// <summary>
		/// Delegation
		/// </summary>
		Delegation = 256,
		/// <summary>
		/// ServerBind
		/// </summary>
		ServerBind = 512,
	}
}
